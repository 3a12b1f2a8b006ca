/*
 * A serializable pair of a localization key and its text.
 */
using System;

namespace CatCafe.Data
{
	[Serializable]
	public class LocalizationStringData
	{
		public string Key;
		public string String;
	}
}
