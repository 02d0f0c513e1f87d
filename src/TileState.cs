/*
 * Bit flags of a tile's state, combined by OR; None is 0.
 */
using System;

[Flags]
public enum TileState {
	None = 0,
	Open = 1,
	Locked = 2,
	Breakable = 4,
	Blocked = 8,
}
