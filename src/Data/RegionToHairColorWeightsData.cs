/*
 * Serializable per-region weights for seven hair colours, looked up by PartColor through GetValue.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class RegionToHairColorWeightsData : ItemData
	{
		public Region Region;

		public int Black;
		public int Brown;
		public int Grey;

		public int Blond;
		public int Red;
		public int Pink;
		public int Blue;

		/// <summary>
		/// Any PartColor not listed below, for example Dark or Fair, returns 0, so it carries no
		/// weight for a region.
		/// </summary>
		public int GetValue(PartColor color)
		{
			switch (color)
			{
				case PartColor.Black:
					return this.Black;
				case PartColor.Brown:
					return this.Brown;
				case PartColor.Grey:
					return this.Grey;
				case PartColor.Blond:
					return this.Blond;
				case PartColor.Red:
					return this.Red;
				case PartColor.Pink:
					return this.Pink;
				case PartColor.Blue:
					return this.Blue;
				default:
					return 0;
			}
		}
	}
}
