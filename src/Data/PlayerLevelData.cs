/*
 * A serializable row giving the XP required and the customer cap for one player level.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class PlayerLevelData : ItemData
	{
		public int Level;
		public long XPRequired;
		public int MaxCustomers;
	}
}
