using System;
using UnityEngine;

namespace CatCafe.Data
{

	/*
	 *	Base data class for Items on the cafe. Encompasses furniture, cats and the cafe itself
	 */

    [Serializable]
	public class ItemData : IEquatable<ItemData>
	{
		//Base variables
		public string ID;

		//Since we are using a List, we need to override the Equals function so we can search for items by their ID
		public bool Equals(ItemData other)
		{
			// Items match on ID alone. A null `other` throws NullReferenceException here.
			return ID == other.ID;
		}
    }
}
