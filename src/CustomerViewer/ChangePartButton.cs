/*
 * A button that reports its configured PartChangeAmount through the OnPartChanged delegate as soon
 * as the pointer goes down. A listener can then step through parts by that delta, for example -1
 * or +1.
 */
using UnityEngine;
using UnityEngine.EventSystems;


using CatCafe.Managers;
using CatCafe.Data;

using CatCafe.Behaviours;
using CatCafe.Instances;

namespace CatCafe.CustomerViewer
{
	public class ChangePartButton : InteractableBehaviour
	{
		public delegate void OnPartChangedHandler(int delta);

		public OnPartChangedHandler OnPartChanged;

		public int PartChangeAmount;

		public override void OnTapStart(PointerEventData data)
		{
			// A handler must be assigned to OnPartChanged before the first tap, because invoking
			// an unassigned delegate throws.
			OnPartChanged(PartChangeAmount);
		}
	}
}
