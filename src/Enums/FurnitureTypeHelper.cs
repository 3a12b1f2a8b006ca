/*
 * Maps each furniture type to a fixed debug color, with black for any type not listed, so cells
 * can tint themselves by what they accept.
 */
using UnityEngine;

namespace CatCafe.Enums
{
	public static class FurnitureTypeHelper
	{
		public static Color GetColor(FurnitureType furnitureType)
		{
			switch (furnitureType)
			{
			case FurnitureType.Normal:
				return Color.red;
			case FurnitureType.Rug:
				return Color.green;
			case FurnitureType.Wall:
				return Color.blue;
			case FurnitureType.FloorObject:
				return Color.yellow;
			default:
				return Color.black;
			}
		}
	}
}
