/*
 * Serializable data for upgrade items: a small ID-and-amount pair with a constructor, and an
 * ItemData subtype holding display text, rarity, a path string, and base and sale prices.
 */
using CatCafe.Enums;
using System;

namespace CatCafe.Data
{
    [Serializable]
	public class UpgradeItemProxy
	{
		public string id;
		public long amount;
		
		public UpgradeItemProxy(string id, long amount)
		{
			this.id = id;
			this.amount = amount;
		}
	}

    #region CatUpgradeItemData
    [Serializable]
    public class CatUpgradeItemData : ItemData
    {
        public string Name;
        public string Description;
        public ItemRarity Rarity;
        public string Path;
        public int BasePrice;
        public int SalePrice;
    }
    #endregion
}
