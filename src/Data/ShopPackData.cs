/*
 * Serializable definition of a shop pack, covering its display text, normal and discount prices
 * and SKUs, level range and contents. The resolved ContentList is a runtime cache that is never
 * serialized and must be filled in separately after loading.
 */
using System;
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Instances;
using UnityEngine;

namespace CatCafe.Data
{
    [Serializable]
    public class ShopPackData : ItemData
    {
        public string Title;
        public string Description;
        public string ImagePath;
        public string SKU;
        public string DiscountSKU;
        public SKUType SKUType;
        public float Price;
        public float DiscountPrice;
        public Currency PriceCurrency;
        public int Order;
        /// <summary>
        /// Length of the offer in seconds; for example, 3600 gives an OfferDuration of one hour.
        /// </summary>
        public long Duration;
        public ShopPackType PackType;
        public bool Active;
        public bool HighlightCard;
        public float MinLevel;
        public float MaxLevel;
        public string AdjustToken;
        public int Tier;
        
        public List<string> Contents;
        [NonSerialized] 
        private List<ItemInfoInstance> _cachedInstanceList;

        public TimeSpan OfferDuration => TimeSpan.FromSeconds(Duration);
        /// <summary>
        /// A pack counts as composite when it has its own image or more than one content entry.
        /// Contents is only read when ImagePath is empty.
        /// </summary>
        public bool IsComposite => !string.IsNullOrEmpty(ImagePath) || Contents.Count > 1;
        public bool IsIAP => !string.IsNullOrEmpty(SKU);
        public List<ItemInfoInstance> ContentList
        {
            get => _cachedInstanceList;
            set => _cachedInstanceList = value;
        }

        /// <summary>
        /// With useDiscount true this returns DiscountPrice and GetSku returns DiscountSKU;
        /// otherwise it returns the regular values.
        /// </summary>
        public float GetPrice(bool useDiscount)
        {
            return useDiscount ? DiscountPrice : Price;
        }

        public string GetSku(bool useDiscount)
        {
            return useDiscount ? DiscountSKU : SKU;
        }
    }
}
