/*
 * A serializable shelf entry: its type and an Active flag, plus icon, banner, URL, localization
 * keys and a reward string.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class ShelfItemData : ItemData
	{
		public ShelfItemType ShelfItemType;
		public bool          Active;

		public bool            IsSocialNetwork;
		public IconSpriteType  Icon;
		public IconSpriteType  Banner;
		public string          URL;
		/// <summary>
		/// These fields hold localization keys, not display text.
		/// </summary>
		public string          TitleLocalizationKey;
		public string          DescriptionLocalizationKey;
		public string          VerbLocalizationKey;
		public string          Reward;
	}
}
