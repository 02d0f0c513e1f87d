/// <summary>
/// Two sound volume levels, three notification flags and an update time string.
/// </summary>
public class UserSettingJSON
{
	public int					volume_bgm;
	public int					volume_soundeffect;
	public bool					notification_raid_help;
	public bool					notification_stamina;
	public bool					notification_bp;
	public string				updated_at;
}
