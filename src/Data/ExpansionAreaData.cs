/*
 * A serializable data row giving the player level that an expansion area requires.
 */
using System;

namespace CatCafe.Data
{
	[Serializable]
	public class ExpansionAreaData : ItemData
	{
		public int LevelRequired;
	}
}
