/*
 * A serializable customer part definition. Tags and Clashes hold comma-separated text, and TagList
 * and ClashArrays split it into lists on each read.
 */
using System;
using System.Collections.Generic;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class PartItemData : ItemData
	{
		/// <summary>
		/// Example: Type "Hair" with IdInType "03" gives "Hair_03".
		/// </summary>
		public string UniqueId
		{
			get
			{
				return Type + "_" + IdInType;
			}
		}

		public string IdInType;
		public string Type;
		public string Alias;
		public string Tags;
		public string Clashes;
		public string Path;

		public string[] Resources;

		public PartColor PartColor;

		public bool RandomCustomerChoosable;

		public List<string> TagList
		{
			get
			{
				List<string> result = new List<string>();

				char[] delimiters   = new char[] {','};
				// Split keeps empty entries and surrounding spaces, so "a, b," yields "a", " b"
				// and "". A null Tags throws.
				string[] tagStrings = Tags.Split(delimiters);

				foreach (string tag in tagStrings)
				{
					result.Add(tag);
				}

				return result;
			}
		}

		/// <summary>
		/// Each comma-separated clash is split again on underscores, so "Hair_03,Eyes_01" becomes
		/// ["Hair","03"] and ["Eyes","01"], matching the Type_IdInType form of UniqueId.
		/// </summary>
		public List<string[]> ClashArrays
		{
			get
			{
				List<string[]> result = new List<string[]>();

				char[] delimiters    = new char[] {','};
				string[] clashStrings = Clashes.Split(delimiters);

				delimiters = new char[] {'_'};
				for (int i = 0; i < clashStrings.Length; i++)
				{
					result.Add(clashStrings[i].Split(delimiters));
				}

				return result;
			}
		}
	}
}
