/*
 * A serializable data row holding reward strings, an int Special value and button costs.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class CompartmentMGData : ItemData
	{
		public string[] Rewards;
		public int Special;
		public int[] ButtonCost;
	}
}
