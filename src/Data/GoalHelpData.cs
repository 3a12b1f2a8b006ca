/*
 * A serializable help entry for one goal type, holding a title, description texts and sprite
 * names.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class GoalHelpData : ItemData
	{
		public GoalType Type;
		public string   Title;
		public string[] Descriptions;
		public string[] SpriteNames;
	}
}
