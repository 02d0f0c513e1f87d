/*
 * Bit flags for a tile's four sides and four corners; All sets all eight bits, which is 255.
 */
using System;

[Flags]
public enum TileCornerFlags {
	None = 0,
	Left = 1,
	Right = 2,
	Upper = 4,
	Lower = 8,
	UpperLeft = 16,
	UpperRight = 32,
	LowerLeft = 64,
	LowerRight = 128,
	All = Left | Right | Upper | Lower | UpperLeft | UpperRight | LowerLeft | LowerRight,
}
