using System;
using LitJson;

/// <summary>
/// JSON保存素材要素
/// </summary>
[Serializable]
public class LibraryMaterialJSONContainer
{
    /// <summary>
    /// Field names must match the JSON keys, so renaming one breaks serialization.
    /// </summary>
    public string master_id;    // ID
    /// <summary>
    /// Kept as the raw string; this container never parses the date.
    /// </summary>
    public string created_at;    // 発見日
}
