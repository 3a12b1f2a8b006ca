/*
 * Drives one delivery basket card in the delivery UI, switching its child objects between a start
 * view, a counting-down view, an instant-open view and an openable view, and turning taps into
 * start, hurry and collect actions. Awake looks up every child widget by name before any view
 * method runs, and the factory gives each slot its DeliveryInstance. While the timer runs, Update
 * refreshes the countdown text and hurry cost every frame. Hurrying costs HC after a two-tap
 * confirm, or a rewarded video, which comes back through the shared video player's OnFinish event.
 * DeliveryManager holds the delivery rules; this class only reads its results and asks it to act.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.Effects;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Delivery
{
    public class DeliverySlot : MonoBehaviour
    {
        private const string VIDEO_ERROR_TITLE_LOCALISATION_KEY = "SHOP_ERROR_TITLE";
        /// <summary>
        /// Only these two results have a message key; the video finish handler looks up e.Result
        /// here when a video ends without a reward.
        /// </summary>
        private readonly static Dictionary<VideoResult, string> VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS = new Dictionary<VideoResult, string>
        {
            { VideoResult.Interrupted, "VIDEO_INTERRUPTED_DESCRIPTION" },
            { VideoResult.Error, "VIDEO_ERROR_DESCRIPTION" },
        };

        /// <summary>
        /// Used as a format string with "-30" as its argument, for the video hurry label that takes
        /// thirty minutes off.
        /// </summary>
        private const string VIDEO_HURRY_MINUTES_LOCALISATION_KEY = "TIME_MINUTES_SHORT";
        private const string VIDEO_HURRY_WATCH_LOCALISATION_KEY = "AD_WATCH";
        private const string VIDEO_HURRY_OPEN_LOCALISATION_KEY = "DELIVERY_HURRY";

        public float CardFlipTime = 1f;

        public DeliveryInstance DeliveryInstance;

        public int SlotIndex
        {
            // The index is not stored; it is the slot's current position as the container reports
            // it.
            get { return _deliveryContainer.GetIndexOfDeliverySlot(this); }
            private set { SlotIndex = value; }
        }

        // Dependencies
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;
        private ResourceManager _resourceManager;
        private LocalizationManager _localizationManager;
        private ModalDialogueManager _modalDialogueManager;
        private DeliveryContainer _deliveryContainer;
        private DataManager _dataManager;
        private IGEventManager _igEventManager;
        private DeliveryContentsInfo.Factory _deliveryContentsInfoFactory;
        private VideoPlayer _videoPlayer;

        private DeliveryContentsInfo _contentsInfo;

        private bool stopUpdating = false;

        private GameObject _deliveryAvailable;
        private Transform _deliveryTimer;
        private Text _deliveryTimeText;
        private LocalizedText _localizedDeliveryTime;
        private Text _deliveryCountingTimeText;
        private Text _arrivesInText;
        private Image _deliveryImage;
        private GameObject _deliveryRoot;
        private Text _tapToStartText;
        private LocalizedText _localizedTapToStart;
        private Text _tapToCollect;
        private GameObject _moreInfo;
        private GameObject _ropeForCard;

        private Image _basketArrived;

        private GameObject _deliveryInfo;
        private GameObject _deliveryArrivedIcon1;
        private GameObject _deliveryArrivedIcon2;
        private Text _onItsWayText;
        private GameObject _hurryButton;
        private GameObject _hurryRoot;
        private bool hurryConfirm = false;
        private Text _hurryButtonText;
        private GameObject _videoHurryRoot;
        private GameObject _videoHurryButton;
        private Text _videoHurryButtonText1;
        private Text _videoHurryButtonText2;
        private DeliveryStartButton _StartButton;
        private GameObject _StartButtonGO;

        public Color TimerColour;
        public Color NormalColour;
        public Color ReadyColour;

        private ParticleSystem _basketParticles;
        private InventoryManager _inventoryManager;
        private DeliveryManager _deliveryManager;
        private WorldManager _worldManager;
        private Text _basketRarityText;
        private LocalizedText _localizedBasketRarity;
        private Image _basketCardImage;
        private FloatyTextBehaviour.Factory _floatyTextFactory;
        private FloatyTextBehaviour _hurryConfirmFloatyText;
        private GameObject _instantOpenHolder;
        private Text _instantOpenCostText;
        /// <summary>
        /// Compared with the int player level, so a level of 3 or more shows the HC hurry button
        /// and the instant-open cost.
        /// </summary>
        private float HURRY_LEVEL_REQ = 3;

        /// <summary>
        /// Stays false until Awake has found the child objects, so the video handler ignores events
        /// that arrive before then.
        /// </summary>
        private bool _setupComplete = false;
        /// <summary>
        /// Set only when this slot asked for the video, so that of all the slots subscribed to the
        /// one video player, only the one that asked reacts to its finish.
        /// </summary>
        private bool _selectedHurryBasket;

        [Inject]
        private void Initialise(DeliveryManager deliveryManager, ItemSelectionScrollViewManager itemSelectionScrollViewManager,
                InventoryManager inventoyrManager, WorldManager worldManager, ResourceManager resourceManager, LocalizationManager localizationManager,
                ModalDialogueManager modalDialogueManager,
                DeliveryContainer deliveryContainer, FloatyTextBehaviour.Factory floatyTextFactory, DataManager dataManager,
                IGEventManager igEventManager, DeliveryContentsInfo.Factory deliveryContentsInfoFactory,
                VideoPlayer videoPlayer)
        {
            _deliveryManager = deliveryManager;
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
            _inventoryManager = inventoyrManager;
            _worldManager = worldManager;
            _resourceManager = resourceManager;
            _localizationManager = localizationManager;
            _modalDialogueManager = modalDialogueManager;
            _deliveryContainer = deliveryContainer;
            _floatyTextFactory = floatyTextFactory;
            _dataManager = dataManager;
            _igEventManager = igEventManager;
            _deliveryContentsInfoFactory = deliveryContentsInfoFactory;
            _videoPlayer = videoPlayer;

            // Each slot subscribes to the same player event; OnDestroy removes it again so a
            // destroyed slot gets no more callbacks.
            _videoPlayer.OnFinish += _videoPlayer_OnFinish;
        }

        private void OnDestroy()
        {
            _videoPlayer.OnFinish -= _videoPlayer_OnFinish;
        }

        private void _videoPlayer_OnFinish(object sender, Events.VideoEventArgs e)
        {
            if (!_setupComplete)
            {
                return;
            }

            if (!_selectedHurryBasket)
            {
                return;
            }
            _selectedHurryBasket = false;

            // A rewarded finish marks the delivery as hurried and takes 30 minutes off it; any
            // other result asks for a new video and shows a localized error alert.
            if (e.ShouldGiveReward)
            {
                DeliveryInstance.HasBeenHurried = true;
                _deliveryManager.SpeedUpDelivery(DeliveryInstance, TimeSpan.FromMinutes(30));
            }
            else
            {
                // Asks for the next video at once, so the video hurry button can work again after
                // this failure.
                _videoPlayer.RequestVideo();

                string title = _localizationManager.GetString(VIDEO_ERROR_TITLE_LOCALISATION_KEY);
                string message = _localizationManager.GetString(VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS[e.Result]);
                _modalDialogueManager.CreateAlertDialogue(title, message, null);
            }
        }

        private void Awake()
        {
            FindAllFields();

            _setupComplete = true;
            _selectedHurryBasket = false;
        }

        /// <summary>
        /// Every lookup goes by child name under a fixed hierarchy, mostly through
        /// DeliveryAvailable, DeliveryRoot, DeliveryInfo and MoreInfo, so renaming or moving a
        /// child in the prefab breaks the matching line here. It has to finish before any
        /// SetTo*View, FlipCard or RefreshSlotCard call, since those use these fields without
        /// checks.
        /// </summary>
        private void FindAllFields()
        {
            _deliveryAvailable = transform.SearchForNamedChild("DeliveryAvailable").gameObject;
            _deliveryTimer = _deliveryAvailable.transform.SearchForNamedChild("DeliveryTimer");
            _deliveryTimeText = _deliveryTimer.transform.SearchForNamedChild<Text>("DeliveryTimer");
            _localizedDeliveryTime = _deliveryTimeText.GetComponent<LocalizedText>();
            _deliveryRoot = _deliveryAvailable.transform.SearchForNamedChild("DeliveryRoot").gameObject;
            _deliveryImage = _deliveryRoot.transform.SearchForNamedChild<Image>("DeliveryImage");



            _ropeForCard = _deliveryRoot.transform.SearchForNamedChild("RopeForCard").gameObject;

            _deliveryInfo = _deliveryRoot.transform.SearchForNamedChild("DeliveryInfo").gameObject;

            _basketRarityText = _deliveryInfo.transform.SearchForNamedChild<Text>("BasketDescription");
            _localizedBasketRarity = _basketRarityText.GetComponent<LocalizedText>();
            _basketCardImage = _deliveryInfo.transform.SearchForNamedChild<Image>("Basket");

            _onItsWayText = _deliveryInfo.transform.SearchForNamedChild<Text>("OnItsWayText");

            _hurryRoot = _deliveryInfo.transform.SearchForNamedChild("HurryButton").gameObject;
            _hurryButton = _hurryRoot.transform.SearchForNamedChild("Button").gameObject;
            _hurryButtonText = _hurryRoot.transform.SearchForNamedChild<Text>("CostHC");

            _videoHurryRoot = _deliveryInfo.transform.SearchForNamedChild("VideoHurryButton").gameObject;
            _videoHurryButton = _videoHurryRoot.transform.SearchForNamedChild("Button").gameObject;
            _videoHurryButtonText1 = _videoHurryRoot.transform.SearchForNamedChild<Text>("TimeText");
            _videoHurryButtonText2 = _videoHurryRoot.transform.SearchForNamedChild<Text>("WatchText");

            _moreInfo = _deliveryRoot.transform.SearchForNamedChild("MoreInfo").gameObject;
            _StartButtonGO = _moreInfo.transform.SearchForNamedChild("StartDeliveryButton").gameObject;
            // A slash path reaches the Button child under StartDeliveryButton; the root object is
            // kept apart so the whole start button can be shown or hidden.
            _StartButton = _moreInfo.transform.SearchForNamedChild<DeliveryStartButton>("StartDeliveryButton/Button");


            _basketArrived = _deliveryAvailable.transform.SearchForNamedChild<Image>("BasketArrived");

            _basketParticles = _basketArrived.transform.SearchForNamedChild<ParticleSystem>("BasketShakeParticles");

            _tapToCollect = _deliveryAvailable.transform.SearchForNamedChild<Text>("TapToCollect");
            _arrivesInText = _deliveryAvailable.transform.SearchForNamedChild<Text>("ArrivesIn");
            _deliveryCountingTimeText = _deliveryAvailable.transform.SearchForNamedChild<Text>("DeliveryCountingTimer");
            _deliveryArrivedIcon1 = _deliveryAvailable.transform.SearchForNamedChild("BasketArrived1").gameObject;
            _deliveryArrivedIcon2 = _deliveryAvailable.transform.SearchForNamedChild("BasketArrived2").gameObject;
            _tapToStartText = _deliveryAvailable.transform.SearchForNamedChild<Text>("TapToConfirm");
            _localizedTapToStart = _tapToStartText.GetComponent<LocalizedText>();

            _instantOpenHolder = _moreInfo.transform.SearchForNamedChild("OpenEarlyDeliveryButton").gameObject;
            _instantOpenCostText = _instantOpenHolder.transform.SearchForNamedChild<Text>("LayoutHolder/CostHolder/Cost");

            // Hands this slot to the start button so its presses can reach this slot.
            _StartButton.SetDeliverySlot(this);
        }

        /// <summary>
        /// The countdown is shown in the counting timer text, which Update refreshes; the main
        /// timer text is set here but stays hidden. It turns back to the front face, places the HC
        /// hurry and video hurry buttons, and hides the start and instant-open controls.
        /// </summary>
        public void SetToCountingDownView()
        {
            // Unity cannot start a coroutine on an inactive object, so the flip back to the front
            // only runs while both this slot and the container are active; otherwise the faces are
            // left as they are.
            if (gameObject.activeSelf && _deliveryContainer.gameObject.activeSelf)
            {
                StartCoroutine(FlipCard(false));
            }


            _basketArrived.gameObject.SetActive(false);
            _deliveryImage.gameObject.SetActive(true);
            _ropeForCard.SetActive(true);
            _deliveryTimeText.color = TimerColour;
            _deliveryTimeText.text = _deliveryManager.GetReadableTimeRemainingStringForDelivery(DeliveryInstance);

            _deliveryTimer.gameObject.SetActive(false);
            _tapToStartText.gameObject.SetActive(false);
            _tapToCollect.gameObject.SetActive(false);
            _arrivesInText.gameObject.SetActive(true);
            _deliveryCountingTimeText.gameObject.SetActive(true);

            if (_inventoryManager.GetPlayerLevel() >= HURRY_LEVEL_REQ)
            {
                _hurryButton.GetComponent<DeliverySlotButton>().SetDeliverySlot(this);
                _hurryRoot.SetActive(true);
                _onItsWayText.gameObject.SetActive(false);
            }
            else
            {
                _onItsWayText.gameObject.SetActive(true);
                _hurryRoot.SetActive(false);
            }

            // The video hurry button needs three things together: the configured player level, a
            // video ready to show, and a video-hurryable delivery running according to
            // DeliveryManager.
            if (_inventoryManager.GetPlayerLevel() >= _dataManager.MiscConfigData.VideoBasketLevelRequirement
                && _videoPlayer.IsVideoAvailable && _deliveryManager.IsVideoHurryableDeliveryRunning())
            {
                // When the delivery is under the hurry time the label offers to open it rather
                // than to take 30 minutes off.
                if (_deliveryManager.IsDeliveryUnderHurryTime(DeliveryInstance))
                {
                    _videoHurryButtonText1.text = _localizationManager.GetString(VIDEO_HURRY_OPEN_LOCALISATION_KEY);
                }
                else
                {
                    _videoHurryButtonText1.text = string.Format(_localizationManager.GetString(VIDEO_HURRY_MINUTES_LOCALISATION_KEY), "-30");
                }

                _videoHurryButtonText2.text = _localizationManager.GetString(VIDEO_HURRY_WATCH_LOCALISATION_KEY);
                _videoHurryButton.GetComponent<DeliverySlotButton>().SetDeliverySlot(this);
                _videoHurryRoot.SetActive(true);
                // With both buttons shown, the HC hurry button moves 60 units left to make room;
                // with only one it goes back to x 0. The y of -13 stays the same in both.
                _hurryRoot.transform.localPosition = new Vector3(-60, -13f, 0);
            }
            else
            {
                _videoHurryRoot.SetActive(false);
                _hurryRoot.transform.localPosition = new Vector3(0, -13f, 0);
            }

            _basketRarityText.gameObject.SetActive(false);
            _StartButtonGO.SetActive(false);
            _instantOpenHolder.SetActive(false);
        }

        /// <summary>
        /// Swaps the card for the arrived basket and hides every timer, hurry and start control,
        /// leaving only the tap-to-collect prompt.
        /// </summary>
        public void SetToOpenableView()
        {
            if (_deliveryContainer.gameObject.activeSelf)
            {
                // Stops any running flip or an earlier shake loop before starting one, so only one
                // shake loop runs; it is started only while the container is active.
                StopAllCoroutines();
                StartCoroutine(ShakeBasket());
            }

            _basketArrived.gameObject.SetActive(true);

            _deliveryImage.gameObject.SetActive(false);
            _ropeForCard.SetActive(false);

            _deliveryTimer.gameObject.SetActive(false);
            _tapToStartText.gameObject.SetActive(false);
            _tapToCollect.gameObject.SetActive(true);
            _arrivesInText.gameObject.SetActive(false);
            _deliveryCountingTimeText.gameObject.SetActive(false);
            _hurryRoot.SetActive(false);
            _videoHurryRoot.SetActive(false);

            _onItsWayText.gameObject.SetActive(false);

            _basketRarityText.gameObject.SetActive(false);
            _StartButtonGO.SetActive(false);
            _instantOpenHolder.SetActive(false);

            _localizedDeliveryTime.SetKeyAndUpdate("DELIVERY_TAP_COLLECT");
        }

        /// <summary>
        /// Shows the front card with the timer in NormalColour and the rarity text; the start
        /// button stays hidden and ShowStartButtonWithOpenAndCost decides on the instant-open
        /// button.
        /// </summary>
        public void SetToInstantOpenView()
        {
            _basketArrived.gameObject.SetActive(false);
            _deliveryImage.gameObject.SetActive(true);
            _ropeForCard.SetActive(true);

            _deliveryTimer.gameObject.SetActive(true);
            _deliveryTimeText.color = NormalColour;

            _tapToStartText.gameObject.SetActive(false);
            _tapToCollect.gameObject.SetActive(false);
            _arrivesInText.gameObject.SetActive(false);
            _deliveryCountingTimeText.gameObject.SetActive(false);
            _hurryRoot.SetActive(false);
            _videoHurryRoot.SetActive(false);
            _onItsWayText.gameObject.SetActive(false);

            _basketRarityText.gameObject.SetActive(true);
            _StartButtonGO.SetActive(false);

            ShowStartButtonWithOpenAndCost();
        }

        /// <summary>
        /// Resets the card to the not-started state: front face, tap-to-start prompt, start button,
        /// and the delivery's total time in the timer text.
        /// </summary>
        public void SetToDefaultView()
        {

            if (gameObject.activeSelf && _deliveryContainer.gameObject.activeSelf)
            {
                StartCoroutine(FlipCard(false));
            }

            _tapToCollect.gameObject.SetActive(false);

            _tapToStartText.gameObject.SetActive(true);
            _localizedTapToStart.SetKeyAndUpdate("DELIVERY_TAP_START");
            _basketArrived.gameObject.SetActive(false);
            _deliveryImage.gameObject.SetActive(true);
            _ropeForCard.SetActive(true);
            _deliveryTimer.gameObject.SetActive(true);
            _deliveryTimeText.color = TimerColour;
            _arrivesInText.gameObject.SetActive(false);
            _hurryRoot.SetActive(false);
            _videoHurryRoot.SetActive(false);
            _onItsWayText.gameObject.SetActive(false);

            _basketRarityText.gameObject.SetActive(true);
            _StartButtonGO.SetActive(true);
            _instantOpenHolder.SetActive(false);
            string deliveryItemTimeString = _deliveryManager.GetTotalTimeForDelivery(DeliveryInstance);
            _deliveryTimeText.text = deliveryItemTimeString;
        }

        /// <summary>
        /// Each cycle plays seven 0.25 second tweens on the z axis, to +3, -3, +3, -3, +3, -3 and
        /// back to 0 degrees, about 1.75 seconds in all, then waits. Random.Range with ints leaves
        /// out the top value, so the wait is 3, 4, 5 or 6 seconds. The loop has no exit and ends
        /// only through StopAllCoroutines or the object being disabled.
        /// </summary>
        private IEnumerator ShakeBasket()
        {
            float speed = 250f * 0.001f;
            Vector3 roataionAmount = new Vector3(0, 0, 3);
            while (true)
            {
                // The particles are held back while reward items are being shown, but the basket
                // still shakes.
                if (!_itemSelectionScrollViewManager.RewardsAreDisplaying())
                {
                    _basketParticles.Play();
                }

                yield return _basketArrived.transform.DORotate(roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(-roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(-roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(-roataionAmount, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();
                yield return _basketArrived.transform.DORotate(Vector3.zero, speed, RotateMode.Fast).SetEase(Ease.InOutQuad).WaitForCompletion();

                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 7));
            }
        }

        /// <summary>
        /// Turns the object to -90 degrees on Y in 0.2 seconds, edge-on to the camera, then back to
        /// 0 in another 0.2 seconds, for a 0.4 second flip.
        /// </summary>
        private Sequence RunFlipSequence(GameObject go)
        {
            Sequence seq = DOTween.Sequence();

            seq.Append(go.transform.DOLocalRotate(new Vector3(0, -90, 0), 0.2f).SetEase(Ease.InQuad));
            seq.Append(go.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.OutQuad));
            return seq;
        }

        public IEnumerator FlipCard(bool flipToInfo)
        {
            // Stops any tweens still running on the delivery image before the flip begins.
            _deliveryImage.DOKill();

            // Flipping back to the front animates only when the info side is showing; if it is
            // already hidden the two faces are set at once with no animation.
            if (!flipToInfo)
            {
                if (_moreInfo.activeSelf)
                {
                    Sequence mainSeq = RunFlipSequence(_deliveryRoot);
                    // Waiting to the 0.2 second mark swaps the faces while the card is edge-on, so
                    // the change is hidden inside the turn.
                    yield return mainSeq.WaitForPosition(0.2f);
                    _moreInfo.SetActive(flipToInfo);
                    _deliveryInfo.SetActive(!flipToInfo);

                    yield return mainSeq.WaitForCompletion();
                }
                else
                {
                    _moreInfo.SetActive(flipToInfo);
                    _deliveryInfo.SetActive(!flipToInfo);
                }
            }
            else
            {
                Sequence mainSeq = RunFlipSequence(_deliveryRoot);
                yield return mainSeq.WaitForPosition(0.2f);

                _moreInfo.SetActive(flipToInfo);
                _deliveryInfo.SetActive(!flipToInfo);
                yield return mainSeq.WaitForCompletion();
            }
        }

        /// <summary>
        /// The timer text shows time left while counting down, the total time before the delivery
        /// starts, and is left alone once the delivery is openable.
        /// </summary>
        public void RefreshSlotCard()
        {
            if (DeliveryInstance.TimerIsCountingDown)
            {
                _deliveryTimeText.text = _deliveryManager.GetReadableTimeRemainingStringForDelivery(DeliveryInstance);
            }
            else if (DeliveryInstance.IsOpenable == false)
            {
                _deliveryTimeText.text = _deliveryManager.GetTotalTimeForDelivery(DeliveryInstance);
            }

            // The contents panel is built once, on the first refresh, and later refreshes only
            // reload it for the current delivery ID.
            if (_contentsInfo == null)
            {
                _contentsInfo = _deliveryContentsInfoFactory.Create(DeliveryInstance.DeliveryID);
                // With worldPositionStays set to false the panel keeps its local layout under the
                // more-info face; z is then zeroed and the anchored position is set 15 units up.
                _contentsInfo.transform.SetParent(_moreInfo.transform, false);
                _contentsInfo.SetTextColor(ColourReference.GetColour(ColourEnum.BrownColourText));

                Vector3 newPosition = _contentsInfo.transform.localPosition;
                newPosition.z = 0;
                _contentsInfo.transform.localPosition = newPosition;
                (_contentsInfo.transform as RectTransform).anchoredPosition = Vector2.up * 15;
            }
            else
            {
                _contentsInfo.SetDeliverySlotFieldsForDeliveryID(DeliveryInstance.DeliveryID);
            }
            // The sprite at index 1 of the rarity's pair is used for both the card's basket image
            // and the arrived basket.
            Sprite basketImageSprite = _resourceManager.GetFrontAndBackSpritesFromBasketRarity(DeliveryInstance.DeliveryItemData.Rarity)[1];
            _basketCardImage.sprite = basketImageSprite;
            _basketArrived.sprite = basketImageSprite;

            _localizedBasketRarity.SetKeyAndUpdate(_resourceManager.GetLocalizationKeyFromBasketRarity(DeliveryInstance.DeliveryItemData.Rarity));
        }

        /// <summary>
        /// The cost covers the whole delivery time, rounded up: 3600 seconds is 60 minutes, and
        /// with 10 minutes per HC that is 6.
        /// </summary>
        private void ShowStartButtonWithOpenAndCost()
        {
            _instantOpenHolder.SetActive(false);
            if (_inventoryManager.GetPlayerLevel() >= HURRY_LEVEL_REQ)
            {
                _instantOpenHolder.SetActive(true);
                TimeSpan deliveryTimeSpan = TimeSpan.FromSeconds(DeliveryInstance.DeliveryItemData.Time);
                int totalHurryCost = Mathf.CeilToInt((float)deliveryTimeSpan.TotalMinutes / _dataManager.MiscConfigDB.Items[0].HurryValueInMinsOf1HC);
                _instantOpenCostText.text = totalHurryCost.ToString("n0");
            }
        }

        /// <summary>
        /// The checks run in a fixed order: the info face showing starts the countdown, an openable
        /// delivery is collected, a running timer tries to hurry, and anything else opens the info
        /// face at once with no flip.
        /// </summary>
        public void HandleInput()
        {
            if (_moreInfo.activeSelf)
            {
                StartDeliveryCountdown();
                return;
            }

            if (DeliveryInstance.IsOpenable)
            {
                CollectDelivery();
                return;
            }

            if (DeliveryInstance.TimerIsCountingDown)
            {
                TryToHurryDelivery();
                return;
            }

            _moreInfo.SetActive(true);
        }

        /// <summary>
        /// With no video available the tap does nothing; otherwise the slot marks itself as the one
        /// that asked before showing the video.
        /// </summary>
        public void HandleHurryVideoInput()
        {
            if (_videoPlayer.IsVideoAvailable)
            {
                _selectedHurryBasket = true;
                _videoPlayer.ShowVideo();
            }
        }

        /// <summary>
        /// Hurrying takes two taps: the first sets hurryConfirm and shows a 2.5 second tooltip, and
        /// a second tap inside that time pays and speeds up the delivery.
        /// </summary>
        public void TryToHurryDelivery()
        {
            if (hurryConfirm)
            {
                hurryConfirm = false;

                if (_hurryConfirmFloatyText != null)
                {
                    UnityEngine.Object.Destroy(_hurryConfirmFloatyText.gameObject);
                }

                // The cost uses the time left, rounded up and at least 1: 95 minutes at 10 minutes
                // per HC is 9.5, which becomes 10, and 30 seconds gives 0.05, which becomes 1.
                TimeSpan deliveryTimeSpan = TimeSpan.FromSeconds(_deliveryManager.GetTotalSecondsRemainingForDelivery(DeliveryInstance));
                int totalHurryCost = Mathf.CeilToInt((float)deliveryTimeSpan.TotalMinutes / _dataManager.MiscConfigDB.Items[0].HurryValueInMinsOf1HC);
                totalHurryCost = Mathf.Max(1, totalHurryCost);

                // Without enough HC nothing is spent and a prompt to buy more HC is shown; either
                // way the confirm state has already been cleared.
                if (_worldManager.GetInventory().HC >= totalHurryCost)
                {
                    _inventoryManager.ModifyCurrency(Enums.Currency.HC, -totalHurryCost);
                    _deliveryManager.SpeedUpDelivery(DeliveryInstance);
                }
                else
                {
                    _modalDialogueManager.CreatePurchaseMoreCurrencyPrompt(Enums.Currency.HC);
                }

                return;
            }


            hurryConfirm = true;
            float lifetime = 2.5f;
            _hurryConfirmFloatyText = _floatyTextFactory.Create("TOOLTIP_TAP_CONFIRM", _hurryButton.transform.position + new Vector3(0f, 0.5f, 0f), deathTimer: lifetime);

            // Clears the confirm flag once the tooltip's lifetime ends, so a later tap starts the
            // two-tap process again.
            StartCoroutine(WaitToRevertHurryStatus(lifetime));
        }

        private IEnumerator WaitToRevertHurryStatus(float duration)
        {
            yield return new WaitForSeconds(duration);

            hurryConfirm = false;
        }

        /// <summary>
        /// Clears any half-finished hurry confirm and tells the container about the flip first.
        /// StopAllCoroutines then also ends a shake loop, a flip in progress or a pending confirm
        /// reset before the new flip starts.
        /// </summary>
        public void ToggleMoreInfo()
        {
            hurryConfirm = false;
            _deliveryContainer.OnCardActivelyFlipped(this);
            StopAllCoroutines();
            StartCoroutine(FlipCard(!_moreInfo.activeSelf));
        }

        /// <summary>
        /// Claims only a delivery that is openable and no longer counting down, then drops this
        /// slot's reference to it.
        /// </summary>
        public void CollectDelivery()
        {
            if (DeliveryInstance.IsOpenable && !DeliveryInstance.TimerIsCountingDown)
            {
                _deliveryManager.ClaimEarnedDelivery(DeliveryInstance);

                DeliveryInstance = null;
            }
        }

        public void StartDeliveryCountdown()
        {
            // After the countdown starts, a video is requested if DeliveryManager reports a
            // video-hurryable delivery running, so the video hurry button can be offered.
            _deliveryManager.BeginEarnedDeliveryCountdown(DeliveryInstance);
            if (_deliveryManager.IsVideoHurryableDeliveryRunning())
            {
                _videoPlayer.RequestVideo();
            }
        }

        /// <summary>
        /// Only a delivery whose timer is counting down needs per-frame work; in every other state
        /// Update does nothing.
        /// </summary>
        void Update()
        {
            if (DeliveryInstance.TimerIsCountingDown)
            {
                RunDeliveryTimer();
                return;
            }
        }

        private void RunDeliveryTimer()
        {
            _deliveryCountingTimeText.text = _deliveryManager.GetReadableTimeRemainingStringForDelivery(DeliveryInstance);

            // At 10 seconds or less the HC hurry button and the on-its-way text are hidden and the
            // cost is no longer updated.
            if (_deliveryManager.GetTotalSecondsRemainingForDelivery(DeliveryInstance) <= 10)
            {
                _hurryRoot.SetActive(false);
                _onItsWayText.gameObject.SetActive(false);
                return;
            }

            TimeSpan deliveryTimeSpan = TimeSpan.FromSeconds(_deliveryManager.GetTotalSecondsRemainingForDelivery(DeliveryInstance));
            // The same rounded-up cost with a minimum of 1 as TryToHurryDelivery, worked out again
            // each frame so the button price drops as time runs down.
            int totalHurryCost = Mathf.CeilToInt((float)deliveryTimeSpan.TotalMinutes / _dataManager.MiscConfigDB.Items[0].HurryValueInMinsOf1HC);
            totalHurryCost = Mathf.Max(1, totalHurryCost);

            // The "n0" format shows the cost with group separators and no decimals.
            _hurryButtonText.text = totalHurryCost.ToString("n0");
        }

        /// <summary>
        /// Builds a slot through the Zenject factory, so it is injected, then assigns the delivery
        /// it shows.
        /// </summary>
        public class Factory : Factory<DeliverySlot>
        {
            public DeliverySlot Create(DeliveryInstance instance)
            {
                DeliverySlot deliverySlot = Create();
                deliverySlot.DeliveryInstance = instance;
                return deliverySlot;
            }
        }
    }
}
