/*
 * A serializable occupation string, with a flag saying whether it should be localised.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class OccupationData : ItemData
	{
		public string Occupation;
		public bool ShouldLocalise;
	}
}
