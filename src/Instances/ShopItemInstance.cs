/*
 * Shop listing whose pack data comes either from ConstructedData or from the base Data cast to
 * ShopPackData. The cat-upgrade and furniture constructors build a single-item pack from item
 * data, and the third constructor takes a ready pack. ConstructedData is used only when it is
 * non-null with a non-empty ID. DayCreated is saved through a long proxy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;

namespace CatCafe.Instances
{
	[Serializable]
	public class ShopItemInstance : ItemInstance
	{
		public ShopPackData ConstructedData;

		[NonSerialized]
		public DateTime DayCreated;
		[SerializeField]
		public long _dayCreatedProxy;

		public ShopPackData ShopPackData
		{
			get
			{
				// If the ID is empty it falls back to Data; if Data is not a ShopPackData the
				// result is null, and GetPrice and GetSku then throw.
				if (ConstructedData != null && !string.IsNullOrEmpty(ConstructedData.ID))
				{
					return ConstructedData;
				}

				return Data as ShopPackData;
			}
		}

		public bool IsConstructedData
		{
			get { return ConstructedData != null && !string.IsNullOrEmpty(ConstructedData.ID); }
		}

		public ShopItemInstance() { }

		// Using constructed data
		public ShopItemInstance(CatUpgradeItemData catItemData, DateTime day) : base(catItemData)
		{
			// Wraps one cat upgrade as a one-item pack: price from SalePrice in SC, Order 0, Tier
			// -1, and one content entry with quantity 1.
			ItemID = catItemData.ID;
			ConstructedData = new ShopPackData();
			ConstructedData.ID = catItemData.ID;
			ConstructedData.Title = catItemData.Name;
			ConstructedData.Description = catItemData.Description;
			ConstructedData.Price = catItemData.SalePrice;
			ConstructedData.PriceCurrency = Currency.SC;
			ConstructedData.PackType = ShopPackType.Item;
			ConstructedData.ContentList = new List<ItemInfoInstance>();
			ConstructedData.ContentList.Add(new ItemInfoInstance(ItemType.CatUpgradeItem, catItemData.ID, 1));
			ConstructedData.Contents = new List<string>();
			ConstructedData.Contents.Add(ItemID);
			ConstructedData.Order = 0;
			ConstructedData.Tier = -1;
			DayCreated = day;
		}

		// Using constructed data
		public ShopItemInstance(FurnitureItemData furnitureItemData, DateTime day) : base(furnitureItemData)
		{
			// Same shape as the cat-upgrade pack, but priced from Cost in Tokens with pack type
			// Customisation.
			ItemID = furnitureItemData.ID;
			ConstructedData = new ShopPackData();
			ConstructedData.ID = furnitureItemData.ID;
			ConstructedData.Title = furnitureItemData.Name;
			ConstructedData.Description = furnitureItemData.Description;
			ConstructedData.Price = furnitureItemData.Cost;
			ConstructedData.PackType = ShopPackType.Customisation;
			ConstructedData.PriceCurrency = Currency.Tokens;
			ConstructedData.ContentList = new List<ItemInfoInstance>();
			ConstructedData.ContentList.Add(new ItemInfoInstance(ItemType.Furniture, furnitureItemData.ID, 1));
			ConstructedData.Contents = new List<string>();
			ConstructedData.Contents.Add(ItemID);
			ConstructedData.Order = 0;
			ConstructedData.Tier = -1;
			DayCreated = day;
		}

		public ShopItemInstance(ShopPackData shopPackData, DateTime day, bool deliveryMode) : base(shopPackData)
		{
			ItemID = shopPackData.ID;
			// Keeps the passed pack object itself, so later changes to it show through this
			// listing.
			ConstructedData = shopPackData;
			DayCreated = day;
		}

		public float GetPrice(bool useDiscount)
		{
			// The discount flag picks DiscountPrice over Price, just as GetSku picks DiscountSKU
			// over SKU.
			if (useDiscount)
			{
				return ShopPackData.DiscountPrice;
			}

			return ShopPackData.Price;
		}

		public string GetSku(bool useDiscount)
		{
			if (useDiscount)
			{
				return ShopPackData.DiscountSKU;
			}

			return ShopPackData.SKU;
		}

		public override void OnBeforeSerialize()
		{
			_dayCreatedProxy = DayCreated.ToBinary();
			base.OnBeforeSerialize();
		}

		public override void OnAfterDeserialize()
		{
			DayCreated = DateTime.FromBinary(_dayCreatedProxy);
			base.OnAfterDeserialize();
		}
	}
}
