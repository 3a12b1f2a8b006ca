/*
 * A serializable row of the cat upgrade table, identified by Level. Each requirement or grant is
 * repeated once per rarity, from Common through Legendary, so a reader must pick the field that
 * matches the cat's rarity. The SC and XP amounts are longs, while item and heart counts are ints.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class CatUpgradeData : ItemData
	{
		public int Level;

		/// <summary>
		/// The first and second item groups each hold one count per rarity, making ten item-count
		/// fields in total.
		/// </summary>
		public int FirstItemCommonsRequired;
		public int FirstItemUncommonsRequired;
		public int FirstItemRaresRequired;
		public int FirstItemEpicsRequired;
		public int FirstItemLegendaryRequired;

		public int SecondItemCommonsRequired;
		public int SecondItemUncommonsRequired;
		public int SecondItemRaresRequired;
		public int SecondItemEpicsRequired;
		public int SecondItemLegendaryRequired;

		public long CommonSCRequired;
		public long UncommonSCRequired;
		public long RareSCRequired;
		public long EpicSCRequired;
		public long LegendarySCRequired;

		public long CommonXPGranted;
		public long UncommonXPGranted;
		public long RareXPGranted;
		public long EpicXPGranted;
		public long LegendaryXPGranted;

		public int CommonHeartsRequired;
		public int UncommonHeartsRequired;
		public int RareHeartsRequired;
		public int EpicHeartsRequired;
		public int LegendaryHeartsRequired;
	}
}
