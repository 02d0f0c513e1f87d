/// <summary>
/// A material entry from the login material_box; Profile wraps each one in a MaterialData.
/// </summary>
public class MaterialJSON
{
	public string				id;
	public string				master_id;
	public string				created_at;
	public string				updated_at;
}
