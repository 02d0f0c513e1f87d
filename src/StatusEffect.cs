/*
 * Bit flags of status effects, combined by OR; None means no effect.
 */
using System;

[Flags]
public enum StatusEffect {
	None = 0,
	Sleep = 1,
}
