/*
 * Drives the membership panel, which shows one of three layouts (non-member, awaiting renewal,
 * current member) depending on the state reported by FCMManager. Injection stores the managers,
 * subscribes to the manager's day-tick, status-change and ended events, registers a back-button
 * action and resolves every child widget by name. Each event, Start and ShowMenu funnel into
 * RefreshPanel, which picks the layout and fills in the reward amounts. Buy and renew clicks go to
 * ShopManager. ShowMenu adds an input blocker that HideMenu removes, and hiding also runs the
 * reward-cat unlock check in OnDismissedHandler.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.CustomScrollRect;
using CatCafe.UI.InGameEvent;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using DG.Tweening;
using Zenject;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI
{
    public class ObdevikClubMembershipPanel : UIBehaviour
    {
        /// <summary>
        /// Start and end scales for the open and close tweens; OffScreenScale has no initializer,
        /// so it is 0 unless set in the inspector.
        /// </summary>
        public float OffScreenScale;
        public float OnScreenScale = 1f;
        public float AnimationSpeed = 5;

        /// <summary>
        /// Ordered slot lists filled by GetReferences; index i here matches reward index i in
        /// FCMManager's reward lists, and each list holds exactly three entries.
        /// </summary>
        private List<Image> _instantImages = new List<Image>();
        private List<Text> _instantTexts = new List<Text>();
        private List<Image> _dailyImages = new List<Image>();
        private List<Text> _dailyTexts = new List<Text>();
        
        private Transform _buttonsRoot;
        private CustomButton _buyButton;
        private CustomButton _renewButton;
        private Transform _instantCurrencyRoot;
        private Transform _dailyCurrencyRoot;
        private Transform _catPreviewRoot;
        private Transform _otherPerksRoot;
        private Transform _membershipPrice;
        private Transform _daysLeft;
        private Transform _exclusiveLabel;

        private Text _title;
        private LocalizedText _localizedTitle;
        private Text _description;
        private LocalizedText _localizedDescription;
        private Image _catPortrait;
        private Text _catName;
        private LocalizedText _localizedCatName;
        private Text _membershipPriceWords;
        private LocalizedText _localizedMembershipPriceWords;
        private Text _membershipPriceAmount;
        private Text _oldPrice;
        private Text _daysLeftWords;
        private LocalizedText _localizedDaysLeftWords;
        private Text _daysLeftAmount;
        private Image _instant1Image;
        private Text _instant1Text;
        private Image _instant2Image;
        private Text _instant2Text;
        private Image _instant3Image;
        private Text _instant3Text;
        private Image _daily1Image;
        private Text _daily1Text;
        private Image _daily2Image;
        private Text _daily2Text;
        private Image _daily3Image;
        private Text _daily3Text;

        /// <summary>
        /// Set when SetAvailableCat shows the reward-cat preview and cleared once
        /// OnDismissedHandler unlocks the cat, so the unlock runs at most once per time the preview
        /// is shown.
        /// </summary>
        private bool _showFCMCat;

        private FCMManager _fcmManager;
        private AudioManager _audioManager;
        private ObdevikClubMemberController _fcmController;
        private CatManager _catManager;
        private WorldManager _worldManager;
        private ResourceManager _resourceManager;
        private LocalizationManager _localizationManager;
        private DataManager _dataManager;
        private ItemManager _itemManager;
        private ShopManager _shopManager;
        private BackButtonManager _backButtonManager;
        private EventUIController _eventUIController;
        private InputBlockerManager _inputBlockerManager;

        /// <summary>
        /// Besides storing dependencies, this subscribes the three FCM handlers, registers the
        /// back-button action under "FCMPanel" and resolves all widget references. RefreshPanel
        /// reads those references, so it relies on this having run first.
        /// </summary>
        [Inject]
        private void Initialize(FCMManager fCMManager, AudioManager audioManager,
            ObdevikClubMemberController fcmController, CatManager catManager,
            WorldManager worldManager, ResourceManager resourceManager, 
            LocalizationManager localizationManager, DataManager dataManager,
            ItemManager itemManager, ShopManager shopManager,
            BackButtonManager backButtonManager, EventUIController eventUIController,
            InputBlockerManager inputBlockerManager)
        {
            _fcmManager = fCMManager;
            _audioManager = audioManager;
            _fcmController = fcmController;
            _catManager = catManager;
            _worldManager = worldManager;
            _resourceManager = resourceManager;
            _localizationManager = localizationManager;
            _dataManager = dataManager;
            _itemManager = itemManager;
            _shopManager = shopManager;
            _backButtonManager = backButtonManager;
            _eventUIController = eventUIController;
            _inputBlockerManager = inputBlockerManager;

            _fcmManager.OnFCMDayTickOver += HandleFCMDayTickOver;
            _fcmManager.OnFCMEnded += HandleFCMEnded;
            _fcmManager.OnFCMStatusChanged += HandleFCMStatusChanged;

            backButtonManager.AddBackButtonAction("FCMPanel", HandleBackButtonAction, 200);
            
            GetReferences();
        }

        void Awake()
        {
            
        }
        
        /// <summary>
        /// Resolves widgets by name path under the "Container" child, so renaming a child in the
        /// prefab breaks the lookup. Paths with a slash walk nested children, e.g.
        /// "PriceLayout/Price" under MembershipPrice.
        /// </summary>
        private void GetReferences()
        {
            var container = transform.SearchForNamedChild("Container");
            _buttonsRoot = container.SearchForNamedChild("Buttons");
            _buyButton = _buttonsRoot.SearchForNamedChild<CustomButton>("BuySubscription");
            _renewButton = _buttonsRoot.SearchForNamedChild<CustomButton>("Renew");
            _instantCurrencyRoot = container.SearchForNamedChild("InstantCurrencyRoot");
            _dailyCurrencyRoot = container.SearchForNamedChild("DailyCurrencyRoot");
            _catPreviewRoot = container.SearchForNamedChild("CatPreview");
            _otherPerksRoot = container.SearchForNamedChild("OtherPerks");
            _membershipPrice = container.SearchForNamedChild("MembershipPrice");
            _daysLeft = container.SearchForNamedChild("DaysLeft");
            _exclusiveLabel = container.SearchForNamedChild("FCMLabel");
            _title = container.SearchForNamedChild<Text>("Title");
            _localizedTitle = _title.GetComponent<LocalizedText>();
            _description = container.SearchForNamedChild<Text>("Description");
            _localizedDescription = _description.GetComponent<LocalizedText>();
            _catPortrait = _catPreviewRoot.SearchForNamedChild<Image>("CatPortrait");
            _catName = _catPreviewRoot.SearchForNamedChild<Text>("CatNamePlate/Text");
            _localizedCatName = _catName.GetComponent<LocalizedText>();
            _membershipPriceWords = _membershipPrice.SearchForNamedChild<Text>("Words");
            _localizedMembershipPriceWords = _membershipPriceWords.GetComponent<LocalizedText>();
            _membershipPriceAmount = _membershipPrice.SearchForNamedChild<Text>("PriceLayout/Price");
            _oldPrice = _membershipPrice.SearchForNamedChild<Text>("PriceLayout/OldPrice");
            _daysLeftWords = _daysLeft.SearchForNamedChild<Text>("Words");
            _localizedDaysLeftWords = _daysLeftWords.GetComponent<LocalizedText>();
            _daysLeftAmount = _daysLeft.SearchForNamedChild<Text>("Days");

            // The instant and daily rows share child names (Perk1..Perk3), so each search starts
            // from that row's own Icons root to keep the two sets apart.
            var instantIconsRoot = container.SearchForNamedChild("InstantCurrencyRoot/Icons");
            var dailyIconsRoot = container.SearchForNamedChild("DailyCurrencyRoot/Icons");
            
            _instant1Image = instantIconsRoot.SearchForNamedChild<Image>("Perk1/Icon");
            _instant1Text = instantIconsRoot.SearchForNamedChild<Text>("Perk1/Value");
            _instant2Image = instantIconsRoot.SearchForNamedChild<Image>("Perk2/Icon");
            _instant2Text = instantIconsRoot.SearchForNamedChild<Text>("Perk2/Value");
            _instant3Image = instantIconsRoot.SearchForNamedChild<Image>("Perk3/Icon");
            _instant3Text = instantIconsRoot.SearchForNamedChild<Text>("Perk3/Value");

            _daily1Image = dailyIconsRoot.SearchForNamedChild<Image>("Perk1/Icon");
            _daily1Text = dailyIconsRoot.SearchForNamedChild<Text>("Perk1/Value");
            _daily2Image = dailyIconsRoot.SearchForNamedChild<Image>("Perk2/Icon");
            _daily2Text = dailyIconsRoot.SearchForNamedChild<Text>("Perk2/Value");
            _daily3Image = dailyIconsRoot.SearchForNamedChild<Image>("Perk3/Icon");
            _daily3Text = dailyIconsRoot.SearchForNamedChild<Text>("Perk3/Value");
            
            // Grouping the three slots into lists lets RefreshPanel write reward amounts by index
            // instead of naming each field.
            _instantImages = new List<Image>()
            {
                _instant1Image,
                _instant2Image,
                _instant3Image
            };
            
            _instantTexts = new List<Text>()
            {
                _instant1Text,
                _instant2Text,
                _instant3Text
            };
            
            _dailyImages = new List<Image>()
            {
                _daily1Image,
                _daily2Image,
                _daily3Image
            };
            
            _dailyTexts = new List<Text>()
            {
                _daily1Text,
                _daily2Text,
                _daily3Text
            };
        }
        
        private void Start()
        {
            RefreshPanel();
        }

        /// <summary>
        /// Returns true only when the panel is showing and was closed, so the back-button manager
        /// learns whether this action consumed the press.
        /// </summary>
        private bool HandleBackButtonAction()
        {
            if (_fcmController.IsShowing)
            {
                ClosePanel();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Layout is chosen first, then the reward amounts and price wording are applied the same
        /// way in every state. A state not listed in the switch leaves the current layout
        /// unchanged.
        /// </summary>
        public override void RefreshPanel()
        {
            var state = _fcmManager.GetCurrentFCMState();
            
            switch (state)
            {
                case FCMState.AwaitingRenewal:
                    SetToRenewMembershipView();
                    break;
                case FCMState.Member:
                    SetToCurrentMemberView();
                    break;
                case FCMState.NonMember:
                    SetToNonMemberView();
                    break;
            }

            // Writes each reward's quantity with thousands grouping, e.g. 12500 becomes "12,500"
            // in an English culture. Only three text slots exist, so each reward list must hold at
            // most three entries.
            for (int i = 0; i < _fcmManager.InstantRewards.Count; i++)
            {
                _instantTexts[i].text = _fcmManager.InstantRewards[i].Quantity.ToString("n0");
            }

            for (int i = 0; i < _fcmManager.DailyRewards.Count; i++)
            {
                _dailyTexts[i].text = _fcmManager.DailyRewards[i].Quantity.ToString("n0");
            }

            // The localized "DAY_MEMBERSHIP" string is used as a format pattern, and 30 fills its
            // first placeholder.
            var daysPlural = _localizationManager.GetString("DAY_MEMBERSHIP");
            _membershipPriceWords.text = string.Format(daysPlural, 30);
        }
        
        /// <summary>
        /// Both buttons buy the same shop pack; the second Purchase argument is false for a new
        /// purchase and true for a renewal.
        /// </summary>
        public void BuyNewSubscriptionButtonClicked()
        {
            _shopManager.Purchase(PurchaseFCMShopPackID, false);
        }

        public void RenewSubscriptionButtonClicked()
        {
            _shopManager.Purchase(PurchaseFCMShopPackID, true);
        }
        
        public void ClosePanel()
        {
            _fcmController.HideMenu();
        }

        /// <summary>
        /// Looks up the subscription shop pack and returns the store's localized price for either
        /// its discount SKU or its normal SKU. The renew view calls this twice to show the
        /// discounted price beside the normal one.
        /// </summary>
        private string GetFCMPrice(bool discount)
        {
            string storeID;
            var shopPackData = _dataManager.ShopPackDB.GetByID(PurchaseFCMShopPackID);
            
            if (discount)
            {
                storeID = shopPackData.DiscountSKU;
            }
            else
            {
                storeID = shopPackData.SKU;
            }

            return _shopManager.GetLocalisedPriceStringForSKU(storeID);
        }
        
        /// <summary>
        /// Non-member layout: reward-cat preview if available, full price, exclusive label and the
        /// buy button; the days-left block and the renew button are hidden.
        /// </summary>
        public void SetToNonMemberView()
        {
            SetAvailableCat(_fcmManager.RewardCatID);
            _localizedTitle.SetKeyAndUpdate("OBDEVIK_CLUB_MEMBERSHIP");
            _localizedDescription.SetKeyAndUpdate("MEMBER_NO_DESCRIPTION");
            _daysLeft.gameObject.SetActive(false);
            _membershipPrice.gameObject.SetActive(true);
            _buttonsRoot.gameObject.SetActive(true);
            _membershipPriceAmount.text = GetFCMPrice(false);
            _oldPrice.gameObject.SetActive(false);
            _exclusiveLabel.gameObject.SetActive(true);
            _buyButton.gameObject.SetActive(true);
            _renewButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Renewal layout: shows the discounted price with the normal price as the old price, and
        /// swaps the buy button for the renew button. The exclusive label is hidden.
        /// </summary>
        public void SetToRenewMembershipView()
        {
            SetAvailableCat(_fcmManager.RewardCatID);
            _localizedTitle.SetKeyAndUpdate("FCM_RENEW_TITLE");
            _localizedDescription.SetKeyAndUpdate("FCM_RENEW_DESCRIPTION");
            _daysLeft.gameObject.SetActive(false);
            _membershipPrice.gameObject.SetActive(true);
            _buttonsRoot.gameObject.SetActive(true);
            _membershipPriceAmount.text = GetFCMPrice(true);
            _oldPrice.gameObject.SetActive(true);
            _oldPrice.text = GetFCMPrice(false);
            _exclusiveLabel.gameObject.SetActive(false);
            _buyButton.gameObject.SetActive(false);
            _renewButton.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Member layout: shows days remaining and hides the price, buttons, label and the cat
        /// preview. SetAvailableCat still runs first, so _showFCMCat can be set even though the
        /// preview is then hidden.
        /// </summary>
        public void SetToCurrentMemberView()
        {
            var portionalDays = _fcmManager.GetPortionalDaysOfMembershipRemaining();

            SetAvailableCat(_fcmManager.RewardCatID);
            _catPreviewRoot.gameObject.SetActive(false);
            _localizedTitle.SetKeyAndUpdate("OBDEVIK_CLUB_MEMBERSHIP");
            _localizedDescription.SetKeyAndUpdate("FCM_CURRENT_MEMBER_DESCRIPTION");
            _daysLeft.gameObject.SetActive(true);
            _membershipPrice.gameObject.SetActive(false);
            _daysLeftAmount.text = portionalDays.ToString();
            // Singular key only for exactly one day; e.g. 1 uses "DAY_LEFT", while 0 or 5 use
            // "DAYS_LEFT".
            var key = portionalDays == 1 ? "DAY_LEFT" : "DAYS_LEFT";
            _localizedDaysLeftWords.SetKeyAndUpdate(key);
            _buttonsRoot.gameObject.SetActive(false);
            _exclusiveLabel.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Hides the preview first, then shows it again only when the cat ID resolves to catalog
        /// data and the player has not unlocked that cat yet. An unknown ID or an owned cat leaves
        /// the preview hidden and _showFCMCat unchanged.
        /// </summary>
        public void SetAvailableCat(string catID)
        {
            var catData = _dataManager.CatsDB.GetByID(catID);
            _catPreviewRoot.gameObject.SetActive(false);

            if (catData != null && !_worldManager.HasPlayerUnlockedCat(catID))
            {
                _catPreviewRoot.gameObject.SetActive(true);
                _resourceManager.GetCatPortraitIntoImage(catData.ResourceTag, _catPortrait);
                _catName.text = _localizationManager.GetString(catData.Name);
                _showFCMCat = true;
            }
        }

        /// <summary>
        /// Day ticks and status changes rebuild the whole panel through RefreshPanel, so the
        /// days-left count and the layout track the manager. The days value passed in is not used;
        /// RefreshPanel reads the count itself.
        /// </summary>
        public void HandleFCMDayTickOver(int daysRemaining)
        {
            RefreshPanel();
        }

        public void HandleFCMStatusChanged(FCMState newState)
        {
            RefreshPanel();
        }

        /// <summary>
        /// When the manager reports the membership ended, the panel is opened through its
        /// controller.
        /// </summary>
        public void HandleFCMEnded()
        {
            _fcmController.ShowMenu();
        }

        /// <summary>
        /// Called from HideMenu. It unlocks the reward cat with feedback only when a preview was
        /// shown and WorldManager reports the cat as unlocked, then clears the flag.
        /// </summary>
        public void OnDismissedHandler()
        {
            if (_showFCMCat && _worldManager.HasPlayerUnlockedCat(_fcmManager.RewardCatID))
            {
                _catManager.UnlockCatAndDoFeedback(new CatInstance(_dataManager.CatsDB.GetByID(_fcmManager.RewardCatID)));
                _showFCMCat = false;
            }
        }
        
        /// <summary>
        /// If the event UI is open when this panel becomes enabled, it is closed after its current
        /// animation finishes; the blocker that hides this panel comes from ShowMenu.
        /// </summary>
        private void OnEnable() 
        {
            if (_eventUIController.IsShowing)
            {
                StartCoroutine(WaitAndHideEventUI());
            }
        }

        /// <summary>
        /// Polls once per frame until the event UI stops animating, so its hide call does not
        /// overlap a running animation.
        /// </summary>
        private IEnumerator WaitAndHideEventUI()
        {
            while (_eventUIController.IsAnimating)
            {
                yield return null;
            }

            _eventUIController.HideMenu(null);
        }

        /// <summary>
        /// The blocker is given HideMenu as its dismissal handler. RefreshPanel runs before the
        /// animation so the panel scales in already showing current data.
        /// </summary>
        public override void ShowMenu()
        {
            base.ShowMenu();
            
            _inputBlockerManager.CreateBlockingLayer(
                BlockerLayer.HUDandWorld, true, true,
                new OnBlockerDismissedHandler(HideMenu), true);
            RefreshPanel();
            StartCoroutine(AnimateIn(_fcmController));
        }
        
        public override void HideMenu()
        {
            base.HideMenu();
            OnDismissedHandler();
            
            // Pairs with the blocker created in ShowMenu. The 0.2 value is
            // passed through to the blocker manager.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
        }
        
        /// <summary>
        /// Plays the swoosh, snaps the scale to OffScreenScale, then tweens to OnScreenScale over
        /// 0.3 seconds with an OutQuad ease and yields the tween.
        /// </summary>
        public override IEnumerator AnimateIn(UIMenuController controller)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshIn);
            transform.localScale = new Vector3(OffScreenScale, OffScreenScale, OffScreenScale);
            yield return transform.DOScale(new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), 0.3f).SetEase(Ease.OutQuad);
        }
        
        /// <summary>
        /// Starts the 0.3-second shrink tween without waiting on it, waits a fixed 0.6 seconds,
        /// then hides through the controller.
        /// </summary>
        public override IEnumerator AnimateOut(UIMenuController controller)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshOut);
            transform.DOScale(new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), 0.3f).SetEase(Ease.InQuad);
            yield return new WaitForSeconds(0.6f);
            controller.HideMenu();
        }

        /// <summary>
        /// Shop pack ID used both to buy and to look up SKUs for price display.
        /// </summary>
        public readonly string PurchaseFCMShopPackID = "FCMSubscription";
        public readonly string PurchaseFCMShopPackDiscountID = "FCMSubscription_discount";
    }
}
