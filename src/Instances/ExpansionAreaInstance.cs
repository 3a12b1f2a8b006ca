/*
 * Saved item record for an expansion area, holding only whether it is unlocked.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class ExpansionAreaInstance : ItemInstance
	{
		public bool IsUnlocked;
	}
}
