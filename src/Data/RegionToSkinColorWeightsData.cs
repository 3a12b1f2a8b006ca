/*
 * Serializable per-region weights for four skin tones, looked up by PartColor through GetValue.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class RegionToSkinColorWeightsData : ItemData
	{
		public Region Region;

		public int Dark;
		public int Medium;
		public int Yellow;
		public int Fair;

		/// <summary>
		/// Returns 0 for colours without a skin field, such as Blue.
		/// </summary>
		public int GetValue(PartColor color)
		{
			switch (color)
			{
				case PartColor.Dark:
					return this.Dark;
				case PartColor.Medium:
					return this.Medium;
				case PartColor.Yellow:
					return this.Yellow;
				case PartColor.Fair:
					return this.Fair;
				default:
					return 0;
			}
		}
	}
}
