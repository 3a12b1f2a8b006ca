/*
 * Builds, lays out and animates the scrollable shop menu. ShowMenu hides the item-selection
 * windows and starts purchasing if needed. Build then recreates the non-IAP cards, and also the
 * IAP cards when purchasing is available. Refresh sorts the cards by section and pack order,
 * places them in stacked rows with titles and countdown timers, scales the rows to the canvas and
 * sizes the scroll content. Background tiles are then laid out over that height. An FCM ending or
 * going inactive triggers a rebuild, and each game tick rewrites the countdown to the next local
 * midnight.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI
{
    /// <summary>
    /// Awake fetches this ScrollRect, and the scrolling and content sizing below depend on it.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ShopUI : UIBehaviour, IGameTickable
    {
        /// <summary>
        /// Maps each section to the localisation key for its row title. Refresh indexes this map
        /// directly, so every pack type in use needs an entry. StarterPack and TieredIAP share the
        /// same key.
        /// </summary>
        private static readonly Dictionary<ShopPackType, string> ShopPackLabelLocalalisationKeys = new Dictionary<ShopPackType, string>()
        {
            { ShopPackType.Customisation, "CUSTOMISATION_PLURAL" },
            { ShopPackType.Delivery, "DELIVERY_PLURAL" },
            { ShopPackType.Fish, "FISH" },
            { ShopPackType.Item, "REWARD_ITEM_DESCRIPTION" },
            { ShopPackType.KittyKash, "HC" },
            { ShopPackType.Other, "MORE" },
            { ShopPackType.StarterPack, "SHOP_PACK_TITLE_SPECIAL_DEAL" },
            { ShopPackType.TieredIAP, "SHOP_PACK_TITLE_SPECIAL_DEAL" },
            { ShopPackType.Tokens, "TOKEN_PLURAL" },
            { ShopPackType.FCM, string.Empty },
            { ShopPackType.Event, "EVENT_PACK_SHOP_TITLE" }
        };

        [Tooltip("Amount of extra space to add at the bottom of the content window")]
        public float BottomPadding = 120;

        [Tooltip("The Y position of this menu when it is on screen")]
        public float OnScreenPosition;

        [Tooltip("The Y position of this menu when it is off screen")]
        public float OffScreenPosition;

        [Tooltip("The maximum width that the shop rows can be as a factor of the canvas' width. E.g. 0.9 would mean that the rows could be AT MOST 90% of the width of their parent canvas.")]
        public float RowMaxWidthFactor = 0.9f;
        public RectTransform TilingBackground;

        /// <summary>
        /// ShowMenu raises OnOpening after Build. HideMenu raises OnClosing before the slide-out
        /// starts.
        /// </summary>
        public EventHandler OnOpening;
        public EventHandler OnClosing;

        private StackedRowsLayout _stackedRowsLayout;
        private ScrollRect _scrollRect;
        private Transform _contentHolder;
        /// <summary>
        /// Set by ScaleRows when the rows are too wide, otherwise it stays 1. FitContentWindow also
        /// uses it to scale BottomPadding.
        /// </summary>
        private float _uiScale = 1f;

        /// <summary>
        /// Holds every card currently built, IAP and non-IAP. OrderCards replaces this list with a
        /// sorted copy on each Refresh.
        /// </summary>
        List<ShopCard> _shopCards = new List<ShopCard>();
        /// <summary>
        /// Index 0 is the scene's TilingBackground, and the other entries are clones made by
        /// CreateBackground.
        /// </summary>
        private List<RectTransform> _backgroundTiles = new List<RectTransform>();

        private AudioManager _audioManager;
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;
        private ShopManager _shopManager;
        private ShopCard.Factory _shopCardFactory;
        private TimeManager _timeManager;
        private StartableManager _startableManager;
        private DataManager _dataManager;
        private FCMManager _FCMManager;

        /// <summary>
        /// Shows the time left until the next local midnight and is rewritten by Tick.
        /// </summary>
        private Text _resetText;

        #region Initialisation

        [Inject]
        private void Initialize(
            AudioManager audioManager,
            ItemSelectionScrollViewManager itemSelectionScrollViewManager,
            ShopManager shopManager,
            ShopCard.Factory shopCardFactory,
            TimeManager timeManager,
            StartableManager startableManager,
            DataManager dataManager,
            FCMManager fcmManager)
        {
            _audioManager = audioManager;
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
            _shopManager = shopManager;
            _shopCardFactory = shopCardFactory;
            _timeManager = timeManager;
            _startableManager = startableManager;
            _dataManager = dataManager;
            _FCMManager = fcmManager;
        }

        #endregion Initialisation

        private void Awake()
        {
            // These lookups are cached once here. Refresh, ScaleRows, FitContentWindow and Tick
            // use the cached values without checking them.
            _stackedRowsLayout = this.GetComponentInChildren<StackedRowsLayout>();
            _scrollRect = this.GetComponent<ScrollRect>();
            _contentHolder = transform.SearchForNamedChild("Viewport/Content", false);
            _resetText = transform.SearchForNamedChild<Text>("ResetTextTimer", true);
        }

        private void Start()
        {
            // Tick updates keep the reset countdown live, and the FCM handlers rebuild the shop.
            _startableManager.RegisterForTickUpdates(this);
            _FCMManager.OnFCMEnded += OnFCMEnded;
            _FCMManager.OnFCMStatusChanged += OnFCMStatusChangedHandler;
        }

        public void Build()
        {
            bool shouldCreateBackground = _shopManager.PurchasingAvailable;

            CreateNonIAPCards();

            if (_shopManager.PurchasingAvailable)
            {
                CreateIAPCards();
            }

            Refresh();

            // Runs after Refresh because CreateBackground tiles down to the content height that
            // FitContentWindow has just set.
            if (shouldCreateBackground)
            {
                CreateBackground();
            }
        }

        public void Refresh()
        {
            foreach (var card in _shopCards)
            {
                //detach the card from its row to allow rows to collapse/destroy themselves when empty
                card.transform.SetParent(null, false);
            }

            // Empties every row so the loop below can rebuild the layout from the freshly sorted
            // cards.
            _stackedRowsLayout.RemoveAll();

            OrderCards();

            // Seeded with StarterPack, so a leading StarterPack card is not treated as a section
            // change, while a leading card of any other type is.
            ShopPackType currentType = ShopPackType.StarterPack;
            for (int i = 0; i < _shopCards.Count; ++i)
            {
                ShopCard card = _shopCards[i];

                // On a type change, the row in progress is flagged newSection and Break is called,
                // so the next card opens a fresh row. Otherwise the flag is cleared.
                bool hasSectionChanged = card.PackType != currentType;

                ShopRow row = _stackedRowsLayout.CurrentRow as ShopRow;

                if (hasSectionChanged)
                {
                    if (row != null)
                        row.newSection = true;
                    _stackedRowsLayout.Break();
                }
                else
                {
                    if (row != null)
                        row.newSection = false;
                }

                currentType = card.PackType;
                var addResult = _stackedRowsLayout.Add(card.transform as RectTransform);

                row = _stackedRowsLayout.CurrentRow as ShopRow;

                // Every row receives its section's title key, even when the title ends up hidden.
                var labelKey = ShopPackLabelLocalalisationKeys[currentType];
                row.SetLocalisedTitle(labelKey);
                // The outcomes are as follows. Add returning true with Count other than 1 hides
                // the title. Add true with Count 1 on an unchanged section, or Add false on a
                // changed section, shows it. The other two combinations leave the flag as it was.
                if (addResult && _stackedRowsLayout.Count != 1)
                {
                    //if this card is row ~2+ then it's title should be marked as invisible, as the title is carried over from the original card in the row
                    row.IsTitleVisible = false;
                }
                else if (addResult != hasSectionChanged)
                {
                    //row now has a title as this is the first card in the row
                    row.IsTitleVisible = true;
                }

                // Timed offers always show their title and a countdown to DayCreated +
                // OfferDuration. A null TimedShopPackInstance is only logged, and that row then
                // gets no countdown.
                if (card is ShopCardComplex)
                {
                    row.IsTitleVisible = true;
                    ShopCardComplex timedCard = card as ShopCardComplex;

                    if(((ShopCardComplex)card).TimedShopPackInstance == null)
                    {
                        Debug.Log("timedCard.TimedShopPackInstance is null");
                    }
                    else
                    {
                        // For example, a pack created at 09:00 on day D with a 48-hour
                        // OfferDuration counts down to 09:00 on day D+2.
                        DateTime expirationTime = timedCard.TimedShopPackInstance.DayCreated + card.OfferDuration;

                        row.AddTimer(expirationTime);
                    }
                }

                //add "Available In" timer if pack is customisation or an item
                if (currentType == ShopPackType.Item || currentType == ShopPackType.Customisation)
                {
                    // Rounds up to the next local midnight. For example, 14:35:20.250 on the 3rd
                    // gains a day, then loses its hour, minute, second and millisecond parts,
                    // giving 00:00:00.000 on the 4th.
                    DateTime tomorrow = _timeManager.GetLocalisedTime();
                    tomorrow = tomorrow.AddDays(1);
                    tomorrow = tomorrow.AddHours(-tomorrow.Hour);
                    tomorrow = tomorrow.AddMinutes(-tomorrow.Minute);
                    tomorrow = tomorrow.AddSeconds(-tomorrow.Second);
                    tomorrow = tomorrow.AddMilliseconds(-tomorrow.Millisecond);

                    row.AddTimer(tomorrow);
                }
            }

            // Scaling comes before the content fit because FitContentWindow multiplies the row
            // height and the padding by the scale that ScaleRows sets.
            ScaleRows();
            FitContentWindow();
        }

        public override void ShowMenu()
        {
            _itemSelectionScrollViewManager.HideAllWindows();

            base.ShowMenu();

            // Build reads PurchasingAvailable right after this, so IAP cards appear in this build
            // only if initialisation has made purchasing available by then.
            if (!_shopManager.PurchasingAvailable)
            {
                _shopManager.InitialisePurchasing();
            }

            Build();

            // A value of 1 is the top of the scroll range, so each opening starts at the first
            // section.
            _scrollRect.verticalNormalizedPosition = 1;

            if (OnOpening != null)
            {
                OnOpening.Invoke(this, new EventArgs());
            }

            // Stopping coroutines cancels a pending AnimateOut, so its delayed base.HideMenu
            // cannot hide the menu that was just reopened.
            StopAllCoroutines();
            StartCoroutine(AnimateIn());
        }

        public override void HideMenu()
        {
            // Only an active menu raises OnClosing and slides out. The actual hide happens at the
            // end of AnimateOut.
            if (gameObject.activeSelf)
            {
                if (OnClosing != null)
                {
                    OnClosing(this, new EventArgs());
                }

                StopAllCoroutines();
                StartCoroutine(AnimateOut());
            }
        }

        #region Card management

        /// <summary>
        /// Non-IAP cards are those with a ShopItemInstance. Each Build destroys them and creates
        /// one card per instance returned by the shop manager.
        /// </summary>
        private void CreateNonIAPCards()
        {
            // Destroy old instances first
            DestroyNonIAPCards();

            ICollection<ShopItemInstance> fishPacks = _shopManager.GetNonIAPInstances();
            foreach (ShopItemInstance instance in fishPacks)
            {
                ShopCard card = _shopCardFactory.Create(instance, true);
                _shopCards.Add(card);
            }
        }

        private void DestroyNonIAPCards()
        {
            // Make a list of cards that are not IAPs and remove them one by one
            List<ShopCard> shopCards = new List<ShopCard>();
            foreach (var card in _shopCards)
            {
                if (card.ShopItemInstance != null)
                {
                    shopCards.Add(card);
                }
            }

            // Removal runs over a separate list because removing from _shopCards while enumerating
            // it would throw.
            foreach (var card in shopCards)
            {
                _shopCards.Remove(card);
                Destroy(card.gameObject);
            }
            shopCards.Clear();
        }

        private void DestroyIAPCards()
        {
            // Make a list of cards that are IAPs and remove them one by one
            List<ShopCard> shopCards = new List<ShopCard>();
            foreach (var card in _shopCards)
            {
                // IAP cards are identified by pack data flagged IsIAP, not by ShopItemInstance.
                if (card.ShopPackData != null && card.ShopPackData.IsIAP)
                {
                    shopCards.Add(card);
                }
            }

            foreach (var card in shopCards)
            {
                _shopCards.Remove(card);
                Destroy(card.gameObject);
            }
            shopCards.Clear();
        }

        private void CreateIAPCards()
        {
            // Destroy old instances first
            DestroyIAPCards();

            // Each ID returned by the shop manager becomes one card.
            ICollection<string> iapIDs = _shopManager.GetActiveAndAvailableIAPPacks(false);
            foreach (string IAPId in iapIDs)
            {
                ShopCard card = _shopCardFactory.Create(IAPId, true);
                _shopCards.Add(card);
            }
        }

        void OnFCMEnded()
        {
            Build();
        }

        void OnFCMStatusChangedHandler(FCMState fCMState)
        {
            // Only the change to Inactive rebuilds the shop. Other FCM states leave it as it is.
            if (fCMState == FCMState.Inactive)
            {
                Build();
            }
            
        }

        #endregion Card management

        private void CreateBackground()
        {
            // destroy any tiles that are not the original
            foreach (RectTransform tile in _backgroundTiles.Skip(1))
            {
                Destroy(tile.gameObject);
            }
            // The original tile is kept at its own position and becomes the only entry before new
            // clones are added.
            _backgroundTiles = new List<RectTransform>() { TilingBackground };

            // fill shop with background
            float tileHeight = TilingBackground.sizeDelta.y;
            // Clones are stacked downward one tile height apart until they reach the content
            // height. For example, 400-high tiles on 1500-high content add clones at -400, -800
            // and -1200, four tiles in all.
            float yPos = tileHeight;
            while (yPos < _scrollRect.content.sizeDelta.y)
            {
                RectTransform tile = Instantiate(TilingBackground.gameObject, TilingBackground.parent).GetComponent<RectTransform>();
                _backgroundTiles.Add(tile);
                tile.anchoredPosition = new Vector2(tile.anchoredPosition.x, -yPos);
                yPos += tileHeight;
            }
        }

        private void OrderCards()
        {
            // Sorts by the section's DisplayOrder, then by pack order within the section. OrderBy
            // is stable, so cards with equal keys keep their previous relative order.
            _shopCards = _shopCards
                .OrderBy(GetShopPackTypeDisplayOrderForCard)
                .ThenBy(GetDisplayOrderForCard)
                .ToList();
        }

        private int GetShopPackTypeDisplayOrderForCard(ShopCard card)
        {
            return GetShopSectionDataForCard(card).DisplayOrder;
        }

        /// <summary>
        /// A negative section order means the pack ID is not listed. The pack data's own Order
        /// replaces it when there is pack data; otherwise the negative value stays and sorts the
        /// card ahead of non-negative orders.
        /// </summary>
        private int GetDisplayOrderForCard(ShopCard card)
        {
            int sectionDataDisplayOrder = GetShopSectionDataForCard(card).GetPackDisplayOrderByID(card.ShopPackID);

            // if the ID is not defined in the section data
            if (sectionDataDisplayOrder < 0)
            {
                // the iap from the "other" type (fish, etc)
                if (card.ShopPackData != null)
                {
                    sectionDataDisplayOrder = card.ShopPackData.Order;
                }
            }

            return sectionDataDisplayOrder;
        }

        private ShopSectionData GetShopSectionDataForCard(ShopCard card)
        {
            // First throws InvalidOperationException when no section matches, so every pack type
            // in use needs a ShopSectionDB entry.
            return _dataManager.ShopSectionDB.Items.First(section => section.ShopPackType == card.PackType);
        }

        // Scale the rows to fit into the canvas
        private void ScaleRows()
        {
            Canvas canvas = this.GetComponentInParent<Canvas>();
			RectTransform rowRT = _stackedRowsLayout.transform as RectTransform;
			RectTransform canvasRT = canvas.transform as RectTransform;
            // For example, a 1200-wide row on a 1000-wide canvas with a factor of 0.9 is allowed
            // 900, so _uiScale becomes 0.75.
            float rowWidth = rowRT.rect.width * rowRT.localScale.x;
            float canvasWidth = canvasRT.rect.width * RowMaxWidthFactor;

			// only need to scale down if we are outside the bounds of the canvas
            if (rowWidth / canvasWidth > 1)
            {
                _uiScale = canvasWidth / rowWidth;
                // This multiplies the existing scale. Because rowWidth already includes that
                // scale, a row that fits after one pass is left alone on later passes.
                rowRT.localScale *= _uiScale;
            }
        }

        private void FitContentWindow()
        {
			RectTransform row = _stackedRowsLayout.transform as RectTransform;
            float yPos = -row.anchoredPosition.y;
            float yPadding = this.BottomPadding * _uiScale;
            // For example, a row at y -50 that is 2000 high at scale 0.75, with 120 padding, gives
            // 50 + 1500 + 90 = 1640.
            float newHeight = yPos + row.rect.height * row.localScale.y + yPadding;
            _scrollRect.content.sizeDelta = new Vector2(_scrollRect.content.sizeDelta.x, newHeight);
        }

        #region Animators

        private IEnumerator AnimateIn()
        {
            _audioManager.PlaySFX(AudioEvent.SlideInLong);
            // Snaps to the off-screen Y first, then tweens up over the same 0.5 seconds that the
            // coroutine waits.
            transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);
            transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), 0.5f).SetEase(Ease.OutCirc);
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator AnimateOut()
        {
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), 0.5f).SetEase(Ease.InCirc);

            yield return new WaitForSeconds(0.5f);
            // Runs only after the slide-out finishes, and is skipped if StopAllCoroutines
            // interrupts the wait.
            base.HideMenu();
        }

        #endregion Animators

        public void Tick()
        {
            // The countdown text is rewritten only when the menu is active and its GameObject is
            // active.
            if (IsActive)
            {
                bool shouldUpdateTimer = false;

                if (gameObject.activeSelf)
                {
                    shouldUpdateTimer = true;
                }

                if (shouldUpdateTimer)
                {
                    // Uses the same midnight rounding as the Item and Customisation timers in
                    // Refresh, and TimeManager formats the remaining span.
                    DateTime nextDay = _timeManager.GetLocalisedTime();
                    nextDay = nextDay.AddDays(1);
                    nextDay = nextDay.AddHours(-nextDay.Hour);
                    nextDay = nextDay.AddMinutes(-nextDay.Minute);
                    nextDay = nextDay.AddSeconds(-nextDay.Second);
                    nextDay = nextDay.AddMilliseconds(-nextDay.Millisecond);

                    var s = TimeManager.GetFriendlyTimeString(nextDay - _timeManager.GetLocalisedTime(), true);
                    _resetText.text = string.Format("{0}", s);
                }
            }
        }

        public void ScrollToSection(ShopPackType shopPackType)
        {
            // Delivery leaves the scroll position unchanged. KittyKash goes to 0.18, and every
            // other type goes to 0, which is the bottom of a ScrollRect's range.
            if (shopPackType == ShopPackType.Delivery)
            {
                return;
            }

            float normalizedScrollPosition = 0f;

            switch (shopPackType)
            {
                case ShopPackType.Fish: { normalizedScrollPosition = 0.00f; break; }
                case ShopPackType.Tokens: { normalizedScrollPosition = 0.00f; break; }
                case ShopPackType.KittyKash: { normalizedScrollPosition = 0.18f; break; }
            }

            _scrollRect.verticalNormalizedPosition = normalizedScrollPosition;
        }
    }
}
