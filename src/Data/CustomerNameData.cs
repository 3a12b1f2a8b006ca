/*
 * A serializable data row holding one customer name string.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class CustomerNameData : ItemData
	{
		public string Name;
	}
}
