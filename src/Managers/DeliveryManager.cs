/*
 * Runs the two kinds of food-pack deliveries. Free ones build up over time, and earned ones sit in
 * numbered slots and become openable once a countdown ends. The delivery lists and tracker state
 * live in WorldManager, and this manager reads them through properties on each access. Tick adds
 * any free deliveries whose interval has passed and marks earned deliveries openable when their
 * timers run out. Earned contents come first from a burnt-in queue and then from a weighted pool
 * that shrinks with each draw. Claiming a delivery removes it from the world, awards its contents
 * and fills DeliveryRewardCards for the opening view; Zenject must call Initialise first, and
 * DeliveryInitialization re-links item data after a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Runaway.Extensions;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.UI.Delivery;
using CatCafe.UI.Panel;

using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// This manager handles all aspects of delivery of free/paid food packs
    /// </summary>
    public class DeliveryManager : ITickable
    {
        #region Events
        /// <summary>
        /// Raised after an earned delivery's contents are awarded, and only when the caller asks
        /// for the animation; the args carry DeliveryType.Normal.
        /// </summary>
        public event EventHandler<DeliveryEventArgs> OnEarnedDeliveryOpened;
        /// <summary>
        /// Raised after every free delivery's contents are awarded; the args carry
        /// DeliveryType.Free.
        /// </summary>
        public event EventHandler<DeliveryEventArgs> OnFreeDeliveryOpened;

        public delegate void OnEarnedDeliveryStatusModifiedHandler();
        /// <summary>
        /// Raised when an earned delivery is added, started, sped up or becomes openable.
        /// Initialise subscribes HandleEarnedDeliveryStatusModified, so every raise also re-links
        /// any missing item data.
        /// </summary>
        public event OnEarnedDeliveryStatusModifiedHandler OnEarnedDeliveryStatusModified;

        public delegate void OnFreeDeliveryStatusModifiedHandler();
        /// <summary>
        /// Raised when a free delivery is added or claimed.
        /// </summary>
        public event OnFreeDeliveryStatusModifiedHandler OnFreeDeliveryStatusModified;
        #endregion
        #region Properties
        /// <summary>
        /// These caps are public mutable fields, not constants, so other code can change them at
        /// runtime; the FCM pair applies when FCMManager reports the player as FCM.
        /// </summary>
        public int MAX_NUM_FREE_DELIVERIES_DEFAULT = 2;
        public int MAX_NUM_FREE_DELIVERIES_FCM = 3;
        /// <summary>
        /// The larger of the two caps whatever the player's state; with the default values 2 and 3
        /// this is 3.
        /// </summary>
        public int MAX_POSSIBLE_FREE_DELIVERIES { get { return Mathf.Max(MAX_NUM_FREE_DELIVERIES_DEFAULT, MAX_NUM_FREE_DELIVERIES_FCM); } }
        /// <summary>
        /// Asks FCMManager on every read, so the cap can change between calls, for example between
        /// a Tick check and a later claim.
        /// </summary>
        public int CURRENT_MAX_NUM_FREE_DELIVERIES { get { return (_FCMManager.IsPlayerFCM()) ? MAX_NUM_FREE_DELIVERIES_FCM : MAX_NUM_FREE_DELIVERIES_DEFAULT; } }

        public int MAX_NUM_EARNED_DELIVERIES_DEFAULT = 4;
        public int MAX_NUM_EARNED_DELIVERIES_FCM = 6;
        /// <summary>
        /// With the default values 4 and 6 this is 6.
        /// </summary>
        public int MAX_POSSIBLE_EARNED_DELIVERIES { get { return Mathf.Max(MAX_NUM_EARNED_DELIVERIES_FCM, MAX_NUM_EARNED_DELIVERIES_DEFAULT); } }
        /// <summary>
        /// Also sets the range of slot indices that GetSlotForNewDelivery hands out, 0 up to this
        /// value minus one.
        /// </summary>
        public int CURRENT_MAX_NUM_EARNED_DELIVERIES { get { return (_FCMManager.IsPlayerFCM()) ? MAX_NUM_EARNED_DELIVERIES_FCM : MAX_NUM_EARNED_DELIVERIES_DEFAULT; } }

        /// <summary>
        /// Both pools are the earned tracker's own lists, so clearing or editing them changes
        /// tracker state directly; they follow whichever tracker _earnedDeliveryTracker currently
        /// points at.
        /// </summary>
        private List<PooledEarnedDeliveryInstance> _earnedDeliveryPool { get { return _earnedDeliveryTracker.EarnedDeliveryPool; } }
        private List<PooledEarnedDeliveryInstance> _burntInDeliveryPool { get { return _earnedDeliveryTracker.BurntInDeliveryPool; } }


        /// <summary>
        /// Both lists are fetched from WorldManager on every access and are not cached in this
        /// class.
        /// </summary>
        public List<DeliveryInstance> EarnedDeliveries { get { return _worldManager.GetAllEarnedDeliveries(); } }
        public List<DeliveryInstance> FreeDeliveries { get { return _worldManager.GetAllFreeDeliveries(); } }
        /// <summary>
        /// Returns null when there are no earned deliveries, and otherwise the final entry in
        /// WorldManager's list.
        /// </summary>
        public DeliveryInstance LastEarnedDelivery
        {
            get
            {
                if( EarnedDeliveries.Any() )
                {
                    return EarnedDeliveries.Last();
                }

                return null;
            }
        }

        /// <summary>
        /// Set by AwardDeliveryContents to the rarity of the delivery most recently opened.
        /// </summary>
        public int LastDeliveryRarity;

        /// <summary>
        /// Cleared and refilled on every award, so it only ever holds the cards of the last opened
        /// delivery; any event-currency card goes at index 0.
        /// </summary>
        public List<DeliveryRewardBase> DeliveryRewardCards = new List<DeliveryRewardBase>();

        #endregion

        #region Manager references
        private WorldManager _worldManager;
        private DataManager _dataManager;
        private TimeManager _timeManager;
        private InventoryManager _inventoryManager;
        private ModalDialogueManager _modalDialogueManager;
        private StatisticsManager _statsManager;
        private ItemManager _itemManager;
        private IGEventManager _igEventManager;
        private MenuManager _menuManager;
        private FCMManager _FCMManager;
        private StatusPanel _statusPanel;
        private VideoPlayer _videoPlayer;
        private LocalizationManager _localizationManager;
        private PushNotificationManager _pushNotificationManager;
        #endregion

        #region Tracked variables
        //How long player must to wait for next delivery.
        public const int HOURS_BETWEEN_FREE_DELIVERIES = 3;

        /// <summary>
        /// Both trackers are fetched during injection; DeliveryInitialization fetches the earned
        /// one again.
        /// </summary>
        private FreeDeliveryTrackerInstance _freeDeliveryTracker;
        private EarnedDeliveryTrackerInstance _earnedDeliveryTracker;
        #endregion

        private const string VIDEO_ERROR_TITLE_LOCALISATION_KEY = "SHOP_ERROR_TITLE";
        /// <summary>
        /// Only Interrupted and Error have description keys here; the failure branch of
        /// _videoPlayer_OnFinish looks up the result in this table.
        /// </summary>
        private static readonly Dictionary<VideoResult, string> VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS = new Dictionary<VideoResult, string>()
        {
            { VideoResult.Interrupted, "VIDEO_INTERRUPTED_DESCRIPTION" },
            { VideoResult.Error, "VIDEO_ERROR_DESCRIPTION" }
        };

        /// <summary>
        /// Passed to VideoPlayer.ShowVideo and checked in _videoPlayer_OnFinish, so this manager
        /// reacts only to videos it started.
        /// </summary>
        private const string FREE_DELIVERY_VIDEO_TAG = "FREE_DELIVERY_VIDEO_TAG";

        /// <summary>
        /// Zenject calls this after construction. It stores the references and fetches the trackers
        /// before subscribing any handlers, because those handlers read the trackers.
        /// </summary>
        [Inject]
        void Initialise(WorldManager worldManager
            , DataManager dataManager
            , TimeManager timeManager
            , InventoryManager inventoryManager
            , ModalDialogueManager modalDialogueManager
            , StatisticsManager statsManager
            , ItemManager itemManager
            , IGEventManager igEventManager
            , LocalizationManager localizationManager
            , MenuManager menuManager
            , FCMManager fcmManager
            , StatusPanel statusPanel
            , VideoPlayer videoPlayer
            , PushNotificationManager pushNotificationManager)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _timeManager = timeManager;
            _inventoryManager = inventoryManager;
            _modalDialogueManager = modalDialogueManager;
            _statsManager = statsManager;
            _itemManager = itemManager;
            _igEventManager = igEventManager;
            _menuManager = menuManager;
            _FCMManager = fcmManager;
            _statusPanel = statusPanel;
            _videoPlayer = videoPlayer;
            _localizationManager = localizationManager;
            _pushNotificationManager = pushNotificationManager;

            // Both trackers must be set before any other method here runs, since the pools and the
            // free-delivery timing read from them.
            _freeDeliveryTracker = _worldManager.GetFreeDeliveryTrackerInstance();
            _earnedDeliveryTracker = _worldManager.GetEarnedDeliveryTrackerInstance();

            _igEventManager.OnEventFinished += HandleIGEventFinished;

            // This class subscribes its own handlers, so the null checks made before each raise
            // always pass once Initialise has run.
            OnEarnedDeliveryStatusModified += HandleEarnedDeliveryStatusModified;
            OnFreeDeliveryStatusModified += HandleFreeDeliveryStatusModified;

            // The video player raises OnFinish for every video, so tag filtering happens in the
            // handler.
            _videoPlayer.OnFinish += _videoPlayer_OnFinish;
        }

        /// <summary>
        /// On a rewarded finish it adds one earned delivery of rarity 2 to the lowest free slot,
        /// unless the earned cap is reached. On any other finish it asks for another video and
        /// shows a localised alert.
        /// </summary>
        private void _videoPlayer_OnFinish( object sender, VideoEventArgs e )
        {
            if( e.Tag != FREE_DELIVERY_VIDEO_TAG )
            {
                return;
            }

            if( e.ShouldGiveReward )
            {
                // Checked before the slot lookup because GetSlotForNewDelivery returns -1 when
                // every slot is taken.
                if( EarnedDeliveryLimitReached() )
                {
                    Debug.Log( "Deliveries full, no room to add a new one!" );
                    return;
                }

                // The data is drawn straight from Normal-type entries of rarity 2, which skips the
                // burnt-in queue and the weighted pool, so no pool quantity is used up.
                DeliveryInstance deliveryInstance = new DeliveryInstance( GetDataForRandomDeliveryOfRarity( 2 ), GetSlotForNewDelivery() );
                AddEarnedDelivery( deliveryInstance );
            }
            else
            {
                // Another video is requested before the alert, so one can be loading while the
                // player reads the error.
                _videoPlayer.RequestVideo();

                string title = _localizationManager.GetString( VIDEO_ERROR_TITLE_LOCALISATION_KEY );
                // The localised title and description are looked up from the result before the
                // dialogue is built.
                string description = _localizationManager.GetString( VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS[ e.Result ] );

                _modalDialogueManager.CreateAlertDialogue( title, description );
            }
        }

        /// <summary>
        /// Call this function when the player has progressed far enough that they deserve an Earned basket for virtue points
        /// </summary>
        public void DeliveryInitialization()
        {
            //This is in place to prevent earned deliveries to sometimes be lost. The SaveWorld was ironically happening before the EarnedDeliveries were loaded.
            _earnedDeliveryTracker = _worldManager.GetEarnedDeliveryTrackerInstance();

            // Saved deliveries carry only DeliveryID, so DeliveryItemData is looked up again for
            // every earned and free delivery. Timers, contents and rarity all read that data
            // later.
            foreach (DeliveryInstance d in EarnedDeliveries)
            {
                d.DeliveryItemData = _dataManager.DeliveryItemsDB.GetByID(d.DeliveryID);
            }

            foreach (DeliveryInstance d in FreeDeliveries)
            {
                d.DeliveryItemData = _dataManager.DeliveryItemsDB.GetByID(d.DeliveryID);
            }

            // Runs once per save. It queues every Burnt-type entry in database order, keyed by its
            // PackID, ahead of the weighted earned pool.
            if (_earnedDeliveryTracker.firstTimeDeliverySetup)
            {
                foreach (DeliveryItemData burnt in _dataManager.DeliveryItemsDB.Items.Where(i => i.DeliveryType == DeliveryType.Burnt).ToArray())
                {
                    _earnedDeliveryTracker.BurntInDeliveryPool.Add(new PooledEarnedDeliveryInstance(burnt.PackID));
                }

                // The flag is cleared so that later loads do not queue the burnt entries a second
                // time.
                _earnedDeliveryTracker.firstTimeDeliverySetup = false;
            }

            //Deliveries placed into the same slot get moved to free slots
            if (ShouldRearrangeDeliveries())
            {
                RearrangeBadlyPlacedDeliveries();
            }
        }

        /// <summary>
        /// Generates an earned delivery that the player will obtain randomly
        /// </summary>
        public void GetNewEarnedDelivery()
        {
            // No cap check is made here; when every slot is full, GetSlotForNewDelivery returns -1
            // and that value becomes the slot.
            DeliveryInstance deliveryInstance = new DeliveryInstance(GetDataForRandomEarnedDelivery(), GetSlotForNewDelivery());

            AddEarnedDelivery(deliveryInstance);
        }

        /// <summary>
        /// Adds a specific earned delivery to the queue (Acquired through quests/chests/shop)
        /// </summary>
        public void AddEarnedDelivery(DeliveryInstance delivery)
        {
            // NumDeliveries counts every earned delivery ever added; it is not decreased when one
            // is claimed.
            _earnedDeliveryTracker.NumDeliveries++;
            _worldManager.AddEarnedDelivery(delivery);

            if( OnEarnedDeliveryStatusModified != null )
            {
                OnEarnedDeliveryStatusModified.Invoke();
            }
        }

        /// <summary>
        /// Adds a free delivery to the queue
        /// </summary>
        public void AddFreeDelivery(DeliveryInstance delivery)
        {
            _worldManager.AddFreeDelivery(delivery);
            // Stamps the arrival time with now, so the next free delivery is measured from this
            // moment rather than from when it was due.
            _freeDeliveryTracker.LastDeliveryArrivedTime = _timeManager.GetTime();

            if( OnFreeDeliveryStatusModified != null )
            {
                OnFreeDeliveryStatusModified.Invoke();
            }
        }

        /// <summary>
        /// Check to see if we have any instant basket deliveries queued and returns it if we do, otherwise grabs a random one
        /// </summary>
        private DeliveryItemData GetDataForRandomEarnedDelivery()
        {
            // The burnt-in queue is drained completely before any weighted draw happens.
            DeliveryItemData deliveryItemData;

            deliveryItemData = TryToGetNextBurntInDelivery();

            if (deliveryItemData != null)
            {
                return deliveryItemData;
            }

            deliveryItemData = GetRandomNonBurntEarnedDelivery();

            return deliveryItemData;
        }

        private DeliveryItemData GetDataForRandomDeliveryOfRarity(int rarity)
        {
            // Random.Range with ints excludes the upper bound, so with 3 matching entries the
            // index is 0, 1 or 2.
            List<DeliveryItemData> data = _dataManager.DeliveryItemsDB.Items.Where(i => i.DeliveryType == DeliveryType.Normal && i.Rarity == rarity).ToList();

            return data[UnityEngine.Random.Range(0, data.Count)];
        }

        private DeliveryItemData TryToGetNextBurntInDelivery()
        {
            if (_earnedDeliveryTracker.BurntInDeliveryPool.Any())
            {
                // Takes the first queued entry, lowers its quantity through
                // StripEarnedDeliveryFromPool and looks up the data by that ID.
                string burntInDeliveryID = _earnedDeliveryTracker.BurntInDeliveryPool[0].DeliveryID;
                StripEarnedDeliveryFromPool(burntInDeliveryID, _burntInDeliveryPool);
                return _dataManager.DeliveryItemsDB.Items.Where(i => i.ID == burntInDeliveryID).FirstOrDefault();
            }
            return null;
        }

        private DeliveryItemData GetRandomNonBurntEarnedDelivery()
        {
            // The target version is read from the first MiscConfig row.
            int _configVersionToRedistribute = _dataManager.MiscConfigDB.Items[0].DeliveryVersionNumber;

            // The pool is rebuilt when the config version differs from the one stored on the
            // tracker, or when the pool is empty. Storing the version afterwards keeps the rebuild
            // from repeating on every draw.
            if (_earnedDeliveryTracker.DeliveryVersionNumber != _configVersionToRedistribute || !_worldManager.GetEarnedDeliveryTrackerInstance().EarnedDeliveryPool.Any())
            {
                RemakeEarnedDeliveryPool();
                _earnedDeliveryTracker.DeliveryVersionNumber = _configVersionToRedistribute;
            }

            // The total weight is the sum of all PoolQuantity values left in the pool.
            int max = 0;
            foreach (PooledEarnedDeliveryInstance d in _earnedDeliveryTracker.EarnedDeliveryPool)
            {
                max += d.PoolQuantity;
            }

            // Weighted draw: a random number below the total is matched against running sums.
            // Example with pool A:3, B:1, C:2: the total is 6 and the sums are 3, 4, 6; a guess of
            // 0 to 2 picks A, 3 picks B, and 4 or 5 picks C.
            int guess = UnityEngine.Random.Range(0, max);
            int tally = 0;

            string earnedDeliveryID = "";

            foreach (PooledEarnedDeliveryInstance d in _earnedDeliveryTracker.EarnedDeliveryPool)
            {
                tally += d.PoolQuantity;

                if (guess < tally)
                {
                    earnedDeliveryID = d.DeliveryID;
                    break;
                }

            }

            // If the total weight is zero, the guess is 0, no running sum exceeds it and the ID
            // stays empty, so null is returned.
            if (earnedDeliveryID == "")
            {
                Debug.LogError("Something Has gone wrong. earnedDeliveryID should never be unassigned here...");
                return null;
            }

            // Lowering the chosen entry's quantity reduces its odds on later draws; once every
            // entry reaches zero the pool is empty and gets rebuilt.
            StripEarnedDeliveryFromPool(earnedDeliveryID, _earnedDeliveryPool);

            return _dataManager.DeliveryItemsDB.Items.Where(i => i.ID == earnedDeliveryID).FirstOrDefault();
        }

        /// <summary>
        /// Checks to see if a new free delivery has arrived and adds it to the queue if yes
        /// </summary>
        private void CheckForNewFreeDeliveries()
        {
            // Players below level 3 never accrue free deliveries.
            if (!IsPlayerEligibleForFreeDeliveries)
            {
                return;
            }

            // Example with HOURS_BETWEEN_FREE_DELIVERIES at 3: after 7 elapsed hours, 7 / 3 gives
            // 2 possible deliveries. With 1 held against a cap of 2 only 1 is added, and the extra
            // hour is lost because AddFreeDelivery resets the arrival time.
            TimeSpan timeSinceLastDelivery = _timeManager.GetTime() - _freeDeliveryTracker.LastDeliveryArrivedTime;

            // The cast truncates, so 2 hours 59 minutes counts as 2 hours.
            int numDeliveriesPossible = (int)timeSinceLastDelivery.TotalHours;

            // Min keeps the remainder from going negative when the list already holds more
            // deliveries than the current cap.
            int freeDeliveriesLeftToGet = CURRENT_MAX_NUM_FREE_DELIVERIES - Mathf.Min(FreeDeliveries.Count, CURRENT_MAX_NUM_FREE_DELIVERIES);

            int numNewDeliveriesToAdd = numDeliveriesPossible / HOURS_BETWEEN_FREE_DELIVERIES;
            numNewDeliveriesToAdd = (numNewDeliveriesToAdd > freeDeliveriesLeftToGet) ? freeDeliveriesLeftToGet : numNewDeliveriesToAdd;

            // Each added delivery stamps the arrival time again, so all of them end up with the
            // same clock reset.
            for (int i = 0; i < numNewDeliveriesToAdd; i++)
            {
                AddFreeDelivery(GetRandomFreeDelivery());
            }
        }

        /// <summary>
        /// Checks to see if any earned deliveries are finished and sets their status to openable
        /// </summary>
        private void CheckStatusOfEarnedDeliveries()
        {
            // Only deliveries whose timer is running are checked; each one that finishes raises
            // its own status event in the same tick.
            foreach (DeliveryInstance de in EarnedDeliveries)
            {
                if (de.TimerIsCountingDown)
                {
                    if (GetTimeRemainingForDelivery(de) <= TimeSpan.Zero)
                    {
                        de.TimerIsCountingDown = false;
                        de.IsOpenable = true;

                        if( OnEarnedDeliveryStatusModified != null )
                        {
                            OnEarnedDeliveryStatusModified.Invoke();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the timer for when the delivery will be ready
        /// </summary>
        /// <param name="delivery">The delivery instance</param>
        public void BeginEarnedDeliveryCountdown(DeliveryInstance delivery)
        {
            // Only the start time is stored; the remaining time is worked out from it on demand in
            // GetTimeRemainingForDelivery.
            delivery.TimerIsCountingDown = true;
            delivery.DeliveryOpenStartTime = _timeManager.GetTime();

            if( OnEarnedDeliveryStatusModified != null )
            {
                OnEarnedDeliveryStatusModified.Invoke();
            }

            // The StartBasket event is sent first, so the count checked next already includes this
            // start. Push notification setup runs only when the count exactly equals the
            // configured First20MinBasketNumber.
            _statsManager.SendEvent( TrackedEvent.StartBasket, null );
            if( _worldManager.GetEventCount( TrackedEvent.StartBasket ) == _dataManager.MiscConfigData.First20MinBasketNumber )
            {
                _pushNotificationManager.Setup( false );
            }
        }

        /// <summary>
        /// Remove from the queue and award the items
        /// </summary>
        /// <param name="delivery">The Delivery instance to open</param>
        public void ClaimEarnedDelivery(DeliveryInstance delivery)
        {
            // The delivery is removed from the world before its contents are awarded, and the
            // animation is always requested.
            _worldManager.RemoveEarnedDelivery(delivery);
            OpenEarnedDeliveryInstance(delivery, true);
        }

        /// <summary>
        /// Claim the highest priority free delivery and return if there was one to claim
        /// </summary>
        public bool AttemptToClaimNextFreeDelivery()
        {
            // The first entry in WorldManager's list is treated as the next free delivery to
            // claim.
            if (!FreeDeliveries.Any())
            {
                return false;
            }

            ClaimFreeDelivery(FreeDeliveries.First());
            return true;
        }

        /// <summary>
        /// Remove from the queue and award the items
        /// </summary>
        /// <param name="delivery">The Delivery instance to open</param>
        public void ClaimFreeDelivery(DeliveryInstance delivery)
        {
            // Tick stops checking while the list is at the cap, so the stored arrival time is
            // stale. Resetting it to now means the next delivery comes a full interval after this
            // claim, not at once.
            if (FreeDeliveries.Count >= CURRENT_MAX_NUM_FREE_DELIVERIES)
            {
                _freeDeliveryTracker.LastDeliveryArrivedTime = _timeManager.GetTime();
            }

            _worldManager.RemoveFreeDelivery(delivery);

            OpenFreeDeliveryInstance(delivery);

            if( OnFreeDeliveryStatusModified != null )
            {
                OnFreeDeliveryStatusModified.Invoke();
            }
        }

        /// <summary>
        /// Opens and awards the delivery instance's contents (Used when player paid for a delivery)
        /// </summary>
        /// <param name="delivery">The DeliveryInstance to open</param>
        public void OpenEarnedDeliveryInstance(DeliveryInstance delivery, bool showAnimation = true)
        {
            // The contents are awarded before the event fires, so handlers see DeliveryRewardCards
            // already filled.
            AwardDeliveryContents(delivery);

            if (showAnimation && OnEarnedDeliveryOpened != null)
            {
                OnEarnedDeliveryOpened(this, new DeliveryEventArgs(delivery, DeliveryType.Normal));
            }
        }

        /// <summary>
        /// Opens and awards the delivery instance's contents (Used when player received a free delivery)
        /// </summary>
        /// <param name="delivery">The DeliveryInstance to open</param>
        public void OpenFreeDeliveryInstance(DeliveryInstance delivery)
        {
            AwardDeliveryContents(delivery);

            if (OnFreeDeliveryOpened != null)
            {
                OnFreeDeliveryOpened(this, new DeliveryEventArgs(delivery, DeliveryType.Free));
            }
        }

        /// <summary>
        /// Content entries are "name:amount", or just "name" for an amount of 1. Gear rarity
        /// entries are merged per rarity after falling back to a rarity that has available upgrade
        /// items, and all other entries pass through as they are. Cats and currencies are given
        /// immediately, while upgrade items are collected and applied to the inventory in one call
        /// at the end.
        /// </summary>
        private void AwardDeliveryContents(DeliveryInstance delivery)
        {
            //get deliveryData from instance as to not hit our manager type over and over.
            DeliveryItemData data = delivery.DeliveryItemData;
            // Holds the modified SC quantity given out, which decides whether event currency is
            // added.
            int basketSCAmount = 0;

            _statsManager.SendEvent(TrackedEvent.BasketOpened, null);

            DeliveryRewardCards.Clear();
            LastDeliveryRarity = data.Rarity;

            List<UpgradeItemProxy> upgradeItemsToAward = new List<UpgradeItemProxy>();
            List<string> gearsAndCurrenciesToAward = new List<string>();

            // Starts one zero counter for each ItemRarity value, so the merge step below can add
            // to any key.
            Dictionary<ItemRarity, int> gears = new Dictionary<ItemRarity, int>();
            foreach (ItemRarity rarity in Enum.GetValues(typeof(ItemRarity)))
            {
                gears.Add(rarity,0);
            }

            #region Delivery Calculation
            foreach ( string content in data.Contents )
            {
                string[] splitContents = content.Split( ':' );
                string variableName = splitContents[ 0 ];
                // Example: "X:3" gives name "X" and amount 3, and "X" alone gives amount 1; an
                // amount that is not a number makes int.Parse throw.
                int amount = ( splitContents.Length > 1 ) ? int.Parse( splitContents[ 1 ] ) : 1;

                if( ItemRarityHelper.IsValidRarity( variableName ) ) //If Gear...
                {
                    ItemRarity rarity = ItemRarityHelper.GetRarityFromString( variableName );
                    // Falls back one rarity at a time until GetAvailableCatUpgradeItemsOfRarity
                    // returns something. Amounts asked for at an unavailable rarity are added to
                    // the lower rarity's count.
                    while (!_itemManager.GetAvailableCatUpgradeItemsOfRarity(rarity).Any())
                    {
                        rarity = ItemRarityHelper.Downgrade(rarity);
                    }

                    gears[rarity] += amount;
                }
                else
                {
                    gearsAndCurrenciesToAward.Add(content);
                }
            }

            // Each merged rarity with a positive count is written back as one "rarity:count"
            // entry, in enum order, after all the non-gear entries.
            foreach (ItemRarity rarity in Enum.GetValues(typeof(ItemRarity)))
            {
                string rarityString = ItemRarityHelper.GetStringFromRarity(rarity);

                int result = gears[rarity];

                if (result > 0)
                    gearsAndCurrenciesToAward.Add(string.Format("{0}:{1}", rarityString, result));
            }

            #endregion

            foreach ( string content in gearsAndCurrenciesToAward )
            {
                var itemInstanceList = _itemManager.CreateGiftItemInstanceList(content);

                // A null list ends the whole method at this point, so later entries, the event
                // currency step and the inventory update do not run.
                if( itemInstanceList == null )
                    return;

                // Declared once per content string and added to the cards after each item instance
                // that sets it.
                DeliveryRewardBase drBase = null;

                foreach ( var itemInstance in itemInstanceList )
                {
                    switch ( itemInstance.ItemType )
                    {
                        case ItemType.Cats:
                            _itemManager.GiveItem(content);

                            drBase = new DeliveryRewardBase
                            (
                                _worldManager.GetCatForItemID( itemInstance.ItemID ),
                                itemInstance.Quantity
                            );
                            break;

                        case ItemType.GenericCurrency:
                            // The modifier is read before GiveItem is called.
                            float modifier = _igEventManager.GetModifierForCurrency(itemInstance.Currency);

                            _itemManager.GiveItem(content);

                            drBase = new DeliveryRewardBase
                            (
                                itemInstance.Currency,
                                itemInstance.Quantity,
                                modifier
                            );

                            // The card keeps the unmodified quantity plus the modifier, while the
                            // instance quantity is scaled and rounded up. Example: 25 × 1.5 =
                            // 37.5, which becomes 38.
                            var tempResult = ( float ) itemInstance.Quantity * modifier;
                            itemInstance.Quantity = Mathf.CeilToInt( tempResult );

                            //Hardcoding hack to reduce the effort in order to determine the basket worth in event currency calculation
                            if ( itemInstance.Currency == Currency.SC )
                            {
                                // If several SC instances appear, the last one decides
                                // basketSCAmount.
                                basketSCAmount = itemInstance.Quantity;
                            }
                            break;

                        case ItemType.CatUpgradeItem:
                            //consume these when animation ends (when relevant view opened)
                            upgradeItemsToAward.Add(new UpgradeItemProxy(itemInstance.ItemID, itemInstance.Quantity));

                            drBase = new DeliveryRewardBase
                            (
                                _dataManager.CatUpgradeItemDB.GetByID(itemInstance.ItemID),
                                itemInstance.Quantity
                            );
                            break;
                    }

                    if( drBase != null )
                    {
                        drBase.GiftItemInstance = itemInstance;
                        DeliveryRewardCards.Add( drBase );
                    }
                }
            }

            // Event currency is added only during an active currency-collecting event, and only
            // for baskets not flagged as event baskets, and only when SC was given.
            if( _igEventManager.EventIsActive && _igEventManager.ActiveIGEvent.EventType == IGEventType.CurrencyCollecting && !delivery.IsEventBasket )
            {
                if( basketSCAmount > 0 )
                {
                    // The amount is the SC amount varied by a random fraction; a result of 0 or
                    // less adds nothing.
                    int eventCurrencyAmount = GetEventCurrencyAmountForBasketRarity( basketSCAmount );
                    if( eventCurrencyAmount > 0 )
                    {
                        float modifier = _igEventManager.GetModifierForCurrency( Currency.EventCurrency );

                        var drBase = new DeliveryRewardBase
                            (
                                Currency.EventCurrency,
                                eventCurrencyAmount,
                                modifier
                            );

                        drBase.GiftItemInstance = new ItemInfoInstance( Currency.EventCurrency, eventCurrencyAmount );

                        _itemManager.GiveItem( drBase.GiftItemInstance, true );
                        // Placed at the front so the event-currency card comes before the basket's
                        // other cards.
                        DeliveryRewardCards.Insert( 0, drBase );
                    }
                }
            }

            // Upgrade items from every entry are applied in a single inventory change.
            _inventoryManager.ModifyItems(upgradeItemsToAward);
        }

        /// <summary>
        /// Returns a random free delivery pack, usually using a random number table
        /// </summary>
        private DeliveryInstance GetRandomFreeDelivery()
        {
            DeliveryItemData itemdata = GetRandomFreeDeliveryData();
            // Free deliveries always use slot 0; slots only matter for earned deliveries.
            DeliveryInstance deliveryInstance = new DeliveryInstance(itemdata, 0);
            return deliveryInstance;
        }

        private DeliveryItemData GetRandomFreeDeliveryData()
        {
            // Picks one Free-type entry through the RandomItem extension.
            return _dataManager.DeliveryItemsDB.Items.Where(i => i.DeliveryType == DeliveryType.Free).ToArray().RandomItem();
        }

        /// <summary>
        /// Finishes opening of an early delivery
        /// </summary>
        /// <param name="deliveryInstance">Onscreen object we are speeding up</param>
        public void SpeedUpDelivery(DeliveryInstance deliveryInstance)
        {
            // Finishes the timer at once, whatever time is left.
            deliveryInstance.TimerIsCountingDown = false;
            deliveryInstance.IsOpenable = true;

            if( OnEarnedDeliveryStatusModified != null )
            {
                OnEarnedDeliveryStatusModified.Invoke();
            }
        }

        /// <summary>
        /// Example: with 20 minutes left and a 30-minute skip, the delivery becomes openable. With
        /// 2 hours left, the start time moves back 30 minutes, leaving 1 hour 30.
        /// </summary>
        public void SpeedUpDelivery(DeliveryInstance deliveryInstance, TimeSpan time)
        {
            if (GetTimeRemainingForDelivery(deliveryInstance) <= time)
            {
                deliveryInstance.TimerIsCountingDown = false;
                deliveryInstance.IsOpenable = true;
            }
            else
            {
                deliveryInstance.DeliveryOpenStartTime -= time;
            }

            if( OnEarnedDeliveryStatusModified != null )
            {
                OnEarnedDeliveryStatusModified.Invoke();
            }
        }

        /// <summary>
        /// Checks to see if a delivery that can be reduced with a video exists
        /// </summary>
        public bool IsVideoHurryableDeliveryRunning()
        {
            // Counts only running timers that have not already been hurried.
            return EarnedDeliveries.Where(i => i.TimerIsCountingDown == true && !i.HasBeenHurried).Any();
        }

        /// <summary>
        /// Checks if FreeVideoDelivery is available and returns result
        /// </summary>
        public bool IsReadyForFreeVideoDelivery()
        {
            // A free video delivery is offered only when there are no earned deliveries at all and
            // the player is level 3 or above.
            if (EarnedDeliveries.Any() || _inventoryManager.GetPlayerLevel() < 3f )
            {
                return false;
            }

            return true;
        }

        public bool IsDeliveryUnderHurryTime(DeliveryInstance deliveryInstance)
        {
            // A delivery whose timer has not started reports its full duration here, so short
            // packs count as under the 30-minute threshold too.
            return (GetTimeRemainingForDelivery(deliveryInstance) <= TimeSpan.FromMinutes(30));
        }

        /// <summary>
        /// Shows a video ad and on successful delivery grants a free delivery
        /// </summary>
        public void WatchVideoForFreeBasket()
        {
            _videoPlayer.ShowVideo( FREE_DELIVERY_VIDEO_TAG );
        }

        /// <summary>
        /// Sets up a new Earned Delivery pool.
        /// This pool will be used deplete versions of all the earned deliveries before it resets itself.
        /// This is to insure the player cannot get the same delivery 3 times in a row.
        /// </summary>
        private void RemakeEarnedDeliveryPool()
        {
            // Clears the pool and adds one entry per Normal-type delivery with its configured
            // PoolQuantity, so a rebuild restores the full weights.
            _earnedDeliveryPool.Clear();

            foreach (DeliveryItemData item in _dataManager.DeliveryItemsDB.Items.Where(i => i.DeliveryType == DeliveryType.Normal).ToList())
            {
                _earnedDeliveryPool.Add(new PooledEarnedDeliveryInstance(item.ID, item.PoolQuantity));
            }
        }

        /// <summary>
        /// Reads the tracker's own EarnedDeliveries list rather than the WorldManager getter, and
        /// fills in data only where it is missing.
        /// </summary>
        public void HandleEarnedDeliveryStatusModified()
        {
            foreach( DeliveryInstance di in _earnedDeliveryTracker.EarnedDeliveries.Items )
            {
                if( di.DeliveryItemData == null )
                {
                    di.DeliveryItemData = _dataManager.DeliveryItemsDB.GetByID( di.DeliveryID );
                }
            }
        }

        public void HandleFreeDeliveryStatusModified()
        {

        }

        /// <summary>
        /// When a currency-collecting event ends, it pays out every tier the player qualifies for
        /// but has not yet unlocked. The bool passed along is whether the event has been completed
        /// at least once.
        /// </summary>
        public void HandleIGEventFinished(IGEventData eventData)
        {
            if (eventData.EventType == IGEventType.CurrencyCollecting)
            {
                for (int i = 0; i < _igEventManager.ActiveIGEvent.TierRewards.Count; i++)
                {
                    if (_igEventManager.CanPlayerReceiveReward(i) && !_igEventManager.HasPlayerUnlockedReward(i))
                    {
                        _itemManager.GiveEventReward(i, _igEventManager.NumCompletions > 0);
                        _igEventManager.UnclaimedEventRewardsPaidOut = true;
                    }
                }
            }
        }

        /// <summary>
        /// Example: with 100 SC and an earn-rate modifier of 0.2, the variation is a float from -20
        /// to 20, giving 80 to 120 after truncation.
        /// </summary>
        private int GetEventCurrencyAmountForBasketRarity(float amountOfSC)
        {
            float variationAmount = UnityEngine.Random.Range(-_igEventManager.ActiveIGEvent.EventCurrencyEarnRateModifier, _igEventManager.ActiveIGEvent.EventCurrencyEarnRateModifier);
            float variation = amountOfSC * variationAmount;
            int result = (int)(amountOfSC + variation);
            return (result);
        }

        /// <summary>
        /// Takes a previously opened deliveryInstance and strips away all fish reward(s) to get the total amount of fish rewarded.
        /// Note on fish variation! Because fish are rolled per fish instance in the Basket, it is impossible to predict the amount that was originally rolled.
        /// Previous spreadsheets used variables to predict the possible variation of fish. But now that its unique per fish, we cannot.
        /// </summary>
        public int GetAmountOfFishInDeliveryInstance(DeliveryInstance deliveryInstance)
        {
           // Reads the data's raw contents, so event modifiers and rounding applied during the
           // award are not included.
           string[] content = deliveryInstance.DeliveryItemData.Contents;
           var fishReward = new List<string>();
           int tally = 0;

            for (int i = 0; i < content.Length; i++)
            {
                // Matches any entry containing "SC" anywhere in the string.
                if (content[i].Contains("SC"))
                {
                    fishReward.Add(content[i]);
                }
            }

            foreach (string reward in fishReward)
            {
                // Takes the text after the first colon; an entry with no colon makes the index 1
                // lookup throw. Example: "SC:50" and "SC:25" give 75.
                string earnedAmount = reward.Split(':')[1];
                tally += int.Parse(earnedAmount);
            }

            return tally;
        }
        public bool EarnedDeliveryLimitReached()
        {
            // True when the number held is at or above the current cap, so a drop in the cap can
            // leave the player above the limit.
            return (EarnedDeliveries.Count >= CURRENT_MAX_NUM_EARNED_DELIVERIES);
        }

        private void StripEarnedDeliveryFromPool(string deliveryID, List<PooledEarnedDeliveryInstance> pool)
        {
            // Only the first entry with a matching ID is changed; no match leaves the pool
            // unchanged.
            PooledEarnedDeliveryInstance earnedDeliveryToStrip = pool.Where(i => i.DeliveryID == deliveryID).FirstOrDefault();
            if (earnedDeliveryToStrip != null)
            {
                // An entry is removed once its quantity reaches zero, so zero-weight entries never
                // stay in the pool.
                earnedDeliveryToStrip.PoolQuantity -= 1;
                if (earnedDeliveryToStrip.PoolQuantity == 0)
                {
                    pool.Remove(earnedDeliveryToStrip);
                }
            }
        }

        public DeliveryInstance GetInstantBasket(string basketID, bool eventBasket = false)
        {
            // IDs containing "BASK" are cut down to the text after the last underscore. Example:
            // "A_BASK_B" becomes "B", which is then matched against PackID.
            if (basketID.Contains("BASK"))
            {
                int lastIndexOfIndex = basketID.LastIndexOfAny(new Char[] { '_' }) + 1;
                string modifiedString = basketID.Remove(0, lastIndexOfIndex);
                basketID = modifiedString;
            }

            // Instant baskets use slot 0, are openable at once and store the trimmed ID as
            // DeliveryID; if no PackID matches, the data is null.
            return new DeliveryInstance(_dataManager.DeliveryItemsDB.Items.Where(i => i.PackID == basketID).FirstOrDefault(), 0)
            {
                IsOpenable = true,
                IsInstantBasket = true,
                IsEventBasket = eventBasket,
                DeliveryID = basketID
            };
        }

        public TimeSpan GetTimeUntilNextFreeDelivery()
        {
            // The result goes negative once a delivery is due. Example: arrival at 10:00 with now
            // at 12:30 leaves 30 minutes.
            TimeSpan until = _freeDeliveryTracker.LastDeliveryArrivedTime + TimeSpan.FromHours(HOURS_BETWEEN_FREE_DELIVERIES) - _timeManager.GetTime();
            return until;
        }

        public string GetReadableTimeUntilNextFreeDelivery()
        {
            return TimeManager.GetFriendlyTimeString(GetTimeUntilNextFreeDelivery(), true);
        }

        public TimeSpan GetTimeRemainingForDelivery(DeliveryInstance delivery)
        {
            //adding a second to compensate with animation delay
            return (delivery.TimerIsCountingDown) ? (((delivery.DeliveryOpenStartTime + TimeSpan.FromSeconds(delivery.DeliveryItemData.Time + 1))) - _timeManager.GetTime()) : TimeSpan.FromSeconds(delivery.DeliveryItemData.Time);
        }

        /// <summary>
        /// Returns a string in the format HH:MM:SS that tells the player how long a delivery has until it opens
        /// </summary>
        /// <param name="delivery">The delivery to get time left for</param>
        /// <returns>String of time left</returns>
        public string GetReadableTimeRemainingStringForDelivery(DeliveryInstance delivery)
        {
            string timeString = TimeManager.GetFriendlyTimeString(GetTimeRemainingForDelivery(delivery), true);
            // An empty friendly string is shown as "0s".
            if (timeString == String.Empty)
            {
                timeString = "0s";
            }
            return timeString;
        }

        public int GetTotalSecondsRemainingForDelivery(DeliveryInstance delivery)
        {
            // The cast truncates fractional seconds, and it can be negative once the timer has
            // passed.
            return (int)GetTimeRemainingForDelivery(delivery).TotalSeconds;
        }

        /// <summary>
        /// Returns a string of the total time required for this delivery to open, NOT time left
        /// </summary>
        public string GetTotalTimeForDelivery(DeliveryInstance deliveryInstance)
        {
            return TimeManager.GetFriendlyTimeString(TimeSpan.FromSeconds(deliveryInstance.DeliveryItemData.Time), true);
        }

        public int GetTotalItemsInDelivery(DeliveryItemData deliveryItemData)
        {
            string[] contents = deliveryItemData.Contents;
            int total = 0;
            // Counting starts at index 1, so the first entry is not included. Example: "A:1",
            // "B:2", "C:3" totals 5. An entry with no colon makes IndexOf return -1, so the whole
            // string is parsed.
            for (int i = 1; i < contents.Length; i++)
            {
                string tempSplitNumber = contents[i].Remove(0, contents[i].IndexOf(":", StringComparison.Ordinal) + 1);
                int parsedInt;
                if (Int32.TryParse(tempSplitNumber, out parsedInt))
                {
                    total += parsedInt;
                }
                else
                {
                    Debug.LogError("GetTotalItemsInDelvery ERROR: Couldn't parse end of this item: " + contents[i]);
                }
            }

            return total;
        }

        public int GetTotalItemsInDelivery(DeliveryInstance deliveryInstance)
        {
            return GetTotalItemsInDelivery(deliveryInstance.DeliveryItemData);
        }

        public string GetAmountOfCard(string contentFromDeliveryInstance)
        {
            // Returns the text after the first colon, or the whole string if there is no colon.
            return contentFromDeliveryInstance.Remove(0, contentFromDeliveryInstance.IndexOf(":", StringComparison.Ordinal) + 1);
        }

        public string GetStringOfHighestRarityCards(DeliveryItemData deliveryItemData)
        {
            // Walks back from the last entry while the text after its first two characters is "0".
            // Example: "C:5", "R:2", "L:0" returns "R:2".
            int index = deliveryItemData.Contents.Length - 1;
            string _s = deliveryItemData.Contents[index];
            while (_s.Remove(0, 2) == 0.ToString())
            {
                index--;
                _s = deliveryItemData.Contents[index];
            }

            return _s;
        }

        public string GetStringOfHighestRarityCards(DeliveryInstance deliveryInstance)
        {
            return GetStringOfHighestRarityCards(deliveryInstance.DeliveryItemData);
        }

        private bool CheckItemOfRarityIsAvailable(ItemRarity rarity)
        {
            // Wraps the single rarity in a list for the lookup overload.
            return _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity> { rarity }).Any();
        }

        /// <summary>
        /// Checks to see if a certian rarity of gear is available, if it isn't it returns the next lowest rarity until common, seemed good in theory
        /// </summary>
        public ItemRarity GetRarityOfCard(string contentFromDeliveryInstance)
        {
            // Uses the prefix before the first colon. Each unavailable rarity recurses one step
            // down, so "L:1" with neither Legendary nor Epic available goes on to check Rare;
            // Common and unknown prefixes return Common.
            switch (contentFromDeliveryInstance.Remove(contentFromDeliveryInstance.IndexOf(":", StringComparison.Ordinal)))
            {
                case "C":
                    return ItemRarity.Common;

                case "U":
                    if (CheckItemOfRarityIsAvailable(ItemRarity.Uncommon))
                    {
                        return ItemRarity.Uncommon;
                    }
                    else
                    {
                        return GetRarityOfCard("C:");
                    }

                case "R":
                    if (CheckItemOfRarityIsAvailable(ItemRarity.Rare))
                    {
                        return ItemRarity.Rare;
                    }
                    else
                    {
                        return GetRarityOfCard("U:");
                    }
                case "E":
                    if (CheckItemOfRarityIsAvailable(ItemRarity.Epic))
                    {
                        return ItemRarity.Epic;
                    }
                    else
                    {
                        return GetRarityOfCard("R:");
                    }
                case "L":
                    if (CheckItemOfRarityIsAvailable(ItemRarity.Legendary))
                    {
                        return ItemRarity.Legendary;
                    }
                    else
                    {
                        return GetRarityOfCard("E:");
                    }
                default:
                    return ItemRarity.Common;
            }
        }

        /// <summary>
        /// Checks all the slots of EarnedDeliveries and returns the Lowest available Slot
        /// </summary>
        public int GetSlotForNewDelivery()
        {
            // Returns the lowest index from 0 up to the cap minus one that no earned delivery
            // uses, or -1 if all are taken. Example: with a cap of 4 and slots 0 and 2 in use, it
            // returns 1.
            List<int> availableSlots = new List<int>();
            List<int> usedSlots = new List<int>();

            for (int i = 0; i < CURRENT_MAX_NUM_EARNED_DELIVERIES; i++)
            {
                availableSlots.Add(i);
            }

            foreach (DeliveryInstance delivery in EarnedDeliveries)
            {
                usedSlots.Add(delivery.SlotIndex);
            }

            int slotIndex = -1;
            foreach (int availableSlot in availableSlots)
            {
                if (!usedSlots.Contains(availableSlot))
                {
                    if (slotIndex == -1 || availableSlot < slotIndex)
                    {
                        slotIndex = availableSlot;
                    }
                }
            }
            return slotIndex;
        }

        /// <summary>
        /// True when at least two earned deliveries share a slot index.
        /// </summary>
        public bool ShouldRearrangeDeliveries()
        {
            List<int> allSlots = new List<int>();

            foreach (var delivery in EarnedDeliveries)
            {
                if (!allSlots.Contains(delivery.SlotIndex))
                {
                    allSlots.Add(delivery.SlotIndex);
                }
            }

            return (allSlots.Count < EarnedDeliveries.Count);
        }

        /// <summary>
        /// The first delivery found in each slot keeps it, and later duplicates move to the lowest
        /// free slot. Each reassignment is visible to the next GetSlotForNewDelivery call, and a
        /// duplicate with no free slot is removed from the world.
        /// </summary>
        public void RearrangeBadlyPlacedDeliveries()
        {
            List<int> allSlots = new List<int>();
            List<DeliveryInstance> deliveriesWithBadSlot = new List<DeliveryInstance>();

            foreach (var delivery in EarnedDeliveries)
            {
                if (!allSlots.Contains(delivery.SlotIndex))
                {
                    allSlots.Add(delivery.SlotIndex);
                }
                else
                {
                    deliveriesWithBadSlot.Add(delivery);
                }
            }

            foreach (var delivery in deliveriesWithBadSlot)
            {
                int slot = GetSlotForNewDelivery();
                if (slot > -1)
                {
                    delivery.SlotIndex = slot;
                }
                else
                {
                    _worldManager.RemoveEarnedDelivery(delivery);
                }
            }

            Debug.LogWarning("Deliveries were in a bad order, now they are not");
        }

        #region ITickable implementation
        /// <summary>
        /// Free deliveries are checked only below the cap, which is why a claim made at the cap
        /// resets the arrival time. Earned timers are checked on every tick.
        /// </summary>
        public void Tick()
        {
            if (FreeDeliveries.Count < CURRENT_MAX_NUM_FREE_DELIVERIES)
            {
                CheckForNewFreeDeliveries();
            }
            CheckStatusOfEarnedDeliveries();
        }

        /// <summary>
        /// Level 3 is the same threshold that IsReadyForFreeVideoDelivery uses.
        /// </summary>
        public bool IsPlayerEligibleForFreeDeliveries { get { return _inventoryManager.GetPlayerLevel() >= 3f; } }
        #endregion
    }
}
