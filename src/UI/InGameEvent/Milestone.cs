/*
 * Draws one segment of the event progress bar: a sliver with a fill image over a backing, plus a
 * reward image with a clickable back, a front icon and a highlight. EventProgressBar clones it,
 * calls Setup, Initialize and the styling methods, then sets its fill and claim state. Clicks on
 * the reward raise OnMilestoneClicked with this milestone.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.UIButton;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.InGameEvent
{
	public class Milestone : MonoBehaviour
	{
		private RectTransform _sliver;

		private Image _barFill;

		private Image _barBacking;

		private RectTransform _rewardImageRoot;

		private Image _rewardImageFront;

		private RectTransform _rewardImageBackTransform;

		private Image _rewardImageBack;

		private RectTransform _highlightedImageTransform;

		private Image _highlightedImage;

		public string RewardString;

		public int RewardIndex;

		public Milestone.MilestoneClickedHandler OnMilestoneClicked;

		public Sprite FirstSliverSpriteFront;

		public Sprite FirstSliverSpriteBack;

		public Sprite LastRewardSprite;

		private void Awake()
		{
			this.GetReferences();
			// The empty handler keeps OnMilestoneClicked non-null, since ImageClicked invokes it
			// without a check.
			this.OnMilestoneClicked += this.HandleMilestoneClickedEmpty;
		}

		private void HandleMilestoneClickedEmpty(Milestone milestone)
		{
		}

		public void Fill()
		{
			this._barFill.fillAmount = 1f;
			// A zero-duration tween sets the alpha to 1 at once.
			this._rewardImageFront.DOFade(1f, 0f);
			this._highlightedImage.gameObject.SetActive(true);
		}

		public void GetReferences()
		{
			// Children are found by name path, so the prefab needs Sliver with Fill and Backing,
			// and RewardImage with ImageFront, ImageBacking and Highlight.
			this._sliver = base.transform.SearchForNamedChild<RectTransform>("Sliver", false);
			this._barFill = this._sliver.SearchForNamedChild<Image>("Fill", false);
			this._barBacking = this._sliver.SearchForNamedChild<Image>("Backing", false);
			this._rewardImageRoot = base.transform.SearchForNamedChild<RectTransform>("RewardImage", false);
			this._rewardImageFront = this._rewardImageRoot.SearchForNamedChild<Image>("ImageFront", false);
			this._rewardImageBack = this._rewardImageRoot.SearchForNamedChild<Image>("ImageBacking", false);
			this._rewardImageBackTransform = this._rewardImageBack.GetComponent<RectTransform>();
			this._highlightedImage = this._rewardImageRoot.SearchForNamedChild<Image>("Highlight", false);
			this._highlightedImageTransform = this._highlightedImage.GetComponent<RectTransform>();
		}

		public void Initialize(InputBlockerManager inputBlockerManager, AudioManager audioManager)
		{
			// The click target is the CustomButton on the reward's back image, which is given
			// these managers here.
			this._rewardImageBack.GetComponent<CustomButton>().Initialise(inputBlockerManager, audioManager);
		}

		public void SetFillAmount(float fillAmount)
		{
			// Values of 1 or more count as full: 1.2 fills and highlights, while 0.4 sets a 40%
			// fill and hides the highlight.
			if (fillAmount >= 1f)
			{
				this.Fill();
				return;
			}

			this._barFill.fillAmount = fillAmount;
			this._highlightedImage.gameObject.SetActive(false);
		}

		public void SetRewardImage(Sprite image)
		{
			this._rewardImageFront.sprite = image;
		}

		public void ImageClicked()
		{
			this.OnMilestoneClicked(this);
		}

		public void Setup(string reward, int index, Color barColour)
		{
			// References are fetched here because clones of an inactive template have not run
			// Awake yet; the SetActive(true) call below then runs Awake.
			this.GetReferences();
			base.GetComponent<LayoutElement>().enabled = true;
			this._rewardImageFront.enabled = true;
			this._rewardImageBack.enabled = true;
			base.gameObject.SetActive(true);
			this._barFill.color = barColour;
			this._highlightedImage.color = barColour;
			// Setup may be called again on the same milestone to swap the reward; each call
			// overwrites RewardString and RewardIndex.
			this.RewardString = reward;
			this.RewardIndex = index;
			base.transform.localScale = Vector3.one;
		}

		public void SetAsFirstMilestone()
		{
			this._barFill.sprite = this.FirstSliverSpriteFront;
			this._barBacking.sprite = this.FirstSliverSpriteBack;
			// Raises the sliver to y 18.5 and gives the fill a fixed 57 by 80 size, keeping the
			// aspect of both first-segment sprites.
			this._sliver.anchoredPosition = new Vector2(this._sliver.anchoredPosition.x, 18.5f);
			this._barBacking.preserveAspect = (this._barFill.preserveAspect = true);
			this._barFill.rectTransform.sizeDelta = new Vector2(57f, 80f);
		}

		public void SetAsLastMilestone()
		{
			this._rewardImageBack.sprite = this.LastRewardSprite;
			// Enlarges the last reward to 100 by 100 and lowers it by 15; the back image and
			// highlight extend 10 past it on every side.
			this._rewardImageRoot.sizeDelta = new Vector2(100f, 100f);
			this._rewardImageRoot.anchoredPosition = new Vector2(0f, -15f);
			Vector2 offsetMax = new Vector2(10f, 10f);
			Vector2 offsetMin = new Vector2(-10f, -10f);
			this._rewardImageBackTransform.offsetMax = offsetMax;
			this._rewardImageBackTransform.offsetMin = offsetMin;
			this._highlightedImageTransform.offsetMax = offsetMax;
			this._highlightedImageTransform.offsetMin = offsetMin;
		}

		public void MarkClaimed()
		{
			// Claimed rewards are shown at 30% opacity.
			this._rewardImageFront.DOFade(0.3f, 0f);
		}

		public void MarkClaimable()
		{
			// Tints the front icon with the yellow accent colour instantly, including that
			// colour's alpha.
			this._rewardImageFront.DOColor(
				ColourReference.GetColour(ColourEnum.YellowAccentColour), 0f);
		}

		public void MarkUnclaimable()
		{
			// Restores full opacity only; any earlier tint stays.
			this._rewardImageFront.DOFade(1f, 0f);
		}

		public delegate void MilestoneClickedHandler(Milestone milestone);
	}
}
