using System;

/// <summary>
/// Keys of the statuses that the card's status indicator cycles through. Each status has one bit,
/// and its bit position is the index that ShowStatus and GetCurrentShowingStatusIndex use.
/// </summary>
public partial class MonsterCard
{
	[Flags]
	public enum StatusKey
	{
		Level = 1,
		Health = 2,
		Attack = 4,
		Cost = 8,
		StatusText = 16,
	}

	[Flags]
	public enum StatusIndicatorKeys
	{
		Level = 1,
		Health = 2,
		Attack = 4,
		Cost = 8,
		All = Level | Health | Attack | Cost,
	}

	public static class StatusValueKey
	{
		public const int Level = 1;
		public const int Health = 2;
		public const int Attack = 4;
		public const int Cost = 8;
	}
}
