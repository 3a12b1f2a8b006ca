/*
 * Orders the CustomerNote children so notes lower on screen are drawn on top.
 * UpdateOrderOfChildren repeatedly takes the lowest remaining note via GetLowestNote, which scans
 * the shared _customerNotes list, then assigns sibling indices from that order.
 */
using UnityEngine;
using CatCafe.UI.Canvases;
using System.Collections.Generic;
using System.Linq;
using CatCafe.UI.Delivery;

namespace CatCafe.UI.Canvases {

	public class CollectableCanvas : BaseGameCanvas {

		#region Private fields
		private List<CustomerNote> _customerNotes;
		#endregion

		#region Public methods
		public void UpdateOrderOfChildren() {
			_customerNotes = GetComponentsInChildren<CustomerNote>().ToList();
			if(_customerNotes == null) {
				return;
			}

			int customerNotesCount = _customerNotes.Count();
			List<CustomerNote> lowestToHighestNotes = new List<CustomerNote>();
			for (int i = 0; i < customerNotesCount; i++) {
				// Each pass removes the current lowest note from _customerNotes, so the loop is a
				// selection sort that empties the list; GetLowestNote is called only while a note
				// remains.
				CustomerNote customerNote = GetLowestNote();
				lowestToHighestNotes.Add(customerNote);
				_customerNotes.Remove(customerNote);
			}

			for (int i = 0; i < lowestToHighestNotes.Count; i++) {
				// Indices run from Count - 1 down to 0: the lowest note gets the highest index and is
				// drawn last, on top.
				lowestToHighestNotes[i].transform.SetSiblingIndex(lowestToHighestNotes.Count - 1 - i);
			}		
		}

		CustomerNote GetLowestNote() {
			// Starts from the first element; the comparison is strict, so among equal y values the
			// earlier note in the list wins.
			CustomerNote lowest = _customerNotes[0];
			for (int i = 0; i < _customerNotes.Count; i++) {
				if(_customerNotes[i].AnchoredPosition.y < lowest.AnchoredPosition.y) {
					lowest = _customerNotes[i];
				}
			}

			return lowest;
		}
		#endregion
	}
}
