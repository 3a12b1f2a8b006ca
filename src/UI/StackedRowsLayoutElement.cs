using UnityEngine;

namespace CatCafe.UI {
	/// <summary>
	/// Items to be held by a stacked rows layout
	/// </summary>
	public class StackedRowsLayoutElement : MonoBehaviour {

		[Tooltip("The element that items are added to.")]
		public RectTransform LayoutChild;

		[Tooltip("Non-layout related elements that are drawn behind the layout and foreground elements")]
		public RectTransform Background;

		[Tooltip("Non-layout related elements that are drawn over top of the layout elements")]
		public RectTransform Foreground;

		/// <summary>
		/// Gap between items inside one row.
		/// </summary>
		public float HorizontalPadding = 10.0f;
		/// <summary>
		/// Selects which padding the parent layout puts after this row.
		/// </summary>
		public bool newSection = true;

		private RectTransform transform;

		/// <summary>
		/// Counts children of LayoutChild, which may include objects other than added items.
		/// </summary>
		public int Count
		{
			get
			{
				return LayoutChild.childCount;
			}
		}

		protected virtual void Awake()
		{
			transform = GetComponent<RectTransform>();
		}

		/// <summary>
		/// Sees if an element can fit into the layout.
		/// </summary>
		/// <returns><c>true</c>, if the element is added to the layout, <c>false</c> otherwise.</returns>
		/// <param name="item">Element to add if it fits</param>
		public bool TryAdd(RectTransform item)
		{
			var bounds = GetBoundsForItem(item);

			// Padding between items is not added here, so an item can fit while the padded row is
			// wider than the row itself.
			var wouldWidth = GetContentWidth() + bounds.size.x;
			if (wouldWidth > transform.rect.width)
				return false;

			// Realigns every child on each add to keep the whole row centered.
			item.SetParent(LayoutChild, false);
			AlignChildrenHorizontally();

			return true;
		}

		/// <summary>
		/// What is the width of all children added to the layout.
		/// </summary>
		/// <returns>The content width.</returns>
		public float GetContentWidth()
		{
			var width = 0.0f;
			for (int i = 0; i < LayoutChild.childCount; i++)
			{
				var child = LayoutChild.GetChild(i) as RectTransform;
				var itemBounds = GetBoundsForItem(child);
				width += itemBounds.size.x;
			}

			// Add padding between elements
			width += HorizontalPadding * (LayoutChild.childCount - 1);

			return width;
		}

		/// <summary>
		/// What is the largest height of all children added to the layout.
		/// </summary>
		/// <returns>The content height.</returns>
		public float GetContentHeight()
		{
			var height = 0.0f;
			for (int i = 0; i < LayoutChild.childCount; i++)
			{
				var child = LayoutChild.GetChild(i) as RectTransform;
				var itemBounds = GetBoundsForItem(child);
				if (itemBounds.size.y > height)
					height = itemBounds.size.y;
			}
			return height;
		}

		private void AlignChildrenHorizontally()
		{
			var current = -GetContentWidth() * 0.5f;

			for (int i = 0; i < LayoutChild.childCount; i++)
			{
				var child = LayoutChild.GetChild(i) as RectTransform;
				var itemBounds = GetBoundsForItem(child);

				var x = current + (itemBounds.extents.x);

				current += itemBounds.size.x + HorizontalPadding;
				child.anchoredPosition = new Vector2(x, child.anchoredPosition.y);
			}
		}

		/// <summary>
		/// Shop cards report their own layout width instead of the measured bounds so that art
		/// spilling over the edge does not widen the slot.
		/// </summary>
		private Bounds GetBoundsForItem(RectTransform item)
		{
			var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(item);

			// Ignore blank space to the right of card art. Since the cats in cards can go outside their menu bounds, we need to ignore that extra space or our carts will overlap each other.
			var card = item.GetComponent<ShopCard>();
			if (card != null) {
				bounds.size = new Vector3(card.LayoutWidth, bounds.size.y, bounds.size.z);
			}           

			return bounds;
		}
	}
}
