/*
 * Drives the menu bar's delivery and shop buttons and slides the bar on and off screen.
 * Delivery-manager events and game start trigger a scan of earned deliveries that sets the
 * delivery button's state. Free-delivery and daily-currency events decide whether the shop button
 * shows its attention icon. Snapshot-mode events move the bar's parent rect offscreen when shown
 * and back when hidden, using short anchor tweens run as tasks.
 */
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Panel
{
    public class MenuBarPanel : UIBehaviour, IGameStartable
    {
        DeliveryManager _deliveryManager;
        WorldManager _worldManager;
        SnapshotModeUIController _snapshotModeUIController;
        FCMManager _fcmManager;

        DeliveryButtonDisplay _deliveryButton;
        ShopButtonDisplay _shopButton;

        /// <summary>
        /// Earned deliveries scanned by ApplyDeliveryInstanceModifiedFeedback; it fills the array
        /// when null and sets it back to null after each scan, so each call reads a fresh list.
        /// </summary>
        DeliveryInstance[] _lastDeliveryInstancesModified = null;

        /// <summary>
        /// The parent's RectTransform, so the tweens move the whole parent and not just this
        /// object.
        /// </summary>
        RectTransform _rootRect;
        /// <summary>
        /// Target while snapshot mode is shown; OnscreenPosition is restored when it hides.
        /// </summary>
        public Vector2 OffscreenPosition = new Vector2(0, -300f);
        public Vector2 OnscreenPosition = Vector2.zero;
        const float ANIMATION_DURATION = 0.3f;

        [Inject]
        public void Initialise(DeliveryManager deliveryManager, WorldManager worldManager, StartableManager startableManager, SnapshotModeUIController snapshotModeUIController, FCMManager fcmManager)
        {
            _deliveryManager = deliveryManager;
            _worldManager = worldManager;
            startableManager.RegisterForStartup(this);
            _snapshotModeUIController = snapshotModeUIController;
            _fcmManager = fcmManager;

            // Earned-delivery changes refresh the delivery button and shop icon, while
            // free-delivery changes only touch the shop icon.
            _deliveryManager.OnEarnedDeliveryStatusModified += ApplyDeliveryInstanceModifiedFeedback;
            _deliveryManager.OnEarnedDeliveryOpened += HandleDeliveryOpened;
            _deliveryManager.OnFreeDeliveryStatusModified += CheckAndUpdateShopIconForDeliveryStatus;
            _deliveryManager.OnFreeDeliveryOpened += HandleFreeDeliveryOpened;
            // Snapshot mode showing slides the bar out, and hiding slides it back in.
            _snapshotModeUIController.OnShown += ShiftDown;
            _snapshotModeUIController.OnHidden += ShiftUp;
            _fcmManager.OnCurrencyRewardStatusUpdated += HandleFCMCurrencyRewardStatusUpdated;
        }

        void Awake()
        {
            _deliveryButton = transform.SearchForNamedChild<DeliveryButtonDisplay>("DeliveryButton", false);
            _shopButton = transform.SearchForNamedChild<ShopButtonDisplay>("ShopButton", false);
            _rootRect = transform.parent.GetComponent<RectTransform>();
        }

        /// <summary>
        /// First refresh, once the startable manager reports that the game has started.
        /// </summary>
        public void GameStarted()
        {
            ApplyDeliveryInstanceModifiedFeedback();
        }

        void HandleNewDeliveryFeedback()
        {
            ApplyDeliveryInstanceModifiedFeedback();
        }

        /// <summary>
        /// Forces a delivery-button refresh through HandleHeartsModified with no receipt.
        /// </summary>
        public void RefreshDeliveryIcon()
        {
            HandleHeartsModified(null);
        }

        /// <summary>
        /// Picks the button state from a freshly fetched list. The first openable delivery shows
        /// Arrived at once, and an empty or all-null list shows QueueEmpty. If no delivery is
        /// counting down, the button shows StartOpening; otherwise it shows Running.
        /// </summary>
        void HandleHeartsModified(TransactionReceiptInstance receipt)
        {
            // As in ApplyDeliveryInstanceModifiedFeedback, null entries are skipped.
            DeliveryInstance[] newDeliveryInstancesModified = _worldManager.GetAllEarnedDeliveries().ToArray();

            bool someEarnedDelivery = false;
            // Starts true and is cleared by any delivery whose timer is counting down, so [idle]
            // gives StartOpening while [idle, counting] gives Running.
            bool anyHasEnoughProgress = true;
            bool allDeliveriesNull = true;
            foreach (DeliveryInstance newDeliveryInstance in newDeliveryInstancesModified)
            {
                if (newDeliveryInstance == null)
                    continue;
                allDeliveriesNull = false;
                if (newDeliveryInstance.IsOpenable)
                {
                    _deliveryButton.ShowDeliveryArrived();
                    return;
                }

                if (newDeliveryInstance.TimerIsCountingDown == true)
                {
                    someEarnedDelivery = true;
                    anyHasEnoughProgress = false;
                }
            }
            if (allDeliveriesNull)
            {
                _deliveryButton.ShowDeliveryQueueEmpty();
                return;
            }
            if (anyHasEnoughProgress)
            {
                _deliveryButton.ShowDeliveryStartOpening();
                return;
            }
            if (someEarnedDelivery)
            {
                _deliveryButton.ShowDeliveryRunning();
                return;
            }

            _deliveryButton.ShowDeliveryQueueEmpty();
        }

        public void HandleDeliveryOpened(object sender, DeliveryEventArgs e)
        {
            ApplyDeliveryInstanceModifiedFeedback();
        }

        public void HandleFreeDeliveryOpened(object sender, DeliveryEventArgs e)
        {
            CheckAndUpdateShopIconForDeliveryStatus();
        }

        /// <summary>
        /// Makes the same decision as HandleHeartsModified, but refreshes the shop icon first and
        /// reads through the cached array.
        /// </summary>
        void ApplyDeliveryInstanceModifiedFeedback()
        {
            if (_lastDeliveryInstancesModified == null)
            {
                _lastDeliveryInstancesModified = _worldManager.GetAllEarnedDeliveries().ToArray();
            }

            bool someEarnedDelivery = false;
            bool anyHasEnoughProgress = true;
            bool allDeliveriesNull = true;

            CheckAndUpdateShopIconForDeliveryStatus();

            foreach (DeliveryInstance newDeliveryInstance in _lastDeliveryInstancesModified)
            {
                if (newDeliveryInstance != null)
                {
                    allDeliveriesNull = false;
                    if (newDeliveryInstance.IsOpenable)
                    {
                        // Cleared before the early return too, so the next call fetches the list
                        // again.
                        _lastDeliveryInstancesModified = null;
                        _deliveryButton.ShowDeliveryArrived();
                        return;
                    }

                    if (newDeliveryInstance.TimerIsCountingDown == true)
                    {
                        someEarnedDelivery = true;
                        anyHasEnoughProgress = false;
                    }
                }
            }

            _lastDeliveryInstancesModified = null;

            if (allDeliveriesNull)
            {
                _deliveryButton.ShowDeliveryQueueEmpty();
                return;
            }
            if (anyHasEnoughProgress)
            {
                _deliveryButton.ShowDeliveryStartOpening();
                return;
            }
            if (someEarnedDelivery)
            {
                _deliveryButton.ShowDeliveryRunning();
                return;
            }

            _deliveryButton.ShowDeliveryQueueEmpty();
        }

        public void HandleFCMCurrencyRewardStatusUpdated(List<ItemInfoInstance> giftItems)
        {
            CheckAndUpdateShopIconForDeliveryStatus();
        }

        void CheckAndUpdateShopIconForDeliveryStatus()
        {
            bool freeDeliveriesAvailable = _deliveryManager.IsPlayerEligibleForFreeDeliveries;
            bool isDeliveryAvailable = _deliveryManager.FreeDeliveries.Any();
            bool isFriendRewardOrTimeGiftAvailable = _fcmManager.DailyCurrencyIsAvailable();

            // && binds tighter than ||, so the icon flickers when free deliveries exist and the
            // player is eligible, or when daily currency is available on its own.
            bool isShopIconFlickering = isDeliveryAvailable && freeDeliveriesAvailable || isFriendRewardOrTimeGiftAvailable;

            _shopButton.ShowDeliveryAttentionIcon(isShopIconFlickering);
        }

        void ShiftDown(object sender, System.EventArgs e)
        {
            // Starts AnimateOut as a task through UnityTaskManager.
            UnityTaskManager.Task.Create(AnimateOut(), true);
        }
        
        void ShiftUp(object sender, System.EventArgs e)
        {
            UnityTaskManager.Task.Create(AnimateIn(), true);
        }

        /// <summary>
        /// Tweens the parent to OnscreenPosition over 0.3 s and yields until the tween finishes.
        /// </summary>
        public override System.Collections.IEnumerator AnimateIn(UIMenuController controller = null)
        {
            Tween animation = _rootRect.DOAnchorPos(OnscreenPosition, ANIMATION_DURATION);
            yield return animation.WaitForCompletion();
        }

        /// <summary>
        /// Mirror of AnimateIn, moving to OffscreenPosition, which defaults to 300 units below.
        /// </summary>
        public override System.Collections.IEnumerator AnimateOut(UIMenuController controller = null)
        {
            Tween animation = _rootRect.DOAnchorPos(OffscreenPosition, ANIMATION_DURATION);
            yield return animation.WaitForCompletion();
        }
    }
}
