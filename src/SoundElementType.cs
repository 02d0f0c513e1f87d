/// <summary>
/// Two kinds of sound element; Loop is the default value 0.
/// </summary>
public enum SoundElementType {
	Loop,
	RandomOneShot,
}
