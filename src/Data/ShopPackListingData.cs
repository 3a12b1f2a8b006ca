/*
 * A serializable pairing of a shop pack ID with its display position.
 */
using System;

namespace CatCafe.Data
{
	[Serializable]
	public class ShopPackListingData
	{
		public string ID;
		public int DisplayOrder;
	}
}
