/// <summary>
/// An enum of effect tags with no members declared.
/// </summary>
public enum EffectTag {
}
