/*
 * Serializable per-region weights for four eye colours, looked up by PartColor through GetValue.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class RegionToEyeColorWeightsData : ItemData
	{
		public Region Region;

		public int Blue;
		public int Brown;
		public int Green;
		public int Dark;

		/// <summary>
		/// Any PartColor without a field here, such as Red, returns a weight of 0.
		/// </summary>
		public int GetValue(PartColor color)
		{
			switch (color)
			{
				case PartColor.Blue:
					return this.Blue;
				case PartColor.Brown:
					return this.Brown;
				case PartColor.Green:
					return this.Green;
				case PartColor.Dark:
					return this.Dark;
				default:
					return 0;
			}
		}
	}
}
