/*
 * A serializable row mapping a part type name to its slot and attachment values.
 */
using UnityEngine;

namespace CatCafe.Data
{
	[System.Serializable]
	public class PartTypeToMixesData : ItemData
	{
		public string   PartType;
		public string[] SlotValues;
		public string[] AttachmentValues;
	}
}
