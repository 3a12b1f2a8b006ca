/*
 * Shows a reward tooltip with two mutually exclusive views: a basket view with a basket's fish
 * count, item count and image, and an item view with a furniture or cat picture and its
 * description. Start resolves the child widgets by name and gives all texts one brown colour. The
 * string overloads fill a view from a reward ID, and the bool overloads switch which view is
 * visible.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.ToolTip;
using CatCafe.UI.UIButton;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.InGameEvent
{
	public class EventRewardsTooltip : Tooltip
	{
		private Transform _basketViewRoot;

		private Transform _itemViewRoot;

		private Image _basketImage;

		private Text _containsText;

		private Text _fishText;

		private Text _itemsText;

		private Image _itemImage;

		private Text _itemDescription;

		private DeliveryManager _deliveryManager;

		private ItemManager _itemManager;

		[Inject]
		public void Initialize(DeliveryManager deliveryManager, ItemManager itemManager)
		{
			this._deliveryManager = deliveryManager;
			this._itemManager = itemManager;
		}

		public void Start()
		{
			// The view setters use these references, so they need Start to have run first.
			this.GetReferences();
			this.SetColors();
		}

		public void GetReferences()
		{
			this._basketViewRoot = base.transform.SearchForNamedChild("BasketView", false);
			this._itemViewRoot = base.transform.SearchForNamedChild("ItemView", false);
			this._basketImage = this._basketViewRoot.SearchForNamedChild<Image>("BasketImage", false);
			this._containsText = this._basketViewRoot.SearchForNamedChild<Text>("Contains", false);
			this._fishText = this._basketViewRoot.SearchForNamedChild<Text>("Fish/FishValue", false);
			this._itemsText = this._basketViewRoot.SearchForNamedChild<Text>("Items/ItemsValue", false);
			this._itemImage = this._itemViewRoot.SearchForNamedChild<Image>("ItemImage", false);
			this._itemDescription = this._itemViewRoot.SearchForNamedChild<Text>("Description", false);
		}

		private void SetColors()
		{
			Text containsText = this._containsText;
			Text fishText = this._fishText;
			Color color2;
			Color color = color2 = ColourReference.GetColour(ColourEnum.BrownColourText);
			// The chained assignments give all four texts the same colour.
			this._itemsText.color = (this._itemDescription.color = color2);
			fishText.color = (containsText.color = color);
		}

		public void SetToBasketView(string reward)
		{
			// Quality is the text after the last underscore, so "A_B_C" yields "C"; with no
			// underscore the index is -1, num becomes 0, and the whole string is kept.
			int num = reward.LastIndexOfAny(new char[]
			{
				'_'
			}) + 1;
			string quality = reward.Remove(0, num);
			DeliveryInstance instantBasket = this._deliveryManager.GetInstantBasket(quality, false);
			int amountOfFishInDeliveryInstance = this._deliveryManager.GetAmountOfFishInDeliveryInstance(instantBasket);
			int totalItemsInDelivery = this._deliveryManager.GetTotalItemsInDelivery(instantBasket);
			this._fishText.text = string.Format("{0} {1}", amountOfFishInDeliveryInstance,
				this._localizationManager.GetString("FISH"));
			this._itemsText.text = string.Format("{0} {1}", totalItemsInDelivery,
				this._localizationManager.GetString("ITEM_PLURAL"));
			this._basketImage.sprite =
				this._resourceManager.GetFrontAndBackSpritesFromBasketRarity(instantBasket.DeliveryItemData.Rarity)
					[1];
			// Passes a bool, so this calls the visibility overload rather than this method again.
			this.SetToBasketView(true);
		}

		public void SetToItemView(string reward)
		{
			this.SetToItemView(true);
			if (reward.Contains("FURN"))
			{
				this._itemImage.sprite =
					this._resourceManager.GetPreviewOrDefaultSpriteFromFurnitureID(reward);
			}
			else if (reward.Contains("CAT"))
			{
				// The portrait ID is the segment after the first underscore, so "CAT_X_Y" gives
				// "X".
				string id = reward.Split(new char[]
				{
					'_'
				})[1];
				this._itemImage.sprite = this._resourceManager.GetSpriteFromCatPortrait(id);
			}

			// The description lookup uses the full reward string, whichever branch ran.
			this._itemDescription.text = this._itemManager.GetItemDescFromItemID(reward);
		}

		public void SetToBasketView(bool active = true)
		{
			this._basketViewRoot.gameObject.SetActive(active);
			if (active)
			{
				// Passing false to the other setter only hides its view and does not call back, so
				// the two overloads never recurse.
				this.SetToItemView(false);
			}
		}

		public void SetToItemView(bool active = true)
		{
			this._itemViewRoot.gameObject.SetActive(active);
			if (active)
			{
				this.SetToBasketView(false);
			}
		}
	}
}
