/*
 * Manages the delivery panel's grid of basket slots. Players who are not FCM get four slots and
 * FCM players get six. Two index-aligned arrays hold, at each index, a live DeliverySlot, a
 * placeholder, or nothing. Delivery manager events, FCM status changes and showing or hiding the
 * menu all lead into RefreshPanel. RefreshPanel matches the slots to the world's earned
 * deliveries, rebuilds placeholders for empty indices, moves baskets out of indices 4 and 5 for
 * non-FCM players, picks the layout, and ends in UpdateDeliverySlots, which sets every slot's view
 * from panel-wide counting-down and openable flags. AnimateIn and AnimateOut slide the panel
 * vertically for DeliveryController.
 */
using System;
using System.Collections;
using System.Linq;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Delivery
{
    public class DeliveryContainer : UIBehaviour
    {
        /// <summary>
        /// Local y positions that AnimateIn and AnimateOut tween the panel between.
        /// </summary>
        public float OnScreenPosition = 175;
        public float OffScreenPosition = -250;
        public float AnimationSpeed = 5;

        /// <summary>
        /// Indices 0 to 3 are open to every player and 4 and 5 only to FCM players; both arrays use
        /// the larger size so an index names the same slot whatever the status.
        /// </summary>
        private const int MAX_NUM_NON_FCM_SLOTS = 4;
        private const int MAX_NUM_SLOTS = 6;
        private AudioManager _audioManager;
        private DeliverySlotPlaceHolder.Factory _deliverySlotPlaceHolderFactory;
        private DeliverySlot.Factory _deliverySlotFactory;
        private DeliveryManager _deliveryManager;

        private Transform _deliverySlotHolder;
        private HappyHint _happyHint;
        private FCMManager _FCMManager;
        private WorldManager _worldManager;
        private VideoPlayer _videoPlayer;
        private DataManager _dataManager;
        private RectTransform _middleRowBar;

        /// <summary>
        /// Index-aligned with _deliverySlotPlaceHolders; the create and remove methods keep at most
        /// one of the two arrays occupied at any index.
        /// </summary>
        private DeliverySlot[] _deliverySlots =  new DeliverySlot[MAX_NUM_SLOTS];
        private DeliverySlotPlaceHolder[] _deliverySlotPlaceHolders = new DeliverySlotPlaceHolder[MAX_NUM_SLOTS];
        
        /// <summary>
        /// Falls back to four when no FCMManager was injected; CreateDeliverySlotPlaceHolder uses
        /// this limit to refuse indices the player cannot use.
        /// </summary>
        private int _maxSlots
        {
            get
            {
                if (_FCMManager != null)
                {
                    return _FCMManager.IsPlayerFCM() ? MAX_NUM_SLOTS : MAX_NUM_NON_FCM_SLOTS;
                }
                else
                {
                    return MAX_NUM_NON_FCM_SLOTS;
                }

            }
        }

        private Image _bottomRowBar;
        private GridLayoutGroup _slotHolder;
        private Text _titleText;

        /// <summary>
        /// The placeholder currently showing the free-video offer, kept so UpdateDeliverySlots can
        /// switch it off before deciding again.
        /// </summary>
        private DeliverySlotPlaceHolder _currentVideoBonus;

        /// <summary>
        /// Called by Zenject with the dependencies; the UI references looked up here are what Start
        /// and the layout methods rely on.
        /// </summary>
        [Inject]
        public void Initialise(AudioManager audioManager, DeliverySlot.Factory deliverySlotFactory, DeliverySlotPlaceHolder.Factory deliverySlotPlaceHolderFactory,
            DeliveryManager deliveryManager, FCMManager fcmManager, WorldManager worldManager, VideoPlayer videoPlayer, DataManager dataManager)
        {
            _audioManager = audioManager;
            _deliverySlotFactory = deliverySlotFactory;
            _deliverySlotPlaceHolderFactory = deliverySlotPlaceHolderFactory;
            _deliveryManager = deliveryManager;
            _FCMManager = fcmManager;
            _worldManager = worldManager;
            _videoPlayer = videoPlayer;
            _dataManager = dataManager;
            GetReferences();
            _deliveryManager.OnEarnedDeliveryOpened += _deliveryManager_OnEarnedDeliveryOpened;
            // Both delivery manager subscriptions are removed in OnDestroy.
            _deliveryManager.OnEarnedDeliveryStatusModified += _deliveryManager_OnEarnedDeliveryStatusModified; ;
            _videoPlayer.OnAvailable += _videoPlayer_OnVideoAvailable;
        }

        private void _deliveryManager_OnEarnedDeliveryOpened(object sender, DeliveryEventArgs e)
        {
            RefreshPanel();
        }


        private void _deliveryManager_OnEarnedDeliveryStatusModified()
        {
            RefreshPanel();
        }

        /// <summary>
        /// Only a visible panel updates at once; a hidden one picks up the video state when
        /// ShowMenu runs RefreshPanel, which ends in UpdateDeliverySlots.
        /// </summary>
        private void _videoPlayer_OnVideoAvailable(object sender, EventArgs e)
        {
            if (IsActive)
            {
                UpdateDeliverySlots();
            }
        }

        /// <summary>
        /// The FCM status subscription is made here rather than in Initialise; OnDestroy removes it
        /// along with the others.
        /// </summary>
        void Start()
        {
            SetTextColours();
            _FCMManager.OnFCMStatusChanged += OnFCMStatusChanged;
        }

        void OnDestroy()
        {
            _deliveryManager.OnEarnedDeliveryOpened -= _deliveryManager_OnEarnedDeliveryOpened;
            _deliveryManager.OnEarnedDeliveryStatusModified -= _deliveryManager_OnEarnedDeliveryStatusModified;
            _FCMManager.OnFCMStatusChanged -= OnFCMStatusChanged;

            _videoPlayer.OnAvailable -= _videoPlayer_OnVideoAvailable;
        }


        // Connect the references to the UI elements of the delivery menu
        private void GetReferences()
        {
            _titleText = transform.SearchForNamedChild<Text>("BGandFraming/Title/TitleText", false);
            _happyHint = transform.SearchForNamedChild<HappyHint>("HappyHint", false);
            _middleRowBar = transform.SearchForNamedChild<RectTransform>("BGandFraming/RackMiddleBar", false);
            _bottomRowBar = transform.SearchForNamedChild<Image>("BGandFraming/RackBottomBar", false);
            _slotHolder = transform.SearchForNamedChild<GridLayoutGroup>("DeliverySlots/SlotHolder", false);
        }

        private void SetTextColours()
        {
            _titleText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
        }

        /// <summary>
        /// Uses a smaller row gap than SetToNonFCMView (110 against 215), moves the middle bar and
        /// shows the bottom bar; RefreshPanel always applies the non-FCM layout first and this one
        /// on top when needed.
        /// </summary>
        private void SetToFCMView()
        {
            _happyHint.gameObject.SetActive(false);
            _slotHolder.spacing = new Vector2(0, 110);
            _middleRowBar.anchoredPosition = new Vector2(0, -492);
            _bottomRowBar.gameObject.SetActive(true);
		}
        
        private void SetToNonFCMView()
        {
            _slotHolder.spacing = new Vector2(0, 215);
            _middleRowBar.anchoredPosition = new Vector2(0, -598);
            _bottomRowBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Skips indices outside the array, at or above the player's limit, or already holding a
        /// slot or placeholder. The factory receives the one-based slot number, so index 0 becomes
        /// slot 1, and SetSiblingIndex puts it at its grid position under the holder found by
        /// RefreshPanel.
        /// </summary>
        public void CreateDeliverySlotPlaceHolder(int slotIndex)
        {
            if (slotIndex >= _deliverySlotPlaceHolders.Length || slotIndex < 0)
            {
                return;
            }

            if (slotIndex >= _maxSlots)
            {
                return;
            }

            if (_deliverySlotPlaceHolders[slotIndex] != null || _deliverySlots[slotIndex] != null)
            {
                return;
            }

            _deliverySlotPlaceHolders[slotIndex] = _deliverySlotPlaceHolderFactory.Create(slotIndex+1);
            _deliverySlotPlaceHolders[slotIndex].transform.SetParent(_deliverySlotHolder, false);
            _deliverySlotPlaceHolders[slotIndex].transform.SetSiblingIndex(slotIndex);
            _deliverySlotPlaceHolders[slotIndex].transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Places the basket at the instance's own SlotIndex without checking the FCM limit, so a
        /// basket at index 4 or 5 still appears for a non-FCM player until
        /// TryShuffleDownExcessBaskets moves it. Instances with no item data, an out-of-range index
        /// or an occupied index are skipped, and a placeholder at the index is destroyed first.
        /// </summary>
        public void CreateDeliverySlot(DeliveryInstance deliveryInstance)
        {
            if (deliveryInstance.DeliveryItemData == null)
            {
                Debug.Log("Trying to create delivery slot with no data");
                return;
            }

            var calculatedIndex = deliveryInstance.SlotIndex;

            if (calculatedIndex >= _deliverySlots.Length || calculatedIndex < 0)
            {
                return;
            }

            if (_deliverySlots[calculatedIndex] != null)
            {
                return;
            }

            if (_deliverySlotPlaceHolders[calculatedIndex] != null)
            {
                Destroy(_deliverySlotPlaceHolders[calculatedIndex].gameObject);
            }
            _deliverySlotPlaceHolders[calculatedIndex] = null;

            _deliverySlots[calculatedIndex] = _deliverySlotFactory.Create(deliveryInstance);
            _deliverySlots[calculatedIndex].transform.SetParent(_deliverySlotHolder, false);
            _deliverySlots[calculatedIndex].transform.SetSiblingIndex(calculatedIndex);
            _deliverySlots[calculatedIndex].transform.localScale = Vector3.one;
            deliveryInstance.SlotIndex = calculatedIndex;
        }

        /// <summary>
        /// A placeholder then takes the freed index: always for 0 to 3, and for 4 or 5 only when
        /// the player is FCM, so a non-FCM player's emptied upper slot stays blank.
        /// </summary>
        public void RemoveDeliverySlot(int slotIndex)
        {
            if (slotIndex >= _deliverySlots.Length || slotIndex < 0)
            {
                return;
            }

            if (_deliverySlots[slotIndex] == null)
            {
                return;
            }
            
            Destroy(_deliverySlots[slotIndex].gameObject);
            _deliverySlots[slotIndex] = null;
            
            if (slotIndex >= MAX_NUM_NON_FCM_SLOTS)
            {
                if (_FCMManager.IsPlayerFCM())
                {
                    CreateDeliverySlotPlaceHolder(slotIndex);
                }
            }
            else
            {
                CreateDeliverySlotPlaceHolder(slotIndex);
            }
        }

        /// <summary>
        /// Unity's Destroy is deferred to the end of the frame, but the array entry is cleared at
        /// once so later checks treat the index as empty.
        /// </summary>
        public void RemovePlaceholder(int index)
        {
            if (index >= _deliverySlotPlaceHolders.Length || index < 0)
            {
                return;
            }

            if (_deliverySlotPlaceHolders[index] != null)
            {
                Destroy(_deliverySlotPlaceHolders[index].gameObject);
                _deliverySlotPlaceHolders[index] = null;
            }
        }

        /// <summary>
        /// Example for a non-FCM player with baskets at indices 1 and 5: both are created,
        /// placeholders go to 0, 2 and 3, and the basket at 5 moves to the index the manager
        /// offers; if it stays at 5, DeliveryIsInFCMSlot still selects the FCM layout.
        /// </summary>
        public override void RefreshPanel()
        {
            base.RefreshPanel();
            // Looked up on every refresh, before anything below is parented to it.
            _deliverySlotHolder = transform.SearchForNamedChild("DeliverySlots/SlotHolder", false);
            
            var earnedDeliveries = _worldManager.GetAllEarnedDeliveries().ToList();

            // Removes slots whose delivery instance is no longer among the earned deliveries.
            for (int i = 0; i < _deliverySlots.Length; i++)
            {
                if (_deliverySlots[i] != null)
                {
                    if (!earnedDeliveries.Contains(_deliverySlots[i].DeliveryInstance))
                    {
                        RemoveDeliverySlot(i);
                    }
                }
            }
        
            // CreateDeliverySlot skips indices that already hold a slot, so existing baskets are
            // kept rather than rebuilt.
            foreach (var deliveryInstance in earnedDeliveries)
            {
                CreateDeliverySlot(deliveryInstance);
            }

            // All placeholders are cleared, including any that RemoveDeliverySlot just added, then
            // recreated for empty indices below the current limit. A change from six slots to four
            // therefore also drops the placeholders at 4 and 5.
            for (int k = 0; k < _deliverySlotPlaceHolders.Length; k++)
            {
                RemovePlaceholder(k);
            }

            var maxSlots = _FCMManager.IsPlayerFCM() ? MAX_NUM_SLOTS : MAX_NUM_NON_FCM_SLOTS;
            for (int j = 0; j < maxSlots; j++)
            {
                CreateDeliverySlotPlaceHolder(j);
            }

            if (!_FCMManager.IsPlayerFCM())
            {
                TryShuffleDownExcessBaskets();
            }

            // Runs after all creation and shuffling so every child ends at the sibling position of
            // its index.
            OrderSlots();
            SetToNonFCMView();
            if (_FCMManager.IsPlayerFCM() || DeliveryIsInFCMSlot())
            {
                SetToFCMView();
            }

            // UpdateDeliverySlots later reads IsVideoAvailable to decide on the free-video offer.
            if (_deliveryManager.IsVideoHurryableDeliveryRunning() || _deliveryManager.IsReadyForFreeVideoDelivery())
            {
                _videoPlayer.RequestVideo();
            }

            UpdateDeliverySlots();
        }

        // Orders the delivery slots and the placeholders to make sure they appear in the correct order
        private void OrderSlots()
        {
            // Slots are placed first and placeholders second; since each index holds at most one
            // of the two, the passes never compete for a position.
            for (int i = 0; i < _deliverySlots.Length; i++)
            {
                if (_deliverySlots[i] != null)
                {
                    _deliverySlots[i].transform.SetSiblingIndex(i);
                }
            }

            for (int i = 0; i < _deliverySlotPlaceHolders.Length; i++)
            {
                if (_deliverySlotPlaceHolders[i] != null)
                {
                    _deliverySlotPlaceHolders[i].transform.SetSiblingIndex(i);
                }
            }
        }

        // Refreshes the randomised hint
        public void UpdateHappyHint()
        {
            // Random.Range with int arguments excludes the upper bound, so the pick stays inside
            // the array and every hint value can be chosen.
            var happies = (HappyHintEnum[])Enum.GetValues(typeof(HappyHintEnum));
            var randomHappy = happies[UnityEngine.Random.Range(0,happies.Length)];
            _happyHint.SetHintType(randomHappy);
        }

        /// <summary>
        /// Resets to the off-screen y so the slide always runs the full distance, then waits the
        /// tween's 0.5 seconds so a caller yielding on it resumes after the slide.
        /// </summary>
        public IEnumerator AnimateIn()
        {
            _audioManager.PlaySFX(AudioEvent.SlideInLong);
            transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);
            transform.DOLocalMove(new Vector2(transform.localPosition.x,OnScreenPosition), 0.5f).SetEase(Ease.OutCirc);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Refreshes first so the slots are current while sliding out. It ends by calling
        /// DeliveryController.Hide, which runs the base HideMenu directly, because the controller's
        /// HideMenu would start this animation again.
        /// </summary>
        public IEnumerator AnimateOut(DeliveryController deliveryController)
        {
            RefreshPanel();
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), 0.5f).SetEase(Ease.InCirc);
            yield return new WaitForSeconds(0.5f);
            deliveryController.Hide();
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
            RefreshPanel();
            
            if (_deliveryManager.IsVideoHurryableDeliveryRunning())
            {
                _videoPlayer.RequestVideo();
            }
        }

        public override void HideMenu()
        {
            base.HideMenu();
        }

        /// <summary>
        /// True when any basket sits at index 4 or 5, which keeps the FCM layout for that basket
        /// even for a player who is not FCM.
        /// </summary>
        private bool DeliveryIsInFCMSlot()
        {
            for (var i=0;i<_deliverySlots.Length;i++)
            {
                if (_deliverySlots[i] != null)
                {
                    if (i >= MAX_NUM_NON_FCM_SLOTS)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns -1 when the slot is not in the array; a null argument matches the first empty
        /// index.
        /// </summary>
        public int GetIndexOfDeliverySlot(DeliverySlot slot)
        {
            return _deliverySlots.ToList().IndexOf(slot);
        }

        public void OnFCMStatusChanged(FCMState state)
        {
            RefreshPanel();
        }

        /// <summary>
        /// Every other slot runs FlipCard(false) on its own coroutine, leaving only cardFlipped
        /// untouched.
        /// </summary>
        public void OnCardActivelyFlipped(DeliverySlot cardFlipped)
        {
            foreach (var slot in _deliverySlots)
            {
                if (slot != null && slot != cardFlipped)
                {
                    slot.StartCoroutine(slot.FlipCard(false));
                }
            }
        }

        // Refresh the states of the delivery slot based on their current delivery instance state
        private void UpdateDeliverySlots()
        {
            // The first pass gathers whether any slot is counting down or openable, and the second
            // picks each view from those panel-wide flags. Example: A counting down, B openable
            // and C neither gives A counting-down, B openable and C instant-open; with no
            // countdown, B is openable and C default.
            bool anySlotsCountingDown = false;
            bool anySlotsOpenable = false;

            // The previous offer is switched off first, so it disappears once a basket exists or
            // the video is gone.
            if (_currentVideoBonus != null)
            {
                _currentVideoBonus.SetVideoBonusActive(false);
                _currentVideoBonus.SetCallbackRef(null);
            }

            if (_deliverySlots.Where((i) => i != null).Any())
            {
                foreach (var slot in _deliverySlots)
                {
                    if (slot == null)
                    {
                        continue;
                    }

                    if (slot.DeliveryInstance.TimerIsCountingDown) anySlotsCountingDown = true;
                    if (slot.DeliveryInstance.IsOpenable) anySlotsOpenable = true;
                }

                foreach (var slot in _deliverySlots)
                {
                    if (slot == null)
                    {
                        continue;
                    }

                    var slotInstance = slot.DeliveryInstance;
                    if (anySlotsCountingDown)
                    {
                        if (slotInstance.TimerIsCountingDown)
                        {
                            slot.SetToCountingDownView();
                        }
                        else if (slotInstance.IsOpenable)
                        {
                            slot.SetToOpenableView();
                        }
                        else
                        {
                            slot.SetToInstantOpenView();
                        }
                    }
                    else if (anySlotsOpenable)
                    {
                        if (slotInstance.IsOpenable)
                        {
                            slot.SetToOpenableView();
                        }
                        else
                        {
                            slot.SetToDefaultView();
                        }
                    }
                    else
                    {
                        slot.SetToDefaultView();
                    }

                    slot.RefreshSlotCard();
                }
            }
            else
            {
                // With no baskets at all, the first placeholder (index 0) offers a free basket
                // when a video is available and the player's level meets the configured
                // requirement. Its button calls DeliveryManager.WatchVideoForFreeBasket.
                if (_videoPlayer.IsVideoAvailable && _worldManager.GetInventory().Level >= _dataManager.MiscConfigData.VideoBasketLevelRequirement)
                {
                    _currentVideoBonus = _deliverySlotPlaceHolders.First();
                    _currentVideoBonus.SetVideoBonusActive(true);
                    _currentVideoBonus.SetCallbackRef(new DeliveryVideoBonus.WatchButtonCallback(_deliveryManager.WatchVideoForFreeBasket));
                }
            }
        }

        // Moves a basket in a previously FCM only slot to a non-FCM slot to make sure non-FCM players can still
        // interact with their basket after subscription has lapsed
        private void TryShuffleDownExcessBaskets()
        {
            // Checks indices 4 and 5 in order. For an index from 0 to 5 returned by the manager,
            // the instance is re-indexed, the old slot is destroyed without a placeholder because
            // the player is not FCM, and the basket is recreated at the new index; otherwise it
            // stays put under the FCM layout.
            for (var i=4;i<6;i++)
            {
                if (_deliverySlots[i] != null)
                {
                    var instance = _deliverySlots[i].DeliveryInstance;

                    var availableIndex = _deliveryManager.GetSlotForNewDelivery();

                    if (availableIndex >= 0 && availableIndex < 6)
                    {
                        instance.SlotIndex = availableIndex;
                        RemoveDeliverySlot(i);
                        CreateDeliverySlot(instance);
                    }        
                }
            }
        }
    }
}
