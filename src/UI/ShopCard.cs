/*
 * Renders one shop pack as a card with a title, image, price, quantity, background and an optional
 * discount badge, and animates it growing into a larger view and shrinking back. The nested
 * factory builds cards from a ShopItemInstance or from a pack ID, clears and fills them through
 * Refresh, then measures LayoutWidth; some pack types requested by ID are handed to the
 * complex-card factory instead. Refresh reads a constructed instance when one is set and otherwise
 * looks the pack up by ShopPackID. Inflate records the resting transform values that Deflate
 * animates back to, and two coroutine handles keep either animation from starting while one runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Runaway.Extensions;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using DG.Tweening;

namespace CatCafe.UI {
    public class ShopCard : MonoBehaviour {
        const string SHOP_PRICE_FREE = "SHOP_PRICE_FREE";
        public class Factory : Factory<ShopCard> {
            ShopCardComplex.Factory _shopCardComplexFactory;
            DataManager _dataManager;
            TimeManager _timeManager;


            [Inject]
            void Initialize (ShopCardComplex.Factory shopCardComplexFactory, DataManager dataManager, TimeManager timeManager) {
                _shopCardComplexFactory = shopCardComplexFactory;
                _dataManager = dataManager;
                _timeManager = timeManager;
            }


            /// <summary>
            /// Fills the card from an instance in the order Clear, set the instance, Refresh.
            /// Delivery packs then switch to the wide background and a card 320 wide and 240 high,
            /// turning off the normal background that Refresh may have chosen. LayoutWidth is
            /// measured only after this, so it reflects the resized card.
            /// </summary>
            public new ShopCard Create (ShopItemInstance instance, bool hangerVisible = true) {
                ShopCard card = base.Create ();

                card.Clear ();
                card.ShopItemInstance = instance;
                card.Refresh ();

                if (instance.ShopPackData.PackType == ShopPackType.Delivery)
                {
                    card._wideBackground.gameObject.SetActive (true);
                    card._normalBackground.gameObject.SetActive (false);
                    card.transform.sizeDelta = new Vector2 (320, 0);
                    card._cardTransform.sizeDelta = new Vector2 (320, 240);
                }

                card.LayoutWidth = RectTransformUtility.CalculateRelativeRectTransformBounds (card._cardTransform).size.x;

                if (hangerVisible == false) {
                    card.HideHangerAndReposition ();
                }

                return card;
            }

            /// <summary>
            /// TieredIAP, Undefined and Event packs are built by the complex-card factory, which
            /// also receives hangerVisible; every other pack type gets a plain card here.
            /// </summary>
            public new ShopCard Create (string shopPackID, bool hangerVisible = true) {
                // Check the shop data to see if this requires offers
                ShopPackData packData = _dataManager.ShopPackDB.GetByID (shopPackID);

                if (packData.PackType == ShopPackType.TieredIAP || packData.PackType == ShopPackType.Undefined || packData.PackType == ShopPackType.Event) {
                    return _shopCardComplexFactory.Create (packData, hangerVisible);
                }

                ShopCard card = base.Create ();

                // Clear
                card.Clear ();

                // Restack
                card._shopPackID = shopPackID;
                // Both fields are set directly, so the lookup done above is not repeated through
                // the ShopPackID setter.
                card._shopPackData = packData;

                // Inflate
                card.Refresh ();

                card.LayoutWidth = RectTransformUtility.CalculateRelativeRectTransformBounds (card._cardTransform).size.x;

                if (hangerVisible == false) {
                    card.HideHangerAndReposition ();
                }

                return card;
            }
        }

        public Image ItemImage {
            get {
                return _image;
            }
        }

        public Sprite PackSprite {
            get {
                return _image.sprite;
            }
        }

        public RectTransform ImageAndQuantityTransform {
            get {
                return _imageAndQuantity;
            }
        }

        public Vector3 ImagePosition {
            get {
                return _image.transform.position;
            }
        }

       /// <summary>
       /// Setting the ID looks the pack up and passes it through the ShopPackData setter, which
       /// writes _shopPackID again from the found pack's ID.
       /// </summary>
       public string ShopPackID {
            get {
                return _shopPackID;
            }
            set {
                _shopPackID = value;
                ShopPackData = _dataManager.ShopPackDB.GetByID (value);
            }
        }

        /// <summary>
        /// Switches every registered tap region on or off together; these are the normal and
        /// special background buttons.
        /// </summary>
        public bool Tappable {
            get {
                return _tappable;
            }
            set {
                _tappable = value;

                foreach (var region in _tappableRegions) {
                    region.enabled = _tappable;
                }
            }
        }

        public ShopItemInstance ShopItemInstance {
            get { return _shopItemInstance; }
            set { _shopItemInstance = value; }
        }

        /// <summary>
        /// Directly assigned pack data takes precedence and the instance's pack is the fallback, so
        /// one of the two must be set before this is read.
        /// </summary>
        public ShopPackData ShopPackData
        {
            get
            {
                if (_shopPackData != null)
                {
                    return _shopPackData;
                }
                return _shopItemInstance.ShopPackData;
            }
            set
            {
                _shopPackData = value;
                _shopPackID = value.ID;
            }
        }

        /// <summary>
        /// Uses the same precedence as ShopPackData: assigned pack data first, then the instance's
        /// pack; OfferDuration and ImagePath below follow it too.
        /// </summary>
        public ShopPackType PackType {
            get {
                if (_shopPackData != null) {
                    return _shopPackData.PackType;
                }
                return _shopItemInstance.ShopPackData.PackType;
            }
        }

        public TimeSpan OfferDuration {
            get {
                if (_shopPackData != null) {
                    return _shopPackData.OfferDuration;
                }
                return _shopItemInstance.ShopPackData.OfferDuration;
            }
        }

        public string ImagePath {
            get {
                if (_shopPackData != null) {
                    return _shopPackData.ImagePath;
                }
                return _shopItemInstance.ShopPackData.ImagePath;
            }
        }

        /// <summary>
        /// Returns the same sprite as PackSprite.
        /// </summary>
        public Sprite PackContentSprite {
            get {
                return _image.sprite;
            }
        }

        [Tooltip ("The scale that this card inflates to when tapped upon")]
        public float HalfScale = 1.5f;
        [Tooltip ("The time it takes for the main image on the card to fade in / out")]
        public float CardImageFadeTime = 1;
        [Tooltip ("The card portion of this object")]
        public GameObject Card;
        [Tooltip ("The hanger portion of this object. The hanger is hidden while the card is filling half the screen")]
        public GameObject Hanger;
        [Tooltip ("The amount of time it takes for this card to inflate / deflate")]
        public float TweenTime;
        /// <summary>
        /// Graphics that fade out over the first half of Inflate and back in over the second half
        /// of Deflate. Awake seeds the list, subclasses extend it through AddGraphicsToFade, and
        /// null entries are skipped when fading.
        /// </summary>
        protected List<Graphic> _graphicsToFadeOut = new List<Graphic> ();

        [Header ("Audio")]
        public AudioEvent InflateSFX;
        public AudioEvent DeflateSFX;

        /// <summary>
        /// Width of the card's relative bounds, set by the factory after the card is filled and any
        /// resize is applied.
        /// </summary>
        public float LayoutWidth;


        Text _title;
        Image _image;
        RectTransform _imageAndQuantity;
        protected Text _price;
        LocalizedText _localizedPrice;
        Image _priceCurrencyImage;
        Text _quantity;

        List<CustomButton> _tappableRegions;
        Image _normalBackground;
        Image _wideBackground;
        Image _specialBackground;
        ManualContentFitter _priceStringContentFitter;
        ManualContentFitter _priceTextContentFitter;

        protected ShopItemInstance _shopItemInstance;
        protected ShopPackData _shopPackData;
        LocalizedText _localizedTitleText;
        protected string _shopPackID;
        Transform _discountBadge;
        Image _discountBacking;
        Text _discountText;

        protected DataManager _dataManager;
        ResourceManager _resourceManager;
        protected ShopManager _shopManager;
        ShopCardInformationUI _shopCardInformationUI;
        AudioManager _audioManager;
        ItemManager _itemManager;
        FCMManager _fcmManager;
        FurnitureManager _furnitureManager;

        /// <summary>
        /// Hides Component.transform. Awake assigns the RectTransform, so every transform use in
        /// this class and its factory works on RectTransform members such as anchors and sizeDelta.
        /// </summary>
        protected RectTransform transform;

        /// <summary>
        /// Each handle is non-null while its coroutine runs; Inflate and Deflate start nothing
        /// while either one is set.
        /// </summary>
        Coroutine _inflating;
        Coroutine _deflating;
        /// <summary>
        /// Resting values captured at the start of DoInflate and restored by DoDeflate. Before any
        /// inflation they hold zero vectors, so Deflate is meant to follow an Inflate.
        /// </summary>
        Vector3 normalPosition;
        Vector3 normalScale;
        Vector2 normalSizeDelta;
        Vector2 normalImageAnchoredPosition;
        Vector2 normalImageSizeDelta;
        bool _tappable;
        protected RectTransform _cardTransform;


        [Inject]
        void Initialize (DataManager dataManager, ResourceManager resourceManager, ShopManager shopManager,
                         ShopCardInformationUI shopCardInformationUI, AudioManager audioManager, ItemManager itemManager, FCMManager fcmManager, FurnitureManager furnitureManager) {
            _dataManager = dataManager;
            _resourceManager = resourceManager;
            _shopManager = shopManager;
            _shopCardInformationUI = shopCardInformationUI;
            _audioManager = audioManager;
            _itemManager = itemManager;
            _fcmManager = fcmManager;
            _furnitureManager = furnitureManager;
        }


        /// <summary>
        /// Finds child components by name, so the prefab's child names must match these strings.
        /// Only the discount badge lookups pass false and are null-checked.
        /// </summary>
        protected virtual void Awake () {
            // Entire item
            transform = GetComponent<RectTransform> ();

            // Find the components
            _title = transform.SearchForNamedChild<Text> ("Title");
            _localizedTitleText = _title.GetComponent<LocalizedText> ();

            _image = transform.SearchForNamedChild<Image> ("Image");
            _imageAndQuantity = transform.SearchForNamedChild<RectTransform> ("ImageAndQuantity");

            _price = transform.SearchForNamedChild<Text> ("PriceText");
            _localizedPrice = _price.GetComponent<LocalizedText> ();

            _priceCurrencyImage = transform.SearchForNamedChild<Image> ("PriceCurrencyImage");

            _quantity = transform.SearchForNamedChild<Text> ("QuantityText");

            _normalBackground = transform.SearchForNamedChild<Image> ("NormalBackground");
            _wideBackground = transform.SearchForNamedChild<Image> ("WideBackground");
            _specialBackground = transform.SearchForNamedChild<Image> ("SpecialBackground");

            _priceStringContentFitter = transform.SearchForNamedChild<ManualContentFitter> ("Price");
            _priceTextContentFitter = transform.SearchForNamedChild<ManualContentFitter> ("PriceText");

            _discountBadge = transform.SearchForNamedChild<Transform> ("DiscountBadge", false);
            if (_discountBadge != null)
            {
                _discountBacking = _discountBadge.SearchForNamedChild<Image>("DiscountBacking", false);
                _discountText = _discountBadge.SearchForNamedChild<Text>("FCMLabel", false);
            }

            // Only the normal and special backgrounds act as tap regions; no button is registered
            // for the wide background.
            _tappableRegions = new List<CustomButton> {
                _normalBackground.GetComponent<CustomButton> (),
                _specialBackground.GetComponent<CustomButton> ()
            };

            _cardTransform = Card.transform as RectTransform;

            // Priority
            AddGraphicsToFade (_title, _priceCurrencyImage, _price, _quantity);
        }

        protected void AddGraphicsToFade (params Graphic[] graphics) {
            _graphicsToFadeOut.AddRange (graphics);
        }

        /// <summary>
        /// The factory calls this when hangerVisible is false. It hides the hanger, turns taps off,
        /// pins both anchors to the parent's centre and centres the card on this object.
        /// </summary>
        public void HideHangerAndReposition () {
            Hanger.gameObject.SetActive (false);
            Tappable = false;

            // Resize this RectTransform
            transform.anchorMin = new Vector2 (0.5f, 0.5f);
            transform.anchorMax = new Vector2 (0.5f, 0.5f);
            _cardTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Refresh runs after activation, so the card shows current data each time it appears.
        /// </summary>
        public void ShowCard () {
            Card.SetActive (true);

            Refresh ();
        }

        public void HideCard () {
            Card.SetActive (false);
        }

        /// <summary>
        /// Calls made while either animation runs are dropped, and their callbacks never run.
        /// </summary>
        public void Inflate (Vector2 endPosition, Vector2 endSizeDelta,
                             Vector3 endScale, Vector2 imageAnchoredPosition, Vector2 imageSizeDelta, Action onCompleteCallback = null) {
            // Ensure we're not still animating
            if (_inflating == null && _deflating == null)
                _inflating = StartCoroutine (DoInflate (endPosition, endSizeDelta, endScale, imageAnchoredPosition, imageSizeDelta, onCompleteCallback));
        }

        /// <summary>
        /// DoInflate leaves the object inactive, and Unity cannot start a coroutine on an inactive
        /// GameObject, so the object is reactivated first.
        /// </summary>
        public void Deflate (Action onCompleteCallback = null) {
            if (_deflating == null && _inflating == null) {
                // Activate (just in case)
                gameObject.SetActive (true);

                // Animate
                _deflating = StartCoroutine (DoDeflate (onCompleteCallback));
            }
        }

        public void OnTap () {
            _shopCardInformationUI.Show (this);
        }

        /// <summary>
        /// Instance data is used only when the instance reports IsConstructedData. Otherwise the
        /// pack is fetched by ShopPackID, and its HighlightCard flag selects the special
        /// background.
        /// </summary>
        public virtual void Refresh () {
            // Text colours
            _title.color = ColourReference.GetColour (ColourEnum.BrownColourText);
            _price.color = ColourReference.GetColour (ColourEnum.BrownColourText);

            //store offers or regular cards
            if (_shopItemInstance != null && _shopItemInstance.IsConstructedData) {
                RefreshFromInstance ();
            } else {

                var shopPack = _dataManager.ShopPackDB.GetByID (ShopPackID);

                _localizedTitleText.SetKeyAndUpdate (shopPack.Title);

                SetItemImage (shopPack);
                SetBackground (shopPack.HighlightCard);
                SetPrice (shopPack);
                SetQuantity (shopPack.ContentList);

                SetFCMBadgeVisible(GetShouldShowFCMLabel(shopPack));
            }
        }

        /// <summary>
        /// True when the player is FCM and the pack has a positive DiscountPrice, or when a
        /// Customisation pack's first content ID is FCM furniture. For example, an FCM player on a
        /// non-Customisation pack with a DiscountPrice of 0 gets false.
        /// </summary>
        protected bool GetShouldShowFCMLabel(ShopPackData shopPackData)
        {
            return (_fcmManager.IsPlayerFCM() && shopPackData != null && shopPackData.DiscountPrice > 0)
            || (shopPackData.PackType == ShopPackType.Customisation && _furnitureManager.IsFurnitureFCMbyID(shopPackData.Contents[0]));
        }

        /// <summary>
        /// Mirrors the ID branch of Refresh but reads everything from the instance. Any Tier of 0
        /// or more selects the special background, so a Tier of -1 keeps the normal one.
        /// </summary>
        protected void RefreshFromInstance () {

            _localizedTitleText.SetKeyAndUpdate (_shopItemInstance.ShopPackData.Title);

            SetItemImage (_shopItemInstance);
            SetBackground (_shopItemInstance.ShopPackData.Tier >= 0);
            SetPrice (_shopItemInstance);
            SetQuantity (_shopItemInstance.ShopPackData.ContentList);

            SetFCMBadgeVisible(GetShouldShowFCMLabel(_shopItemInstance.ShopPackData));
        }

        /// <summary>
        /// Blanks texts and sprites and selects the normal background, then refits the price widths
        /// so the empty price takes no space.
        /// </summary>
        public void Clear () {
            // Clear
            _title.text = "";
            _image.sprite = null;
            _quantity.text = "";
            SetBackground (false);
            _price.text = "";
            _priceCurrencyImage.sprite = null;

            _priceTextContentFitter.FitSelfWidth ();
            _priceStringContentFitter.FitChildrenHorizontal ();
        }

        /// <summary>
        /// Cards without a discount badge ignore this call.
        /// </summary>
        void SetFCMBadgeVisible(bool visible)
        {
            if (_discountBadge != null)
            {
                _discountBadge.gameObject.SetActive(visible);
            }
        }


        /// <summary>
        /// A non-empty ImagePath yields a sprite that is returned directly; otherwise the resource
        /// manager is given the Image to fill itself.
        /// </summary>
        void SetItemImage (ShopPackData shopPack) {
            if (!String.IsNullOrEmpty(shopPack.ImagePath))
            {
                _image.sprite = _resourceManager.GetSpriteForShopPackData(shopPack);
            }
            else
            {
                _resourceManager.GetSpriteForShopPackDataIntoImage(shopPack, _image);
            }
        }

        void SetItemImage (ShopItemInstance shopPack) {

            SetItemImage (shopPack.ShopPackData);

        }

        void SetBackground (bool isSpecial) {
            _normalBackground.gameObject.SetActive (!isSpecial);
            _specialBackground.gameObject.SetActive (isSpecial);
        }

        /// <summary>
        /// Shows a count only for a single-entry pack whose quantity is above one. One entry of
        /// 1500 shows "1,500" in a culture that groups with commas, while two entries or a quantity
        /// of 1 leave the text blank. An empty list makes First throw.
        /// </summary>
        void SetQuantity (IEnumerable<ItemInfoInstance> packContents) {
            ItemInfoInstance itemInfo = packContents.First ();
            if (packContents.Count () == 1 && itemInfo.Quantity > 1) {
                _quantity.text = itemInfo.Quantity.ToString ("n0");
            } else {
                _quantity.text = "";
            }
        }

        /// <summary>
        /// The FCM discount applies only to FCM players on packs with a positive DiscountPrice, and
        /// it switches both price and SKU. IAP packs show the store's localised string for that
        /// SKU. Other packs show the free key when the price is 0 or less, and otherwise the
        /// grouped number with its currency sprite.
        /// </summary>
        void SetPrice(ShopPackData shopPack)
        {
            bool applyFCM = _fcmManager.IsPlayerFCM() && shopPack.DiscountPrice > 0;
            var price = shopPack.GetPrice(applyFCM);
            string sku = shopPack.GetSku(applyFCM);

            if (shopPack.IsIAP)
            {
                //We should use the store's localized price for this SKU
                string localPrice = _shopManager.GetLocalisedPriceStringForSKU(sku);
                _price.text = localPrice;
            }
            else
            {
                if (price <= 0)
                {
                    _localizedPrice.SetKeyAndUpdate(SHOP_PRICE_FREE);
                }
                else
                {
                    _price.text = price.ToString("n0");
                    _resourceManager.GetCurrencySpriteIntoImage(shopPack.PriceCurrency, _priceCurrencyImage);
                }
            }

            // The currency icon appears only for non-IAP packs with a positive price. The inner
            // text is refitted before its container, so the container sizes to the updated text
            // width.
            bool showPrice = !shopPack.IsIAP && price > 0;
            _priceCurrencyImage.gameObject.SetActive(showPrice);

            _priceTextContentFitter.FitSelfWidth();
            _priceStringContentFitter.FitChildrenHorizontal();
            
        }

        /// <summary>
        /// Follows the same rules as the pack-data overload, but price and SKU come from the
        /// instance, while IAP status and currency come from its pack data.
        /// </summary>
        void SetPrice(ShopItemInstance shopPack) {

            bool applyFCM = _fcmManager.IsPlayerFCM() && shopPack.ShopPackData.DiscountPrice > 0;
            var price = shopPack.GetPrice(applyFCM);
            string sku = shopPack.GetSku(applyFCM);

            if (shopPack.ShopPackData.IsIAP)
            {
                //We should use the store's localized price for this SKU
                string localPrice = _shopManager.GetLocalisedPriceStringForSKU(sku);
                _price.text = localPrice;

            }
            else
            {
                if (price <= 0)
                {
                    _localizedPrice.SetKeyAndUpdate(SHOP_PRICE_FREE);
                }
                else
                {
                    _price.text = price.ToString("n0");
                    _resourceManager.GetCurrencySpriteIntoImage(shopPack.ShopPackData.PriceCurrency, _priceCurrencyImage);
                }
            }

            bool showPrice = !shopPack.ShopPackData.IsIAP && price > 0;
            _priceCurrencyImage.gameObject.SetActive(showPrice);

            _priceTextContentFitter.FitSelfWidth();
            _priceStringContentFitter.FitChildrenHorizontal();
        }

        /// <summary>
        /// Plays the inflate sound, locks taps and stores the resting values for DoDeflate. It then
        /// runs one DOTween sequence that moves, scales and resizes the card while fading its
        /// backgrounds. Different eases on X and Y make the move curve. After TweenTime the
        /// coroutine deactivates the whole object, timing by the clock rather than by the sequence.
        /// </summary>
        IEnumerator DoInflate (Vector2 endPosition, Vector2 endSizeDelta, Vector3 endScale, Vector2 imageAnchoredPosition, 
                               Vector2 imageSizeDelta, Action onCompleteCallback = null) {
            _audioManager.PlaySFX (InflateSFX);
            // Disable tappable regions during the inflation
            Tappable = false;

            var halfAnimationTime = TweenTime * 0.5f;

            // Save changed values
            normalPosition = transform.position;
            normalScale = transform.localScale;
            normalSizeDelta = _cardTransform.sizeDelta;
            normalImageAnchoredPosition = _imageAndQuantity.anchoredPosition;
            normalImageSizeDelta = _imageAndQuantity.sizeDelta; 

            var sequence = DOTween.Sequence ();
            sequence.Append (transform.DOMoveX (endPosition.x, TweenTime).SetEase (Ease.InCubic));
            sequence.Join (transform.DOMoveY (endPosition.y, TweenTime).SetEase (Ease.OutSine));
            sequence.Join(_imageAndQuantity.DOAnchorPos(imageAnchoredPosition, TweenTime)); 
            sequence.Join(_imageAndQuantity.DOSizeDelta(imageSizeDelta, TweenTime));
            sequence.Join (_cardTransform.DOSizeDelta (endSizeDelta, TweenTime)); 
            sequence.Join (transform.DOScale (endScale, TweenTime).SetEase (Ease.InCubic));
            sequence.Join (_normalBackground.DOFade (0, TweenTime).SetEase (Ease.InExpo));
            sequence.Join (_specialBackground.DOFade (0, TweenTime).SetEase (Ease.InExpo));

            if (_wideBackground != null) {
                sequence.Join(_wideBackground.DOFade (0, TweenTime).SetEase (Ease.InExpo));
            }

            //Hide fcm badge
            SetFCMBadgeVisible(false);

            // Listed graphics fade over half the tween time, so with a TweenTime of 0.4 the text
            // is gone after 0.2 seconds while the card is still moving.
            var fadeSequence = DOTween.Sequence();

            // Fade out any graphics
            foreach (var graphic in _graphicsToFadeOut.Where(i => i != null)) {
                fadeSequence.Join(graphic.DOFade(0, halfAnimationTime));
            }

            // Wait for the card to finish inflation
            yield return new WaitForSeconds (TweenTime);

            // Hide
            gameObject.SetActive (false);

            // Callback
            if (onCompleteCallback != null)
                onCompleteCallback ();

            // The callback runs before this handle is cleared, so any Inflate or Deflate called
            // from inside the callback is ignored.
            _inflating = null;
        }

        /// <summary>
        /// Plays the deflate sound and tweens back to the values DoInflate saved, with mirrored
        /// eases, restoring background opacity.
        /// </summary>
        IEnumerator DoDeflate (Action onCompleteCallback = null) {
            _audioManager.PlaySFX (DeflateSFX);

            var halfAnimationTime = TweenTime * 0.5f;

            // Animate back to normal position
            var sequence = DOTween.Sequence ();
            sequence.Append (transform.DOMoveX (normalPosition.x, TweenTime).SetEase (Ease.OutCubic));
            sequence.Join (transform.DOMoveY (normalPosition.y, TweenTime).SetEase (Ease.InSine));
            sequence.Join (transform.DOScale (normalScale, TweenTime).SetEase (Ease.OutCubic));
            sequence.Join (_cardTransform.DOSizeDelta (normalSizeDelta, TweenTime));
            sequence.Join (_imageAndQuantity.DOSizeDelta(normalImageSizeDelta, TweenTime));
            sequence.Join(_imageAndQuantity.DOAnchorPos(normalImageAnchoredPosition, TweenTime));
            sequence.Join (_normalBackground.DOFade (1, TweenTime).SetEase (Ease.OutExpo));
            sequence.Join (_specialBackground.DOFade (1, TweenTime).SetEase (Ease.OutExpo));

            if (_wideBackground != null) {
                sequence.Join (_wideBackground.DOFade (1, TweenTime).SetEase (Ease.OutExpo));
            }

            // Graphics start fading back in only at the halfway point and finish as the card
            // reaches its resting place.
            yield return new WaitForSeconds (halfAnimationTime);

           
            var fadeSequence = DOTween.Sequence ();

                // Fade in any graphics
            foreach (var graphic in _graphicsToFadeOut.Where(i => i != null))
            {
                fadeSequence.Join(graphic.DOFade(1, halfAnimationTime));
            }

            yield return new WaitForSeconds(halfAnimationTime);

            // Badge visibility is recomputed from current pack data because DoInflate hid the
            // badge. Taps come back only now, after the full tween time.
            SetFCMBadgeVisible(GetShouldShowFCMLabel(ShopPackData));

            // Enable the tappable regions - do this after the animation is complete
            Tappable = true;

            //Callback
            if(onCompleteCallback != null){
                onCompleteCallback();
            }

            // Cleared after the callback, as in DoInflate, so no new animation can start from
            // inside the callback.
            _deflating = null;
        }

    }
}
