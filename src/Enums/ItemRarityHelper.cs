/*
 * Maps the one-letter rarity codes C, U, R, E and L to ItemRarity values and back. It also steps a
 * rarity up or down by one, clamped to the enum's range.
 */
using System;
using System.Collections.Generic;

namespace CatCafe.Enums
{
	public static class ItemRarityHelper
	{
		private static readonly Dictionary<string, ItemRarity> _rarityPrefixLookup = new Dictionary<string, ItemRarity>
		{
			{"C", ItemRarity.Common},
			{"U", ItemRarity.Uncommon},
			{"R", ItemRarity.Rare},
			{"E", ItemRarity.Epic},
			{"L", ItemRarity.Legendary}
		};

		public static ItemRarity GetRarityFromString(string input)
		{
			// The lookup is case-sensitive, and an unknown code throws KeyNotFoundException, so
			// check it with IsValidRarity first.
			return _rarityPrefixLookup[input];
		}

		public static string GetStringFromRarity(ItemRarity input)
		{
			// The reverse lookup scans every entry; a null result means the value has no code.
			foreach (string key in _rarityPrefixLookup.Keys)
			{
				if (_rarityPrefixLookup[key] == input)
				{
					return key;
				}
			}

			return null;
		}

		public static bool IsValidRarity(string input)
		{
			return _rarityPrefixLookup.ContainsKey(input);
		}

		public static ItemRarity Downgrade(ItemRarity rarity)
		{
			// Clamped at 0, so the lowest rarity downgrades to itself. This relies on enum values
			// being numbered from 0 without gaps.
			var downgradedIndex = (int) rarity - 1;
			if (downgradedIndex < 0)
				downgradedIndex = 0;

			return (ItemRarity) downgradedIndex;
		}

		public static ItemRarity Upgrade(ItemRarity rarity)
		{
			var upgradedIndex = (int) rarity + 1;
			// The highest valid index is the count of names minus one. For example, with five
			// names, an Upgrade from index 4 stays at 4.
			int maxIndex      = Enum.GetNames(typeof(ItemRarity)).Length;
			if (upgradedIndex >= maxIndex)
				upgradedIndex = maxIndex - 1;

			return (ItemRarity) upgradedIndex;
		}
	}
}
