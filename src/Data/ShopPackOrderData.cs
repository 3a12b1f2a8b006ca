/*
 * A serializable data row holding a single ShopPackType value.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class ShopPackOrderData : ItemData
	{
		public ShopPackType ShopPackType;
	}
}
