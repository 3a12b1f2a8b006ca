using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CatCafe.Instances;
using Zenject;

namespace CatCafe.UI {

	/// <summary>
	/// Instantiate new elements and fill up rows, attempting to keep all elements in the same row whenever possible.
	/// </summary>
	public class StackedRowsLayout : MonoBehaviour {

		[Tooltip("Prefab that is added each time a new row is required.")]
		public StackedRowsLayoutElement RowPrefab;

		public float VerticalPadding;
		public float VerticalPaddingNewSection;

		[Inject]
		private ShopRow.Factory _shopRowFactory;

		/// <summary>
		/// A Stack so Peek gives the newest row; enumeration runs newest to oldest, which doesn't
		/// matter for the sums below.
		/// </summary>
		private Stack<StackedRowsLayoutElement> rows = new Stack<StackedRowsLayoutElement>();

		private RectTransform transform;

		/// <summary>
		/// Count of rows in the stack, including partial rows.
		/// </summary>
		public int RowCount
		{
			get
			{
				return rows.Count;
			}
		}

		/// <summary>
		/// Count of total number of contained items in the stack.
		/// </summary>
		public int Count
		{
			get;
			private set;
		}

		/// <summary>
		/// The current row that is being appended to.
		/// </summary>
		public StackedRowsLayoutElement CurrentRow
		{
			get
			{
				if (rows.Count > 0)
				{
					return rows.Peek();
				}
				return null;
			}
		}

		private RectTransform CurrentRowTransfrom
		{
			get
			{
				return CurrentRow.transform as RectTransform;
			}
		}
			
		/// <summary>
		/// Adds an item to the bottom of the stack of items like a Stack, respecting size and padding properties.
		/// This will only create a new row if doing so would not cause an item to overflow into this row.
		/// </summary>
		/// <param name="rectTransform">Rect transform.</param>
		public bool Add(RectTransform rectTransform)
		{
			var newRowCreated = false;
			// Short-circuits so CurrentRow is never read when empty; if an item is too wide even
			// for a fresh row, it is dropped but still counted.
			if (rows.Count == 0 || !CurrentRow.TryAdd(rectTransform))
			{
				CreateRow(); // Create a row if this will be the first row for this layout
				newRowCreated = true;
				CurrentRow.TryAdd(rectTransform);
			}

			// Height is recomputed on every Add and not on Break, so an empty row from Break adds
			// only padding after the next Add.
			CalculateHeight();

			Count++;

			// Return if this item was added to a new row.
			return newRowCreated;
		}

		/// <summary>
		/// Break the layout up by starting a new row.
		/// Does not insert a row if the current row is empty.
		/// </summary>
		public bool Break()
		{
			// Don't create a new row if the current row is empty
			if (rows.Count > 0 && CurrentRow.Count > 0) {
				CreateRow();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes all elements in the stack.
		/// </summary>
		public void RemoveAll()
		{
			foreach (var row in rows)
			{
				// Destroy is deferred to end of frame, so children may still exist this frame even
				// though the stack is cleared.
				Destroy(row.gameObject);
			}
			
			rows.Clear();
			Count = 0;
			transform.sizeDelta = new Vector2(transform.sizeDelta.x, 0f);
		}

		private void Awake()
		{
			transform = GetComponent<RectTransform>();
		}

		private void CalculateHeight()
		{
			var calculatedHeight = 0.0f;
			foreach (var row in rows)
			{
				calculatedHeight += row.GetContentHeight();
				// Each row's padding is added after it, so the total includes trailing padding
				// below the last row.
				calculatedHeight += row.newSection ? VerticalPaddingNewSection : VerticalPadding;
			}
			transform.sizeDelta = new Vector2(transform.sizeDelta.x, calculatedHeight);
		}

		/// <summary>
		/// Instantiate a new ShopRow and ready it for use.
		/// </summary>
		private void CreateRow()
		{
			var row = _shopRowFactory.Create();
			// worldPositionStays false keeps the row's prefab layout instead of keeping its world
			// position.
			row.transform.SetParent(transform, false);

			var elementTransform = row.GetComponent<RectTransform>();
			var position = Vector2.zero;

			if (rows.Count > 0)
			{
				var heightOffset = 0f;
				// Places the new row below all existing rows; e.g. rows 80 and 60 tall with
				// padding 10 put it at y = -160.
				foreach (var r in rows)
				{
					var newOffset = r.GetContentHeight();
					if (!r.newSection)
						newOffset += VerticalPadding;
					else
						newOffset += VerticalPaddingNewSection;

					heightOffset += newOffset;
				}
				position.y -= heightOffset;
			}

			elementTransform.anchoredPosition = position;
			rows.Push(row);
		}
	}
}
