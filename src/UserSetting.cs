/*
 * Holds the user's audio volumes and notification toggles, with defaults of 10 for both volumes
 * and true for every flag. The properties read and write the backing fields directly.
 */
using UnityEngine;

public class UserSetting
{
	public UserSetting()
	{
	}

	/// <summary>
	/// Copies the volumes and notification flags from the server record; skillCutin is not in that
	/// record and keeps its default of true.
	/// </summary>
	public UserSetting(UserSettingJSON inSetting)
	{
		this.mVolumeBGM = inSetting.volume_bgm;
		this.mVolumeSoundEffect = inSetting.volume_soundeffect;
		this.mNotificationRaidHelp = inSetting.notification_raid_help;
		this.mNotificationStamina = inSetting.notification_stamina;
		this.mNotificationBp = inSetting.notification_bp;
	}

	public bool skillCutin
	{
		get
		{
			return this._skillCutin;
		}
		set
		{
			this._skillCutin = value;
		}
	}

	public int volumeBGM
	{
		get
		{
			return this.mVolumeBGM;
		}
		set
		{
			this.mVolumeBGM = value;
		}
	}

	public int volumeSE
	{
		get
		{
			return this.mVolumeSoundEffect;
		}
		set
		{
			this.mVolumeSoundEffect = value;
		}
	}

	public bool notificationRaidHelp
	{
		get
		{
			return this.mNotificationRaidHelp;
		}
		set
		{
			this.mNotificationRaidHelp = value;
		}
	}

	public bool notificationStamina
	{
		get
		{
			return this.mNotificationStamina;
		}
		set
		{
			this.mNotificationStamina = value;
		}
	}

	public bool notificationBp
	{
		get
		{
			return this.mNotificationBp;
		}
		set
		{
			this.mNotificationBp = value;
		}
	}

	/// <summary>
	/// Both volumes start at 10, and the setters enforce no range.
	/// </summary>
	private int mVolumeBGM = 10;

	private int mVolumeSoundEffect = 10;

	private bool mNotificationRaidHelp = true;

	private bool mNotificationStamina = true;

	private bool mNotificationBp = true;

	private bool _skillCutin = true;
}
