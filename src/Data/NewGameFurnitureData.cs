/*
 * A serializable description of a furniture piece in the starting layout. ToFurnitureInstance
 * turns it into a FurnitureInstance.
 */
using CatCafe.Instances;
using System;

namespace CatCafe.Data
{
	[Serializable]
	public class NewGameFurnitureData : ItemData
	{
		public string InstanceID;
		public string ItemID;

		public float PositionX;
		public float PositionY;
		public bool IsPlaced;

		/// <summary>
		/// IsPlaced sets both IsInWorld and IsPlaced, so a starting piece is either fully in the
		/// world or absent. IsPurchasePreview is always false for these instances.
		/// </summary>
		public FurnitureInstance ToFurnitureInstance(FurnitureItemData furnitureItemData)
		{
			return new FurnitureInstance(furnitureItemData)
			{
				IsInWorld = this.IsPlaced,
				IsPlaced = this.IsPlaced,
				IsPurchasePreview = false,
				InstanceID = this.InstanceID,
				PositionX = this.PositionX,
				PositionY = this.PositionY
			};
		}
	}
}
