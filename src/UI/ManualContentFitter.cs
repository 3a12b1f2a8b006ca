using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Behaviours;

namespace CatCafe.UI {

	/// <summary>
	/// Sizes a container to its children by hand and can line the children up centered in a row or
	/// column.
	/// </summary>
	public class ManualContentFitter : MonoBehaviour {

		[Tooltip("Horizontal spacing between elements.")]
		public float HorizontalPadding;

		[Tooltip("Vertical spacing between elements.")]
		public float VerticalPadding;

		/// <summary>
		/// Hides Component.transform with the RectTransform so size and bounds calls skip a cast;
		/// set in Awake, so fitting before Awake throws.
		/// </summary>
		private RectTransform transform;

		void Awake() {
			transform = GetComponent<RectTransform>();
		}

		/// <summary>
		/// Take a provided item, calculate the bounds, and stretch the container vertically to fit.
		/// </summary>
		/// <param name="item"></param>
		public void ExpandVertical(RectTransform item)
		{
			// Both bounds are expressed in the container's local space so they can be compared.
			var positionBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(transform);
			var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(transform, item);

			// Grows only on the sides where the item sticks out; an item fully inside leaves the
			// height as it was.
			var topDifference = itemBounds.max.y - positionBounds.max.y;
			var bottomDifference = (positionBounds.min.y - itemBounds.min.y);

			float height = positionBounds.size.y;

			if (topDifference > 0)
				height += topDifference;
			if (bottomDifference > 0)
				height += bottomDifference;

			transform.sizeDelta = new Vector2(transform.sizeDelta.x, height);
		}

		/// <summary>
		/// Take an enumerable list of items, and stretch the container vertically to fit.
		/// </summary>
		/// <param name="items">Items.</param>
		public void FitVertical(IEnumerable<RectTransform> elements)
		{
			transform.sizeDelta = new Vector2(transform.sizeDelta.x, CalculateTotalHeight(elements));
		}

		/// <summary>
		/// Calculate the full width of all elements and the height of the tallest child and set the transform size to equal it.
		/// Then align the children so they are aranged horizontally and centered.
		/// </summary>
		public void FitChildrenHorizontal()
		{
			// Size first, then align, because alignment reads the same total width.
			transform.sizeDelta = new Vector2(CalculateChildrenTotalWidth(), FindTallestChildHeight());
			AlignChildrenHorizontally();
		}

		/// <summary>
		/// Calculate the full height of all elements and the width of the widest child and set the transform size to equal it.
		/// Then align the children so they are aranged vertically and centered.
		/// </summary>
		public void FitChildrenVertical()
		{
			transform.sizeDelta = new Vector2(FindWidestChildWidth(), CalculateChildrenTotalHeight());
			AlignChildrenVertically();
		}

		/// <summary>
		/// Resize the container to fit children, but don't realign anything.
		/// </summary>
		public void FitSelf()
		{
			// Preferred sizes come from layout components on this object, so without one both may
			// be zero.
			var calculatedWidth = LayoutUtility.GetPreferredWidth(transform);
			var calculatedHeight = LayoutUtility.GetPreferredHeight(transform);
			transform.sizeDelta = new Vector2(calculatedWidth, calculatedHeight);
		}

		/// <summary>
		/// Resize the container to fit children width, but don't realign anything.
		/// </summary>
		public void FitSelfWidth()
		{
			var calculatedWidth = LayoutUtility.GetPreferredWidth(transform);
			transform.sizeDelta = new Vector2(calculatedWidth, transform.sizeDelta.y);
		}

		/// <summary>
		/// Find the width of the single widest child, for use with a vertical layout.
		/// </summary>
		/// <returns>The widest child width.</returns>
		public float FindWidestChildWidth()
		{
			var elements = transform.Cast<RectTransform>();
			return FindWidestWidth(elements);
		}

		/// <summary>
		/// Find the height of the single tallest child, for use with a horizontal layout.
		/// </summary>
		/// <returns>The tallest child height.</returns>
		public float FindTallestChildHeight()
		{
			var elements = transform.Cast<RectTransform>();
			return FindTallestHeight(elements);
		}

		/// <summary>
		/// Given a set of items, find the vertical distance between the bottom of the lowest-most element and the height of the
		/// height of the top-most element.
		/// </summary>
		/// <returns>The tallest height.</returns>
		/// <param name="elements">Items to search</param>
		public float FindTallestHeight(IEnumerable<RectTransform> elements) {
			float? top = null;
			float? bottom = null;

			foreach (var item in elements) {
				var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(item);

				// Nullable start means the first element seeds the extremes; with no elements the
				// result is 0.
				if (!top.HasValue || itemBounds.max.y > top)
					top = itemBounds.max.y;

				if (!bottom.HasValue || itemBounds.min.y < bottom)
					bottom = itemBounds.min.y;
			}

			var height = 0.0f;
			if (top.HasValue && bottom.HasValue) {
				height = top.Value - bottom.Value;
			}

			return height;
		}

		/// <summary>
		/// Given a set of items, find the horizontal distance between the left of the left-most element and the right edge
		/// of the right most element.
		/// </summary>
		/// <returns>The widest width.</returns>
		/// <param name="elements">Items to search.</param>
		public float FindWidestWidth(IEnumerable<RectTransform> elements) {
			float? left = null;
			float? right = null;

			foreach (var item in elements) {
				var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(item);

				// Despite the names, left tracks the greatest max.x and right the least min.x, so
				// the result is still right edge minus left edge.
				if (!left.HasValue || itemBounds.max.x > left)
					left = itemBounds.max.x;

				if (!right.HasValue || itemBounds.min.x < right)
					right = itemBounds.min.x;
			}

			var width = 0.0f;
			if (left.HasValue && right.HasValue) {
				width = left.Value - right.Value;
			}

			return width;
		}

		/// <summary>
		/// Calculate the total height of a provided set of elements.
		/// </summary>
		/// <param name="elements">elements to use to calculate the total height</param>
		/// <returns>The total height.</returns>
		public float CalculateTotalHeight(IEnumerable<RectTransform> elements)
		{
			var height = 0.0f;
			var count = 0;

			// Inactive elements add neither height nor padding; with no active elements count - 1
			// is -1 and the result is minus VerticalPadding.
			foreach (var item in elements)
			{
				if (item.gameObject.activeSelf)
				{
					var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(item);
					height += itemBounds.size.y;
					count++;
				}
			}

			// Add padding between elements
			height += VerticalPadding * (count - 1);

			return height;
		}

		/// <summary>
		/// Calculate the total width of all children, including padding.
		/// </summary>
		/// <returns>The children total width.</returns>
		public float CalculateChildrenTotalWidth()
		{
			var width = 0.0f;
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i) as RectTransform;
				if (child.gameObject.activeSelf)
				{
					var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(child);
					width += itemBounds.size.x;
				}
			}

			// Add padding between elements
			width += HorizontalPadding * (transform.Cast<Transform>().Count(c => c.gameObject.activeSelf) - 1);

			return width;
		}

		/// <summary>
		/// Calculate the total height of children that are active.
		/// </summary>
		/// <returns>The children total height.</returns>
		public float CalculateChildrenTotalHeight()
		{
			var height = 0.0f;
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i) as RectTransform;
				if (child.gameObject.activeSelf)
				{
					var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(child);
					height += itemBounds.size.y;
				}
			}

			// Add padding between elements
			height += VerticalPadding * (transform.Cast<Transform>().Count(c => c.gameObject.activeSelf) - 1);

			return height;
		}

		private void AlignChildrenHorizontally()
		{
			// Starts at half the total width left of center so the row ends up centered on the
			// container's pivot.
			var current = -CalculateChildrenTotalWidth() * 0.5f;

			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i) as RectTransform;
				if (child.gameObject.activeSelf)
				{
					var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(child);
					// Adds half the child's width, which centers each child only if its pivot is
					// at its middle.
					var x = current + (itemBounds.extents.x);
					current += itemBounds.size.x + HorizontalPadding;

					child.anchoredPosition = new Vector2(x, child.anchoredPosition.y);
				}
			}
		}

		public void AlignChildrenVertically()
		{
			// Stacks downward from y = 0 rather than centering; the first active child sits at the
			// top.
			var current = 0f;

			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i) as RectTransform;
				if (child.gameObject.activeSelf)
				{
					var itemBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(child);

					child.anchoredPosition = new Vector2(child.anchoredPosition.x, current);
					current -= (itemBounds.size.y + VerticalPadding);
				}
			}
		}
	}
}
