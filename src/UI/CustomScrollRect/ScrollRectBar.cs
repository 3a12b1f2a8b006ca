/*
 * Shows a horizontal scroll indicator only while the linked content is being dragged and has room
 * to scroll. It places the bar between leftAnchor and rightAnchor in proportion to the container's
 * local x offset over the content's maximum scroll width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.CustomScrollRect
{
	public class ScrollRectBar : MonoBehaviour
	{
		private ScrollRectContainer container;

		public float leftAnchor;

		public float rightAnchor;

		private void Start()
		{
			// The container is looked up under this object's great-grandparent, so the bar must
			// sit three levels below an ancestor it shares with the container.
			this.container = base.transform.parent.parent.parent.GetComponentInChildren<ScrollRectContainer>();
		}

		private void Update()
		{
			// 1.401298E-45f is the smallest positive float, so a zero or negative scroll width
			// hides the bar and also keeps the division below from dividing by zero.
			if (this.container.Contents.MaxScrollWidth < 1.401298E-45f ||
			    !this.container.Contents.dragging)
			{
				base.GetComponent<Image>().enabled = false;
				return;
			}

			base.GetComponent<Image>().enabled = true;
			float scrollFraction = this.container.transform.localPosition.x / this.container.Contents.MaxScrollWidth;
			float trackWidth = Mathf.Abs(this.leftAnchor) + Mathf.Abs(this.rightAnchor);
			// Example with anchors -100 and 100: the track is 200 wide; a fraction of 0.25 gives
			// an offset of 50, placed at -50; a fraction of 0.75 gives 150, placed at 150 - 100 =
			// 50.
			float barOffset = trackWidth * scrollFraction;
			if (barOffset <= trackWidth / 2f)
			{
				base.transform.localPosition =
					new Vector2(this.leftAnchor + barOffset, base.transform.localPosition.y);
			}
			else
			{
				base.transform.localPosition = new Vector2(barOffset - this.rightAnchor,
					base.transform.localPosition.y);
			}

			// These clamps keep the bar inside the anchors; a negative fraction, for example, pins
			// it at leftAnchor.
			if (base.transform.localPosition.x > this.rightAnchor)
			{
				base.transform.localPosition =
					new Vector2(this.rightAnchor, base.transform.localPosition.y);
			}

			if (base.transform.localPosition.x < this.leftAnchor)
			{
				base.transform.localPosition =
					new Vector2(this.leftAnchor, base.transform.localPosition.y);
			}
		}
	}
}
