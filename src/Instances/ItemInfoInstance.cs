/*
 * Serializable record of one grant: an item type, an item ID, a currency and a quantity. The
 * constructors cover item grants and currency-only grants, and any field a constructor does not
 * set keeps its default value.
 */
using System;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class ItemInfoInstance
    {
        public ItemType ItemType;
        public string ItemID;
        public Currency Currency;
        public int Quantity;

        public ItemInfoInstance(ItemType itemType, string itemId, Currency currency, int quantity)
        {
            ItemType = itemType;
            ItemID = itemId;
            Currency = currency;
            Quantity = quantity;
        }

        public ItemInfoInstance(ItemType itemType, string itemId, int quantity)
        {
            ItemType = itemType;
            ItemID = itemId;
            Quantity = quantity;
        }

        /// <summary>
        /// Currency-only grants are tagged GenericCurrency and leave ItemID null.
        /// </summary>
        public ItemInfoInstance(Currency currency, int quantity)
        {
            ItemType = ItemType.GenericCurrency;
            Currency = currency;
            Quantity = quantity;
        }

        public ItemInfoInstance()
        {
            
        }
    }
}
