using System;
using CatCafe.Data;
using CatCafe.Enums;

namespace CatCafe.Minigames
{
	/// <summary>
	/// Table row for one minigame type: whether it runs, how many seconds apart it comes up and the
	/// player level it needs. PlayerMeetsLevelRequirement is worked out in play, not read from the
	/// table.
	/// </summary>
	[Serializable]
	public class MinigameSettings : ItemData
	{
		public MinigameType Type;
		public bool Enabled;
		public float Cadence;
		public int MinPlayerLevel;

		[NonSerialized]
		public bool PlayerMeetsLevelRequirement;
	}
}
