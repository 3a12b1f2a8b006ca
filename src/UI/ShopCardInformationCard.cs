/*
 * Drives an expanded shop pack detail card: it fills the title, description, price, quantity and
 * owned count from either a shop pack ID looked up in the database or a shop item instance,
 * decides whether buying is allowed, and handles buy taps through confirmation and can't-afford
 * prompts. Setting ShopPackID or ShopPackInstance calls Refresh, which takes the instance path
 * when the instance has constructed data and the ID path otherwise. Show and Hide run coroutines
 * that tween the card between the small shop card's layout and its own resting layout, sharing the
 * recorded origin fields, _sequence and _isAnimatingOut. Awake uses the injected _shopManager and
 * _shopCardInformationUI, so Initialize must run before it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using System;
using UnityEngine;
using CatCafe.UI.Effects;
using CatCafe.Managers;
using Runaway.Extensions;
using Zenject;
using CatCafe.Events;
using DG.Tweening;
using CatCafe.Localization;
using UnityEngine.UI;
using CatCafe.Instances;
using CatCafe.UI.UIButton;
using CatCafe.UI.Delivery;

namespace CatCafe.UI
{
	/// <summary>
	/// This monobehaviour controls transitioning the size of the card, and its contents
	/// </summary>
	public class ShopCardInformationCard : MonoBehaviour
	{
		/// <summary>
		/// The time it takes for this information card to animate in / out when shown / hidden
		/// </summary>
		[Tooltip("The time it takes for this information card to animate in / out when shown / hidden")]
		public float AnimateInTime = 0.33f;
		/// <summary>
		/// The y position that this card will animate FROM when opened
		/// </summary>
		[Tooltip("The y position that this card will animate FROM when opened")]
		public float OffScreenPosition = -1000f;
		/// <summary>
		/// Seconds the item image takes to fade in DoFadeItemImage; that coroutine also waits this
		/// long after starting the tween.
		/// </summary>
		public float ItemImageFadeTime = 0.25f;

		/// <summary>
		/// A null value is ignored and keeps the previous ID and data. _shopPackInstance is left as
		/// it is, so Refresh still takes the instance path if a previously set instance has
		/// constructed data.
		/// </summary>
		public string ShopPackID
		{
			set
			{
				if (value == null)
				{
					return;
				}

				_shopPackID = value;
				_shopPackData = _dataManager.ShopPackDB.GetByID(_shopPackID);
				Refresh();
			}
		}

		/// <summary>
		/// Null clears the instance without refreshing. Otherwise _shopPackData becomes the
		/// instance's Data cast to ShopPackData (null if Data is some other type) before Refresh
		/// runs.
		/// </summary>
		public ShopItemInstance ShopPackInstance
		{
			set
			{
				if (value == null)
				{
					_shopPackInstance = value;
					return;
				}

				_shopPackInstance = value;
				_shopPackData = _shopPackInstance.Data as ShopPackData;
				Refresh();
			}
		}

		/// <summary>
		/// These getters read the live layout of the resizable root and the image block, which the
		/// tweens change every frame while animating.
		/// </summary>
		public Vector2 SizeDelta
		{
			get
			{
				return _sizeAndScaleTransform.sizeDelta;
			}
		}

		public Vector3 Scale
		{
			get
			{
				return _sizeAndScaleTransform.localScale;
			}
		}

		public Vector2 ImageAnchoredPosition
		{
			get
			{
				return _imageAndQuantity.anchoredPosition;
			}
		}

		public Vector2 ImageSizeDelta
		{
			get
			{
				return _imageAndQuantity.sizeDelta;
			}
		}

		public RectTransform ImageMiddle
		{
			get
			{
				return _itemImageMiddle;
			}
		}

		// Components
		private ShopPackData _shopPackData;
		private Text _title;
		private LocalizedText _localizedTitle;
		private Text _description;
		private LocalizedText _localizedDescription;
		private Image _image;
		private RectTransform _imageAndQuantity;
		private Text _price;
		private LocalizedText _localizedPrice;
		private Image _currency;
		private Text _quantity;
		private Image _background;
		private GameObject _currentPossession;
		private Text _currentPossessionText;
		private Image _currenPossessionQuantityBackground;
		private Text _currentPossessionQuantityText;
		private ManualContentFitter _currentPossessionContentFitter;
		private Button _buyButton;

		private Image _buyButtonImage;
		private Text _buyButtonText;

		/// <summary>
		/// Found by the same child names as _currency and _price in Awake; the fade code works
		/// through these fields.
		/// </summary>
		private Image _currencyImage;
		private Text _priceText;

		private RectTransform _floatyTextSpawn;

		/// <summary>
		/// The two possible sources of the shown pack; Refresh, UpdatePrompts and
		/// SendPurchaseRequest each choose between them.
		/// </summary>
		private string _shopPackID;
		private ShopItemInstance _shopPackInstance;

		private const float DELIVERY_CONTENTS_EVENT_AND_SC_TEXT_WIDTH = 250f;

		// Prompts
		private FloatyTextBehaviour confirmationPrompt;
		private FloatyTextBehaviour cantAffordPrompt;
		/// <summary>
		/// Localization keys: the first two are passed to the prompt code, the last is set on the
		/// price label for packs priced at zero or less.
		/// </summary>
		private const string TOOLTIP_TAP_CONFIRM = "TOOLTIP_TAP_CONFIRM";
		private const string TOOLTIP_CANNOT_AFFORD = "TOOLTIP_CANNOT_AFFORD";
		private const string SHOP_PRICE_FREE = "SHOP_PRICE_FREE";
		#region Animation Stuff
		/// <summary>
		/// Hides the inherited transform with the RectTransform found in Awake, so code running
		/// before Awake sees null here.
		/// </summary>
		private RectTransform transform;
		/// <summary>
		/// Child whose size and scale are tweened; the whole card resizes through it.
		/// </summary>
		private RectTransform _sizeAndScaleTransform;

		private RectTransform _itemImageMiddle;

		private ParticleSystem _popParticleSystem;
		private CustomButton _closeButton;

		// Origin
		private Vector3 _originPosition;
		/// <summary>
		/// Origin fields hold the resting layout captured at the start of each animate-in;
		/// MatchOrigin writes them back.
		/// </summary>
		private Vector2 _originSizeDelta;
		private Vector3 _originScale;
		private Vector2 _imageOriginAnchoredPosition;
		private Vector2 _imageOriginSizeDelta;
		/// <summary>
		/// Last started sequence, kept so Show can kill it before starting a new one.
		/// </summary>
		private Sequence _sequence;
		/// <summary>
		/// True from the start of DoAnimateOut until it finishes, so a Show that interrupts a hide
		/// knows to restore the origin layout first.
		/// </summary>
		private bool _isAnimatingOut;
		#endregion
		#region InjectionProperties
		private DataManager _dataManager;
		private ResourceManager _resourceManager;
		private InventoryManager _inventoryManager;
		private ShopManager _shopManager;
		private ShopCardInformationUI _shopCardInformationUI;
		private FloatyTextBehaviour.Factory _floatyTextFactory;
		private AudioManager _audioManager;
		private ModalDialogueManager _modalDialogueManager;
		private ItemManager _itemManager;
		private FCMManager _fcmManager;
		private WorldManager _worldManager;
		private DeliveryContentsInfo.Factory _deliveryContentsInfoFactory;
		private DeliveryContentsInfo _deliveryContentsInfo;
		#endregion
		#region Initialize, Awake, Start, OnDestroy, Update
		/// <summary>
		/// Zenject injection method; it only stores the dependencies for later use.
		/// </summary>
		[Inject]
		private void Initialize(DataManager dataManager, ResourceManager resourceManager, InventoryManager inventoryManager, ShopManager shopManager, ShopCardInformationUI shopCardInformationUI, FloatyTextBehaviour.Factory floatyTextFactory, AudioManager audioManager, DeliveryContentsInfo.Factory deliveryContentsInfoFactory, ModalDialogueManager modalDialogueManager, ItemManager itemManager, FCMManager fcmManager, WorldManager worldManager)
		{
			_dataManager = dataManager;
			_resourceManager = resourceManager;
			_inventoryManager = inventoryManager;
			_shopManager = shopManager;
			_shopCardInformationUI = shopCardInformationUI;
			_floatyTextFactory = floatyTextFactory;
			_audioManager = audioManager;
			_deliveryContentsInfoFactory = deliveryContentsInfoFactory;
			_modalDialogueManager = modalDialogueManager;
			_itemManager = itemManager;
			_fcmManager = fcmManager;
			_worldManager = worldManager;
		}

		/// <summary>
		/// Caches every child component by name, then subscribes to purchase completion (undone in
		/// OnDestroy) and wires the close button to the UI's Hide.
		/// </summary>
		private void Awake()
		{
			transform = GetComponent<RectTransform>();

			_sizeAndScaleTransform = transform.SearchForNamedChild<RectTransform>("SizeAndScale", false);

			_title = transform.SearchForNamedChild<Text>("Title");
			_localizedTitle = _title.GetComponent<LocalizedText>();

			_description = transform.SearchForNamedChild<Text>("Description");
			_localizedDescription = _description.GetComponent<LocalizedText>();

			_background = transform.SearchForNamedChild<Image>("Background");

			_price = transform.SearchForNamedChild<Text>("PriceText");
			_localizedPrice = _price.GetComponent<LocalizedText>();

			_quantity = transform.SearchForNamedChild<Text>("QuantityText");

			_currency = transform.SearchForNamedChild<Image>("CurrencyImage");

			_currentPossession = transform.SearchForNamedChild("CurrentPossession").gameObject;
			_currentPossessionText = transform.SearchForNamedChild<Text>("CurrentPossessionText");
			_currenPossessionQuantityBackground = transform.SearchForNamedChild<Image>("CurrentPossessionQuantityBackground");
			_currentPossessionQuantityText = transform.SearchForNamedChild<Text>("CurrentPossessionQuantity");

			_buyButton = transform.SearchForNamedChild<Button>("BuyButton");
			_buyButtonImage = transform.SearchForNamedChild<Image>("BuyButton");
			_buyButtonText = transform.SearchForNamedChild<Text>("BuyText");

			_floatyTextSpawn = transform.SearchForNamedChild<RectTransform>("FloatyTextSpawnPosition");

			_image = transform.SearchForNamedChild<Image>("ItemImage");
			_imageAndQuantity = transform.SearchForNamedChild<RectTransform>("ImageAndQuantity");

			_currencyImage = transform.SearchForNamedChild<Image>("CurrencyImage");
			_priceText = transform.SearchForNamedChild<Text>("PriceText");

			_itemImageMiddle = transform.SearchForNamedChild<RectTransform>("ItemImageMiddle");

			_popParticleSystem = transform.SearchForNamedChild<ParticleSystem>("PopParticleSystem");
			_closeButton = transform.SearchForNamedChild<CustomButton>("SizeAndScale/FauxCloseButton", false);

			_shopManager.OnPurchaseComplete += _shopManager_OnPurchaseComplete;
			_closeButton.RegisterEvent(_shopCardInformationUI.Hide);
		}

		/// <summary>
		/// Re-evaluates the buy button after any purchase, but only while the card is active in the
		/// hierarchy; an inactive card gets its state on the next Refresh.
		/// </summary>
		private void _shopManager_OnPurchaseComplete(object sender, ShopEventArgs e)
		{
			if (_buyButton != null && gameObject.activeInHierarchy)
			{
				_buyButton.interactable = IsPurchaseAvailable();
			}
		}

		public void OnDestroy()
		{
			_shopManager.OnPurchaseComplete -= _shopManager_OnPurchaseComplete;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Stopping coroutines also stops a running DoAnimateOut or item fade. If a hide was cut
		/// off, MatchOrigin puts back the resting layout so that DoAnimateIn records that layout as
		/// the origin instead of a half-shrunk one.
		/// </summary>
		public void Show()
		{
			gameObject.SetActive(true);
			ShowItemImage(true);
			StopAllCoroutines();
			if (_sequence != null)
			{
				_sequence.Kill();
			}
			if (_isAnimatingOut)
			{
				_isAnimatingOut = false;
				MatchOrigin();
			}
			StartCoroutine(DoAnimateIn());
		}

		public void Hide()
		{
			// The object is activated because a coroutine cannot start on an inactive GameObject;
			// DoAnimateOut deactivates it when it ends.
			gameObject.SetActive(true);
			StopAllCoroutines();
			StartCoroutine(DoAnimateOut());
		}

		/// <summary>
		/// Constructed instance data takes priority; any other case, including an instance without
		/// constructed data, reads the pack by _shopPackID.
		/// </summary>
		public void Refresh()
		{
			if (_shopPackInstance != null && _shopPackInstance.IsConstructedData)
			{
				RefreshFromInstance();
			}
			else
			{
				RefreshFromData();
			}
		}

		/// <summary>
		/// Takes the first content item's ID and, if it contains an underscore, keeps only the
		/// second segment, so "a_b_c" becomes "b". First throws on an empty content list. The new
		/// info object is parented to the resizable root without keeping its world position, then
		/// placed at local (0, -80).
		/// </summary>
		private void SetupDeliveryFields(ShopPackData shopPack)
		{
			string firstContentId = shopPack.ContentList.First().ItemID;
			string[] splitId = firstContentId.Split(new char[] { '_' });
			if (splitId.Length > 1)
			{
				firstContentId = splitId[1];
			}
			_deliveryContentsInfo = _deliveryContentsInfoFactory.Create(firstContentId);
			_deliveryContentsInfo.transform.SetParent(_sizeAndScaleTransform, false);
			_deliveryContentsInfo.transform.localPosition = new Vector2(0, -80f);
		}

		/// <summary>
		/// Reloads the pack by _shopPackID and overwrites _shopPackData, so this path needs a valid
		/// ID even if the instance setter set the data.
		/// </summary>
		private void RefreshFromData()
		{
			Debug.Log("Refresh from data");
			ShopPackData shopPack = _dataManager.ShopPackDB.GetByID(_shopPackID);
			_shopPackData = shopPack;

			_localizedTitle.SetKeyAndUpdate(shopPack.Title);
			_localizedDescription.SetKeyAndUpdate(shopPack.Description);
			Debug.Log("shopPack.PackType: " + shopPack.PackType.ToString());

			// Destroys the previous delivery info so repeated refreshes do not stack copies under
			// the card.
			if (_deliveryContentsInfo != null)
			{
				GameObject.Destroy(_deliveryContentsInfo.gameObject);
				_deliveryContentsInfo = null;
			}

			// TieredIAP, Disc and Event packs get a taller description placed higher; the rest get
			// a shorter one placed lower, and Delivery packs hide it and show the delivery
			// contents info instead.
			if (shopPack.PackType == ShopPackType.TieredIAP || shopPack.PackType == ShopPackType.Disc || shopPack.PackType == ShopPackType.Event)
			{
				// Description needs more space
				_localizedDescription.gameObject.SetActive(true);
				Vector2 descriptionPosition = _localizedDescription.transform.localPosition;
				descriptionPosition.y = -58f;
				RectTransform descriptionRect = _localizedDescription.GetComponent<RectTransform>();
				descriptionRect.sizeDelta = new Vector2(descriptionRect.sizeDelta.x, 120f);
				_localizedDescription.transform.localPosition = descriptionPosition;
			}
			else
			{
				Vector2 descriptionPosition = _localizedDescription.transform.localPosition;
				descriptionPosition.y = -116;
				RectTransform descriptionRect = _localizedDescription.GetComponent<RectTransform>();
				descriptionRect.sizeDelta = new Vector2(descriptionRect.sizeDelta.x, 75f);
				_localizedDescription.transform.localPosition = descriptionPosition;


				if (shopPack.PackType == ShopPackType.Delivery)
				{
					SetupDeliveryFields(shopPack);
					_localizedDescription.gameObject.SetActive(false);
				}
				else
				{
					_localizedDescription.gameObject.SetActive(true);
				}
			}

			// The discount applies only when the player is FCM and DiscountPrice is positive:
			// Price 500 with DiscountPrice 400 shows "400", while DiscountPrice 0 shows "500".
			bool fcmPlayerWithDiscount = _fcmManager.IsPlayerFCM() && shopPack.DiscountPrice > 0;

			if (shopPack.PriceCurrency != Currency.RealCurrency)
			{
				// The free check reads the undiscounted Price, so a pack with Price 0 shows the
				// free key whatever its discount.
				if(shopPack.Price <= 0)
				{
					_localizedPrice.SetKeyAndUpdate(SHOP_PRICE_FREE);
					_currency.gameObject.SetActive(false);
				}
				else
				{
					float price;
					if (fcmPlayerWithDiscount)
					{
						price = shopPack.DiscountPrice;
					}
					else
					{
						price = shopPack.Price;
					}

					// "n0" formats with group separators and no decimals in the current culture,
					// so 1500 becomes "1,500" under an English culture.
					_price.text = price.ToString("n0");
					_currency.gameObject.SetActive(true);
					_resourceManager.GetCurrencySpriteIntoImage(shopPack.PriceCurrency, _currency);
				}
			}
			else
			{
				// Real-money packs show the store's localized price for the SKU that matches the
				// discount flag, with no currency icon.
				string sku = shopPack.GetSku(fcmPlayerWithDiscount);
				_price.text = _shopManager.GetLocalisedPriceStringForSKU(sku);
				_currency.gameObject.SetActive(false);
			}

			SetQuantity(shopPack.ContentList);
			RefreshQuantityOwned();

			// Set last, after the content has been refreshed, so the button reflects the pack just
			// shown.
			_buyButton.interactable = IsPurchaseAvailable();
		}

		/// <summary>
		/// Same price display as RefreshFromData, except that the free check uses the price
		/// GetPrice returns for the discount flag, so a discounted price of zero also shows the
		/// free label.
		/// </summary>
		private void UpdateCurrencySprite()
		{
			ShopPackData shopPack = _dataManager.ShopPackDB.GetByID(_shopPackID);

			bool fcmPlayerWithDiscount = _fcmManager.IsPlayerFCM() && shopPack.DiscountPrice > 0;

			float price = shopPack.GetPrice(fcmPlayerWithDiscount);
			string sku = shopPack.GetSku(fcmPlayerWithDiscount);

			if (shopPack.PriceCurrency != Currency.RealCurrency)
			{
				if (price <= 0)
				{
					_localizedPrice.SetKeyAndUpdate(SHOP_PRICE_FREE);
					_currency.gameObject.SetActive(false);
				}
				else
				{
					_price.text = price.ToString("n0");
					_currency.gameObject.SetActive(true);
					_resourceManager.GetCurrencySpriteIntoImage(shopPack.PriceCurrency, _currency);
				}
			}
			else
			{
				_price.text = _shopManager.GetLocalisedPriceStringForSKU(sku);
				_currency.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Text, layout and price come from the instance's ShopPackData, while the delivery fields
		/// come from its ConstructedData. Real-money prices always use ShopPackData.SKU, with no
		/// discount variant.
		/// </summary>
		private void RefreshFromInstance()
		{
			_localizedTitle.SetKeyAndUpdate(_shopPackInstance.ShopPackData.Title);
			_localizedDescription.SetKeyAndUpdate(_shopPackInstance.ShopPackData.Description);

			if (_deliveryContentsInfo != null)
			{
				GameObject.Destroy(_deliveryContentsInfo.gameObject);
				_deliveryContentsInfo = null;
			}

			if (_shopPackInstance.ShopPackData.PackType == ShopPackType.TieredIAP || _shopPackInstance.ShopPackData.PackType == ShopPackType.Disc || _shopPackInstance.ShopPackData.PackType == ShopPackType.Event)
			{
				// Description needs more space
				_localizedDescription.gameObject.SetActive(true);
				Vector2 descriptionPosition = _localizedDescription.transform.localPosition;
				descriptionPosition.y = -58f;
				RectTransform descriptionRect = _localizedDescription.GetComponent<RectTransform>();
				descriptionRect.sizeDelta = new Vector2(descriptionRect.sizeDelta.x, 120f);
				_localizedDescription.transform.localPosition = descriptionPosition;
			}
			else
			{
				Vector2 descriptionPosition = _localizedDescription.transform.localPosition;
				descriptionPosition.y = -116;
				RectTransform descriptionRect = _localizedDescription.GetComponent<RectTransform>();
				descriptionRect.sizeDelta = new Vector2(descriptionRect.sizeDelta.x, 75f);
				_localizedDescription.transform.localPosition = descriptionPosition;


				if (_shopPackInstance.ShopPackData.PackType == ShopPackType.Delivery)
				{
					SetupDeliveryFields(_shopPackInstance.ConstructedData);
					_localizedDescription.gameObject.SetActive(false);
				}
				else
				{
					_localizedDescription.gameObject.SetActive(true);
				}
			}

			if (_shopPackInstance.ShopPackData.PriceCurrency != Currency.RealCurrency)
			{
				if (_shopPackInstance.ShopPackData.Price <= 0)
				{
					_localizedPrice.SetKeyAndUpdate(SHOP_PRICE_FREE);
					_currency.gameObject.SetActive(false);
				}
				else
				{
					float price;
					if (_fcmManager.IsPlayerFCM() && _shopPackInstance.ShopPackData.DiscountPrice > 0)
					{
						price = _shopPackInstance.ShopPackData.DiscountPrice;
					}
					else
					{
						price = _shopPackInstance.ShopPackData.Price;
					}

					_price.text = price.ToString("n0");
					_currency.gameObject.SetActive(true);
					_resourceManager.GetCurrencySpriteIntoImage(_shopPackInstance.ShopPackData.PriceCurrency, _currency);
				}
			}
			else
			{
				_price.text = _shopManager.GetLocalisedPriceStringForSKU(_shopPackInstance.ShopPackData.SKU);
				_currency.gameObject.SetActive(false);
			}

			SetQuantity(_shopPackInstance.ShopPackData.ContentList);
			RefreshQuantityOwned();

			_buyButton.interactable = IsPurchaseAvailable();
		}

		/// <summary>
		/// Checks run in order. An Event pack is blocked while the event booster is active, and a
		/// TieredIAP or Disc pack is blocked once its timed instance has AmountPurchased above
		/// zero. With no instance, anything else is allowed. A Customisation instance whose first
		/// item is WorldFloor or WorldWall furniture is allowed only while none is owned.
		/// </summary>
		private bool IsPurchaseAvailable()
		{
			if (_shopPackData != null)
			{
				if (_shopPackData.PackType == ShopPackType.Event && _worldManager.GetIGEventStatus().EventBoosterActive)
				{
					return false;
				}
				else if (_shopPackData.PackType == ShopPackType.TieredIAP || _shopPackData.PackType == ShopPackType.Disc)
				{
					if (_shopManager.GetTimedShopPackInstanceForShopPack(_shopPackData).AmountPurchased > 0)
					{
						return false;
					}
				}
			}

			if (_shopPackInstance == null)
			{
				return true;
			}

			if (_shopPackInstance.ShopPackData.PackType == ShopPackType.Customisation)
			{
				string furnitureID = _shopPackInstance.ShopPackData.ContentList[0].ItemID;
				FurnitureItemData itemData = _dataManager.FurnitureDB.GetByID(furnitureID);

				if (itemData.FurnitureType == FurnitureType.WorldFloor || itemData.FurnitureType == FurnitureType.WorldWall)
				{
					return _inventoryManager.GetFurnitureQuantityForID(furnitureID) == 0;
				}
			}

			return true;
		}

		/// <summary>
		/// Blanks the text fields, resets the currency icon to the SC sprite and hides the
		/// possession row; the stored ID and instance are left unchanged.
		/// </summary>
		public void Clear()
		{
			_title.text = "";
			_description.text = "";
			_price.text = "";
			_resourceManager.GetCurrencySpriteIntoImage(Currency.SC, _currency);
			_currentPossession.SetActive(false);
		}

		/// <summary>
		/// A purchase is sent only when UpdatePrompts returns true; for real-money and HC packs the
		/// first tap shows a confirmation prompt and a later tap while it is still alive buys.
		/// Refresh runs in every case so the button state updates.
		/// </summary>
		public void OnBuyButtonTapped()
		{
			_audioManager.PlaySFX(AudioEvent.BasicButtonClick);

			if (UpdatePrompts())
			{
				SendPurchaseRequest();
			}

			Refresh();
		}

		public void ShowItemImage(bool visible)
		{
			_image.enabled = visible;
		}

		/// <summary>
		/// Does nothing when the card is inactive in the hierarchy, because coroutines cannot start
		/// there.
		/// </summary>
		public void FadeItemImage(bool visible, float delay)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DoFadeItemImage(visible, delay));
			}
		}

		/// <summary>
		/// Counts only the first content item, from the instance's ShopPackData when an instance is
		/// set and otherwise from the pack looked up by ID.
		/// </summary>
		public void RefreshQuantityOwned()
		{
			long quantityOwned;

			if (_shopPackInstance != null)
			{
				quantityOwned = GetQuantityOwnedForItemID(_shopPackInstance.ShopPackData.ContentList[0].ItemID, _shopPackInstance.ShopPackData.ContentList[0].ItemType);
			}
			else
			{
				ShopPackData shopPack = _dataManager.ShopPackDB.GetByID(_shopPackID);
				quantityOwned = GetQuantityOwnedForItemID(shopPack.ContentList[0].ItemID, shopPack.ContentList[0].ItemType);
			}

			_currentPossessionQuantityText.text = quantityOwned.ToString("n0");
		}

		public void Pop()
		{
			_popParticleSystem.Play();
		}
		#endregion

		#region Coroutines
		/// <summary>
		/// After the delay the image is enabled even for a fade-out, then its alpha is snapped to
		/// the opposite of the target (visible gives start 0, end 1) and tweened. StopAllCoroutines
		/// during the delay cancels the fade; once started, the DOTween fade carries on regardless.
		/// </summary>
		private IEnumerator DoFadeItemImage(bool visible, float delay)
		{
			yield return new WaitForSeconds(delay);
			ShowItemImage(true);

			int initialOpacity = Convert.ToInt32(!visible);
			_image.color = new Color(_image.color.r, _image.color.g, _image.color.b, initialOpacity);
			int finalOpacity = Convert.ToInt32(visible);

			_image.DOFade(finalOpacity, ItemImageFadeTime);
			yield return new WaitForSeconds(ItemImageFadeTime);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// A count is shown only for a single content entry with Quantity above 1: one entry of 3
		/// shows "3", while one entry of 1 or two entries show nothing. First throws on an empty
		/// list.
		/// </summary>
		private void SetQuantity(IEnumerable<ItemInfoInstance> packContents)
		{
			ItemInfoInstance info = packContents.First();

			if (packContents.Count() == 1 && info.Quantity > 1)
			{
				_quantity.text = info.Quantity.ToString("n0");
				return;
			}
			_quantity.text = "";
		}

		/// <summary>
		/// The fields are not nulled, but Unity's == reports destroyed objects as null, so the Show
		/// methods treat the prompts as gone afterwards.
		/// </summary>
		private void RemovePrompts()
		{
			if (confirmationPrompt != null)
			{
				GameObject.Destroy(confirmationPrompt.gameObject);
			}

			if (cantAffordPrompt != null)
			{
				GameObject.Destroy(cantAffordPrompt.gameObject);
			}
		}

		/// <summary>
		/// Returns true only when no new prompt was shown and the price is affordable. Real money
		/// always needs a confirmation tap; HC either opens the buy-more-currency modal or asks for
		/// confirmation; other currencies buy on the first tap when affordable.
		/// </summary>
		private bool UpdatePrompts()
		{
			ShopPackData shopPack;

			if (_shopPackInstance != null && _shopPackInstance.IsConstructedData)
			{
				shopPack = _shopPackInstance.ConstructedData;
			}
			else
			{
				shopPack = _shopPackData;
			}

			bool modalPromptShownThisFrame = false;
			// Checking RealCurrency first keeps CanAfford from being called for real money, which
			// it rejects with an exception.
			bool currentPriceIsAffordable = shopPack.PriceCurrency == Currency.RealCurrency || CanAfford(shopPack);

			if (shopPack.PriceCurrency == Currency.RealCurrency)
			{
				modalPromptShownThisFrame = ShowConfirmationPrompt();
			}
			else if (shopPack.PriceCurrency == Currency.HC)
			{
				if (!currentPriceIsAffordable)
				{
					modalPromptShownThisFrame = ShowCantAffordPrompt(Currency.HC);
				}
				else
				{
					modalPromptShownThisFrame = ShowConfirmationPrompt();
				}
			}
			else
			{
				if (!currentPriceIsAffordable)
				{
					modalPromptShownThisFrame = ShowCantAffordPrompt(shopPack.PriceCurrency);
				}
			}

			// Reached on the confirming tap, so the lingering confirmation prompt is removed
			// before the purchase goes out.
			if (!modalPromptShownThisFrame && currentPriceIsAffordable)
			{
				RemovePrompts();
			}

			return !modalPromptShownThisFrame && currentPriceIsAffordable;
		}

		/// <summary>
		/// Returns true when it creates a prompt because none existed, and false when one is still
		/// alive; UpdatePrompts reads false as the player confirming.
		/// </summary>
		private bool ShowConfirmationPrompt()
		{
			bool confirmationPromptExists = confirmationPrompt == null;

			if (confirmationPromptExists)
			{
				confirmationPrompt = _floatyTextFactory.Create(TOOLTIP_TAP_CONFIRM, _floatyTextSpawn.position, 2.5f, transform, true);
			}

			return confirmationPromptExists;
		}

		/// <summary>
		/// Returns true when it opened the modal to buy more of the given currency, which stops the
		/// purchase.
		/// </summary>
		private bool ShowCantAffordPrompt(Currency currency)
		{
			bool cantAffordPromptExists = cantAffordPrompt == null;

			if (cantAffordPromptExists)
			{
				_modalDialogueManager.CreatePurchaseMoreCurrencyPrompt(currency);
			}

			return cantAffordPromptExists;
		}

		/// <summary>
		/// Constructed instances are bought as instances; everything else is bought by ID.
		/// </summary>
		private void SendPurchaseRequest()
		{
			if (_shopPackInstance != null && _shopPackInstance.IsConstructedData)
			{
				_shopManager.Purchase(_shopPackInstance, false);
			}
			else
			{
				_shopManager.Purchase(_shopPackID, false);
			}
		}

		/// <summary>
		/// The cast to long drops any fraction, so a price of 99.9 is checked as 99.
		/// </summary>
		private bool CanAfford(ShopPackData shopPack)
		{
			if (shopPack.PriceCurrency == Currency.RealCurrency)
			{
				throw new InvalidOperationException("Cannot check if IAP is affordable; instead, proceed with purchase and see if it is successful.");
			}

			bool fcmWithDiscount = _fcmManager.IsPlayerFCM() && shopPack.DiscountPrice > 0;
			float price = shopPack.GetPrice(fcmWithDiscount);
			return _inventoryManager.CanAfford(shopPack.PriceCurrency, (long)price);
		}

		/// <summary>
		/// WorldAccent and WorldFloor items are counted from furniture stock; every other type goes
		/// through the general quantity lookup.
		/// </summary>
		private long GetQuantityOwnedForItemID(string id, ItemType itemType)
		{
			long quantityOwned = 0L;

			switch (itemType)
			{
				case ItemType.WorldAccent:
				case ItemType.WorldFloor:
					quantityOwned = _inventoryManager.GetFurnitureQuantityForID(id);
					break;

				default:
					quantityOwned = _inventoryManager.GetQuantity(id, itemType);
					break;
			}

			return quantityOwned;
		}

		/// <summary>
		/// Shows the owned row only for Customisation and Item packs. Without an instance,
		/// _shopPackData must already be set.
		/// </summary>
		private void MaybeShowOwnedString()
		{
			bool belongingsVisible = false;

			if (_shopPackInstance != null)
			{
				belongingsVisible = _shopPackInstance.ShopPackData.PackType == ShopPackType.Customisation || _shopPackInstance.ShopPackData.PackType == ShopPackType.Item;
			}
			else
			{
				belongingsVisible = _shopPackData.PackType == ShopPackType.Customisation || _shopPackData.PackType == ShopPackType.Item;
			}

			_currentPossession.SetActive(belongingsVisible);
		}
		#endregion

		#region Animation-related
		/// <summary>
		/// Saves the resting layout as the origin first, then snaps onto the small card: size from
		/// the animating card's Card, scale from the animating card itself, world position from the
		/// static card's Card, and image layout and sprite from the animating card. Reversing the
		/// order would record the small card's layout as the origin.
		/// </summary>
		private void MatchActiveCard()
		{
			_originPosition = transform.position;
			_originScale = _sizeAndScaleTransform.localScale;
			_originSizeDelta = _sizeAndScaleTransform.sizeDelta;
			_imageOriginAnchoredPosition = _imageAndQuantity.anchoredPosition;
			_imageOriginSizeDelta = _imageAndQuantity.sizeDelta;

			ShopCard animatingCard = _shopCardInformationUI.AnimatingCard;

			RectTransform card = animatingCard.transform as RectTransform;
			RectTransform Card = (_shopCardInformationUI.AnimatingCard.Card.transform as RectTransform);

			_sizeAndScaleTransform.sizeDelta = Card.sizeDelta;
			_sizeAndScaleTransform.localScale = card.localScale;

			transform.position = _shopCardInformationUI.StaticCard.Card.transform.position;
			_imageAndQuantity.anchoredPosition = animatingCard.ImageAndQuantityTransform.anchoredPosition;
			_imageAndQuantity.sizeDelta = animatingCard.ImageAndQuantityTransform.sizeDelta;
			_resourceManager.GetSpriteForShopPackDataIntoImage(animatingCard.ShopPackData, _image);
		}

		private void MatchOrigin()
		{
			_sizeAndScaleTransform.sizeDelta = _originSizeDelta;
			_sizeAndScaleTransform.localScale = _originScale;
			transform.position = _originPosition;
			_imageAndQuantity.anchoredPosition = _imageOriginAnchoredPosition;
			_imageAndQuantity.sizeDelta = _imageOriginSizeDelta;
		}

		/// <summary>
		/// Zeroes alpha on each graphic that DoAnimateIn fades back to 1; the item image and
		/// quantity label are not touched.
		/// </summary>
		private void HideElements()
		{
			_background.color = SetAlpha(_background.color, 0);
			_title.color = SetAlpha(_title.color, 0);
			_description.color = SetAlpha(_description.color, 0);
			_currentPossessionText.color = SetAlpha(_currentPossessionText.color, 0f);
			_currentPossessionQuantityText.color = SetAlpha(_currentPossessionQuantityText.color, 0f);
			_currenPossessionQuantityBackground.color = SetAlpha(_currenPossessionQuantityBackground.color, 0f);

			_buyButtonImage.color = SetAlpha(_buyButtonImage.color, 0);
			_buyButtonText.color = SetAlpha(_buyButtonText.color, 0);

			_currencyImage.color = SetAlpha(_currencyImage.color, 0);
			_priceText.color = SetAlpha(_priceText.color, 0);
		}

		private Color SetAlpha(Color colour, float alpha)
		{
			return new Color(colour.r, colour.g, colour.b, alpha);
		}

		/// <summary>
		/// Origin capture and snapping happen before the sequence is built, so the tweens target
		/// the resting layout. Append followed by Join runs every tween in parallel over
		/// AnimateInTime, and the different X and Y easings make the card travel on a curve.
		/// </summary>
		private IEnumerator DoAnimateIn()
		{
			MatchActiveCard();
			MaybeShowOwnedString();
			HideElements();

			Sequence sequence = DOTween.Sequence();
			_sequence = sequence;
			sequence.Append(_sizeAndScaleTransform.DOSizeDelta(_originSizeDelta, AnimateInTime));
			sequence.Join(_sizeAndScaleTransform.DOScale(_originScale, AnimateInTime).SetEase(Ease.InCubic));
			sequence.Join(transform.DOMoveX(_originPosition.x, AnimateInTime).SetEase(Ease.InCubic));
			sequence.Join(transform.DOMoveY(_originPosition.y, AnimateInTime).SetEase(Ease.OutSine));
			sequence.Join(_imageAndQuantity.DOAnchorPos(_imageOriginAnchoredPosition, AnimateInTime));
			sequence.Join(_imageAndQuantity.DOSizeDelta(_imageOriginSizeDelta, AnimateInTime));

			sequence.Join(_background.DOFade(1, AnimateInTime));
			sequence.Join(_title.DOFade(1, AnimateInTime));
			sequence.Join(_description.DOFade(1, AnimateInTime));
			sequence.Join(_currentPossessionText.DOFade(1, AnimateInTime));
			sequence.Join(_currentPossessionQuantityText.DOFade(1, AnimateInTime));
			sequence.Join(_currenPossessionQuantityBackground.DOFade(1, AnimateInTime));

			sequence.Join(_buyButtonImage.DOFade(1, AnimateInTime));
			sequence.Join(_buyButtonText.DOFade(1, AnimateInTime));

			sequence.Join(_currencyImage.DOFade(1, AnimateInTime));
			sequence.Join(_priceText.DOFade(1, AnimateInTime));

			yield return new WaitForSeconds(AnimateInTime);
		}

		/// <summary>
		/// Tweens toward the static card: its Card's size and world position, its Card's parent
		/// scale, and its image block layout.
		/// </summary>
		private IEnumerator DoAnimateOut()
		{
			MaybeShowOwnedString();
			RemovePrompts();

			ShopCard staticCard = _shopCardInformationUI.StaticCard;

			RectTransform card = staticCard.Card.transform as RectTransform;
			RectTransform cardParent = card.parent as RectTransform;

			_isAnimatingOut = true;
			Sequence sequence = DOTween.Sequence();
			_sequence = sequence;
			sequence.Append(_sizeAndScaleTransform.DOSizeDelta(card.sizeDelta, AnimateInTime));
			sequence.Join(_sizeAndScaleTransform.DOScale(cardParent.localScale, AnimateInTime).SetEase(Ease.OutCubic));
			sequence.Join(transform.DOMoveX(card.position.x, AnimateInTime).SetEase(Ease.OutSine));
			sequence.Join(transform.DOMoveY(card.position.y, AnimateInTime).SetEase(Ease.InCubic));
			sequence.Join(_imageAndQuantity.DOAnchorPos(staticCard.ImageAndQuantityTransform.anchoredPosition, AnimateInTime));
			sequence.Join(_imageAndQuantity.DOSizeDelta(staticCard.ImageAndQuantityTransform.sizeDelta, AnimateInTime));

			// Text and buttons fade in half the time, so with AnimateInTime 0.33 they are gone
			// after 0.165 s while the background fades over the full 0.33 s.
			float fadeDuration = AnimateInTime * 0.5f;

			sequence.Join(_background.DOFade(0, AnimateInTime));
			sequence.Join(_title.DOFade(0, fadeDuration));
			sequence.Join(_description.DOFade(0, fadeDuration));
			sequence.Join(_currentPossessionText.DOFade(0, fadeDuration));
			sequence.Join(_currentPossessionQuantityText.DOFade(0, fadeDuration));
			sequence.Join(_currenPossessionQuantityBackground.DOFade(0, fadeDuration));

			sequence.Join(_buyButtonImage.DOFade(0, fadeDuration));
			sequence.Join(_buyButtonText.DOFade(0, fadeDuration));

			sequence.Join(_currencyImage.DOFade(0, fadeDuration));
			sequence.Join(_priceText.DOFade(0, fadeDuration));
			
			yield return new WaitForSeconds(AnimateInTime);

			// Restoring the origin before deactivating means the next Show captures the resting
			// layout instead of the shrunk one.
			MatchOrigin();
			_isAnimatingOut = false;
			gameObject.SetActive(false);
		}
		#endregion

	}
}
