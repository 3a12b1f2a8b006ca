/*
 * Serializable set of four edge insets, also exposed as lower-left and upper-right corner vectors.
 */
using UnityEngine;

namespace CatCafe.UI {
	[System.Serializable]
	public class Padding
	{
		public float Top;
		public float Bottom;
		public float Left;
		public float Right;

		public Vector2 LowerLeftInset
		{
			get
			{
				return new Vector2(Left, Bottom);
			}
		}

		public Vector2 UpperRightInset
		{
			get
			{
				return new Vector2(Right, Top);
			}
		}
	}
}
