/*
 * A serializable shop section listing its packs. GetPackDisplayOrderByID finds a pack's display
 * order by its ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class ShopSectionData : ItemData
	{
		public ShopPackType ShopPackType;
		public int DisplayOrder;

		public List<ShopPackListingData> ShopPacks;

		public int GetPackDisplayOrderByID(string ID)
		{
			// Takes the first pack with a matching ID; when no pack matches, the result is -1.
			ShopPackListingData shopPack = ShopPacks.FirstOrDefault(p => p.ID == ID);

			if (shopPack == null) return -1;

			return shopPack.DisplayOrder;
		}
	}
}
