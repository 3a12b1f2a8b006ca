/*
 * Runs the game's shop: it builds the daily list of non-IAP shop items (cat upgrade items,
 * deliveries, furniture), picks which real-money packs to show, and carries out purchases in both
 * soft currency and real money. Soft-currency purchases are settled at once through the inventory,
 * while real-money purchases go to the IAP manager, which is given this object as its storefront
 * and reports back through the IRunawayStorefront methods. Shop items and timed pack instances are
 * kept in the world manager, and _shopItemInstances mirrors the non-IAP items. GameStarted must
 * run first: it starts purchasing, reloads or loads the shop, and fills every pack's content list,
 * which later purchase checks read.
 */
using System;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Injection;
using UnityEngine;
using Zenject;
using Newtonsoft.Json;
using UPlatform;
using System.Linq;
using System.Collections.Generic;
using Runaway.Extensions;

namespace CatCafe.Managers
{
    //This manager handles everything to do with on-platform purchases. That includes initialising the platform IAP manager, making the purchases, handling success/failures of purchases etc.
    public class ShopManager : IRunawayStorefront, IGameStartable
    {
        /// <summary>
        /// Floor on the level used to filter shop-rotation furniture, so low-level players still
        /// see furniture unlocked up to this level.
        /// </summary>
        private const int CONSIDERED_LEVEL_FOR_FURNITURE = 4;
        private const int TIERED_IAP_RANDOM_SELECTION_COUNT = 1;
        private const long TIERED_IAP_RANDOM_SELECTION_FREQUENCY = 24 * 3600; //24hrs
        /// <summary>
        /// Player level needed before a new tiered IAP pack may be picked in
        /// GetActiveAndAvailableIAPPacks.
        /// </summary>
        private const float TIERED_IAP_LEVEL_REQUIREMENT = 5;
        private const long TIERED_IAP_DELAY = 24 * 3600; //24hrs

        private DataManager _dataManager;
        private InventoryManager _inventoryManager;
        private FurnitureManager _furnitureManager;
        private StatisticsManager _statsManager;
        private TimeManager _timeManager;
        private IAPManager _iapManager;
        private StartableManager _startableManager;
        private WorldManager _worldManager;
        /// <summary>
        /// Non-IAP items currently in the shop, mirroring the world manager's shop items. Several
        /// methods replace this list outright, so do not hold on to a reference to it.
        /// </summary>
        private IList<ShopItemInstance> _shopItemInstances;
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
        private ItemManager _itemManager;
        private DeliveryManager _deliveryManager;
        private ModalDialogueManager _modalDialogueManager;
        private LocalizationManager _localizationManager;
        private GlobalSettings _globalSettings;
        private FCMManager _fcmManager;
        private IGEventManager _iGEventManager;

        /// <summary>
        /// Raised at the start of each Purchase call, before the pack is looked up, so listeners
        /// see a request even when nothing else follows.
        /// </summary>
        public event ShopEventHandler OnPurchaseRequest;
        public event ShopEventHandler OnPurchaseComplete;
        public event ShopEventHandler OnPurchaseFailed;
        public event IAPFailedEventHandler OnIAPPurchaseFailed;

        public bool PurchasingAvailable
        {
            get
            {
                return _iapManager.IsInitialised();
            }
        }
        
        /// <summary>
        /// Called by Zenject with every dependency. It subscribes to FCM and event changes, then
        /// registers with the startable manager as an IGameStartable.
        /// </summary>
        [Inject]
        private void Initialize(DataManager dataManager, InventoryManager inventoryManager, FurnitureManager furnitureManager, StatisticsManager statsManager, StartableManager startableManager, TimeManager timeManager, IAPManager iapManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer, WorldManager worldManager, ItemManager itemManager, DeliveryManager deliveryManager, ModalDialogueManager modalDialogueManager, LocalizationManager localizationManager, GlobalSettings globalSettings, FCMManager fcmManager, IGEventManager iGEventManager)
        {
            _dataManager = dataManager;
            _inventoryManager = inventoryManager;
            _furnitureManager = furnitureManager;
            _statsManager = statsManager;
            _iapManager = iapManager;
            _timeManager = timeManager;
            _startableManager = startableManager;
            _platformServer = platformServer;
            _worldManager = worldManager;
            _itemManager = itemManager;
            _deliveryManager = deliveryManager;
            _modalDialogueManager = modalDialogueManager;
            _localizationManager = localizationManager;
            _globalSettings = globalSettings;
            _fcmManager = fcmManager;
            _iGEventManager = iGEventManager;

            _fcmManager.OnFCMStatusChanged += HandleFCMStatusChanged;
            _iGEventManager.OnNewEventStarted += HandleEventStarted;

            _startableManager.RegisterForStartup(this);
        }


        private void HandleFCMStatusChanged(FCMState newState)
        {
        }

        /// <summary>
        /// Only reloads once the game has started. Before that, GameStarted builds the shop itself.
        /// </summary>
        private void HandleEventStarted(IGEventData IGEvent)
        { 
            if (_startableManager.IsGameStarted())
            {
                ForceReloadShop();
            }
        }
  

        public bool IAPManagerIsInitialised()
        {
            return _iapManager.IsInitialised();
        }

        /// <summary>
        /// Rebuilds the shop from scratch. It drops every shop item and every timed shop pack from
        /// the world, creates new non-IAP items, and then runs GetActiveAndAvailableIAPPacks for
        /// its side effects (new timed instances, tier changes, next tiered time). Its returned
        /// list is discarded.
        /// </summary>
        public void ForceReloadShop()
        {
            //Clear shop items
            if (_shopItemInstances == null)
                _shopItemInstances = new List<ShopItemInstance>();

            _shopItemInstances.Clear();

            _worldManager.RemoveAllShopItems();
            _worldManager.RemoveAllTimedShopPacks();

            CreateNewShopItems();
            GetActiveAndAvailableIAPPacks();
        }

        /// <summary>
        /// Fills in content lists, which purchase checks and content listings read. Shop pack data
        /// only gets a list when it has none yet, but the packs of world shop items are always
        /// rebuilt. At the end _shopItemInstances is replaced with the world manager's list.
        /// </summary>
        public void CacheItemInfoForShopPacks()
        {
            foreach (ShopPackData data in _dataManager.ShopPackDB.Items)
            {
                if (data.ContentList == null)
                    data.ContentList = _itemManager.CreateGiftItemInstanceListForAllContents(data.Contents);
            }

            foreach (ShopItemInstance shopItemInstance in _worldManager.GetAllShopItems(true))
            {
                shopItemInstance.ConstructedData.ContentList = _itemManager.CreateGiftItemInstanceListForAllContents(shopItemInstance.ConstructedData.Contents);
            }

            _shopItemInstances = _worldManager.GetAllShopItems(false);
        }

        /// <summary>
        /// Returns the IDs of the real-money packs to display, changing saved state along the way.
        /// IsShopPackAvailable may create timed instances, and expired or bought timed packs are
        /// removed. The IAP tier may drop, and the next tiered IAP time may move. Pass
        /// debugForceKeepIAPTier to skip only the tier decrement.
        /// </summary>
        public IList<string> GetActiveAndAvailableIAPPacks(bool debugForceKeepIAPTier = false)
        {
            // Plain IAP packs. Tiered, random-pick-one, FCM and event packs are left out here
            // because the later steps handle tiered, random and event packs on their own terms.
            IList<string> packsToShow = GetPackIDsWhere(pack => pack.IsIAP && pack.PackType != ShopPackType.TieredIAP && pack.PackType != ShopPackType.Random_Pick_One && pack.PackType != ShopPackType.FCM && pack.PackType != ShopPackType.Event && IsShopPackAvailable(pack)).ToList();
            // Random-pick-one packs that are available. When any exist they replace the tiered
            // offer further down.
            IList<string> randomIAPPackIDs = GetPackIDsWhere(pack => pack.IsIAP && pack.PackType == ShopPackType.Random_Pick_One && IsShopPackAvailable(pack)).ToList();
            
            TimedShopPackInstance timeLimitedIAPTier = null;
            // Each timed instance is sorted by its pack's type: a live, unbought tiered pack is
            // kept, and any stale pack is queued for removal.
            List<TimedShopPackInstance> availableTimedTieredShopPacks = _worldManager.GetCurrentTimedTieredShopPacks();
            List<TimedShopPackInstance> timedTieredShopPacksToRemove = new List<TimedShopPackInstance>();

            //Sort the timed packs based on their type. Find any time limited tiered packs. Remove any tiered time packs that have expired.
            foreach (TimedShopPackInstance pack in availableTimedTieredShopPacks)
            {
                ShopPackData packData = _dataManager.ShopPackDB.GetByID(pack.ShopPackID);
                
                if (packData != null)
                {
                    if (packData.PackType == ShopPackType.TieredIAP)
                    {
                        // A tiered pack stays shown until DayCreated plus OfferDuration, and only
                        // while unbought. For example, one created at 10:00 with a 24h duration is
                        // kept until 10:00 the next day.
                        DateTime packEndTime = pack.DayCreated + packData.OfferDuration;
                        if (_timeManager.GetLocalisedTime() < packEndTime && pack.AmountPurchased == 0)
                        {
                            //We already have a tiered time limited pack loaded, no need to see if there are any others to show....
                            timeLimitedIAPTier = pack;
                        }
                        else
                        {
                            timedTieredShopPacksToRemove.Add(pack);
                        }
                    }
                    else if (packData.PackType == ShopPackType.Event)
                    {
                        DateTime packEndTime = pack.DayCreated + packData.OfferDuration;
                        // An event pack is removed once it expires, once it is bought, or when no
                        // event is active or the active event is not a Challenge. Kept event packs
                        // are not added here; the event booster section adds them.
                        if (_timeManager.GetLocalisedTime() >= packEndTime || pack.AmountPurchased != 0 || !_iGEventManager.EventIsActive || _iGEventManager.ActiveIGEvent.EventType != IGEventType.Challenge)
                        {
                            timedTieredShopPacksToRemove.Add(pack);
                        }
                    }
                }
                else
                {
                    // The instance's pack no longer exists in the data, so the instance is removed
                    // as well.
                    timedTieredShopPacksToRemove.Add(pack);
                }
            }
            
            foreach (string id in randomIAPPackIDs)
            {
                packsToShow.Add(id);
                // Each random pack shown pushes the next tiered IAP time one day past the current
                // time, so no tiered pack is offered straight after it.
                _worldManager.SetNextTieredIAPTime(_timeManager.GetTime() + TimeSpan.FromDays(1));
            }
           
            //see if we need to clean up active tiered IAP packs
            if (timedTieredShopPacksToRemove.Count > 0)
            {
                bool shouldClearTier = false;
                foreach (TimedShopPackInstance instance in timedTieredShopPacksToRemove)
                {
                    // The tier check looks the pack up by the instance's ItemID. A single removed
                    // pack with Tier above zero is enough to set the flag.
                    if (!string.IsNullOrEmpty(instance.ItemID))
                    {
                        ShopPackData packData = _dataManager.ShopPackDB.GetByID(instance.ItemID);
                        if (packData != null && packData.Tier > 0)
                        {
                            shouldClearTier = true;
                        }
                    }

                    _worldManager.RemoveTimedShopPack(instance);
                }

                // The tier drops at most once per call, however many tiered packs were removed.
                if (shouldClearTier && !debugForceKeepIAPTier)
                {
                    _inventoryManager.DecrementIAPTier();
                }
            }

            //run this code when there is no tiered IAP packs to show (no random pick one packs are available)
            if (randomIAPPackIDs.Count() == 0)
            {
                // An existing unexpired tiered pack is reused, so no more than one tiered offer is
                // active at a time.
                if (timeLimitedIAPTier != null)
                {
                    packsToShow.Add(timeLimitedIAPTier.ShopPackID);
                }
                else if (_inventoryManager.GetPlayerLevel() >= TIERED_IAP_LEVEL_REQUIREMENT)
                {
                    DateTime currentTime = _timeManager.GetTime();
                    // A new tiered pack is only rolled after the scheduled time has passed. The
                    // next time is scheduled even when no valid pack was found, so an empty roll
                    // still waits a full TieredIAPTimeSpan.
                    if (currentTime > _worldManager.GetNextTieredIAPTime())
                    {
                        //Get a new tiered IAP
                        string newIAPID = GetNewValidTieredIAP();

                        //set next time for IAP
                        TimeSpan nextIAPTime = _dataManager.MiscConfigDB.Items[0].TieredIAPTimeSpan;
                        _worldManager.SetNextTieredIAPTime(currentTime + nextIAPTime);

                        // An empty ID means no candidate matched. The availability check can also
                        // create the timed instance that starts the pack's countdown.
                        if (newIAPID != "" && IsShopPackAvailable(_dataManager.ShopPackDB.GetByID(newIAPID)))
                        {
                            packsToShow.Add(newIAPID);

                            var eventData = new Dictionary<string, string>()
                            {
                                {"packID", newIAPID},
                            };
                            _statsManager.SendEvent(TrackedEvent.TieredIAPCreated, eventData);
                        }
                    }
                }
            }

            if (_iGEventManager.ShouldShowEventBoosterPack())
            {
                IList<string> eventPackIDs = GetPackIDsWhere(pack => pack.IsIAP && pack.PackType == ShopPackType.Event).ToList();

                //Set up event booster pack timings
                if (!_iGEventManager.EventPackHasBeenCreated)
                {
                    // The booster creation time is stamped only once per event, the first time the
                    // booster is shown.
                    _iGEventManager.EventPackHasBeenCreated = true;
                    _iGEventManager.EventBoosterCreateTime = _timeManager.GetTime();
                }

                int dayDuration = 24 * 3600; //24 hours
                int eventDuration = (int)_iGEventManager.ActiveIGEvent.EventDuration;
                // The booster is assumed to run for three days, and the remaining days choose the
                // pack. For example, a 7-day event (604800 s) gives (604800 - 259200) / 86400 = 4,
                // so index 4 is used when at least five event packs exist.
                int remainingEventDays = (eventDuration - 3 * dayDuration) / dayDuration; //days remaining in the event, assuming booster is active 3 days
                // Falls back to the last event pack when the computed index is negative or past
                // the end of the list.
                string eventPackID = eventPackIDs[eventPackIDs.Count - 1]; //default to the last pack - in an error case

                if (remainingEventDays >= 0 && eventPackIDs.Count > remainingEventDays)
                {
                    eventPackID = eventPackIDs[remainingEventDays];
                }

                if (IsShopPackAvailable(_dataManager.ShopPackDB.GetByID(eventPackID)))
                {
                    packsToShow.Add(eventPackID);
                }
            }

            return packsToShow;
        }

        /// <summary>
        /// Picks a random tiered IAP pack matching the player's tier, or a pack with tier 0. Its
        /// MinLevel must not exceed the player level, and it must differ from the last one picked,
        /// so the same pack is never offered twice in a row. The choice is saved as the last IAP
        /// ID. Returns an empty string when nothing qualifies.
        /// </summary>
        private string GetNewValidTieredIAP()
        {
            int playerIAPTier = _inventoryManager.GetIAPTier();
            string lastIAPID = _inventoryManager.GetLastIAPID();
            float level = _inventoryManager.GetPlayerLevel();

            IList<string> allValidTieredIAPSIDs = GetPackIDsWhere(pack => pack.IsIAP && pack.PackType == ShopPackType.TieredIAP
                && (pack.Tier == playerIAPTier || pack.Tier == 0)
                && pack.MinLevel <= level
                && pack.ID != lastIAPID).ToList();

            if (allValidTieredIAPSIDs.Count > 0)
            {
                var newIAPID = allValidTieredIAPSIDs.RandomItem();
                _inventoryManager.SetLastIAPID(newIAPID);
                return newIAPID;
            }

            return "";
        }

        /// <summary>
        /// Inactive packs are never available. Packs with an OfferDuration go through the timed
        /// check, which may create their instance. Untimed packs only need PlayerCanPurchase, and
        /// their MinLevel and MaxLevel are not checked here.
        /// </summary>
        private bool IsShopPackAvailable(ShopPackData pack)
        {
            if (!pack.Active)
                return false;

            if (pack.OfferDuration > TimeSpan.Zero)
            {
                return CheckIfAvailableAndMaybeCreateTimedShopPack(pack);
            }
            else
            {
                if (!PlayerCanPurchase(pack))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The first time a timed pack is checked, its level range is tested and a new instance is
        /// stored, stamped with the current localised time, which starts its countdown. After that,
        /// bought random, tiered and event packs stay unavailable, and any other pack is available
        /// until DayCreated plus OfferDuration. For example, a 48h offer created Monday 09:00 stays
        /// available until just before Wednesday 09:00.
        /// </summary>
        private bool CheckIfAvailableAndMaybeCreateTimedShopPack(ShopPackData shopPack)
        {
            if (!PlayerCanPurchase(shopPack))
                return false;

            TimedShopPackInstance instance = _worldManager.GetTimedInstanceForShopPackID(shopPack.ID);
            if (instance == null)
            {
                float level = _inventoryManager.GetPlayerLevel();
                // A MinLevel or MaxLevel of zero means no limit on that side.
                if (shopPack.MinLevel > 0 && level < shopPack.MinLevel)
                    return false;
                if (shopPack.MaxLevel > 0 && level > shopPack.MaxLevel)
                    return false;
                
                TimedShopPackInstance newInstance = new TimedShopPackInstance(shopPack.ID, _timeManager.GetLocalisedTime());

                _worldManager.AddTimedShopPack(newInstance);
                return true;
            }

            if (shopPack.PackType == ShopPackType.Random_Pick_One && instance.AmountPurchased != 0)
                return false;

            if (shopPack.PackType == ShopPackType.TieredIAP && instance.AmountPurchased != 0)
                return false;

            if(shopPack.PackType == ShopPackType.Event && instance.AmountPurchased != 0)
            {
                return false;
            }

            DateTime createdTime = instance.DayCreated + shopPack.OfferDuration;
            return _timeManager.GetLocalisedTime() < createdTime;
        }

        /// <summary>
        /// Lists every SKU of the matching packs, with all regular SKUs first and then all discount
        /// SKUs; empty SKUs are skipped. The query is lazy and runs the predicate twice per pack,
        /// once for each half.
        /// </summary>
        public IEnumerable<string> GetPackSkusWhere(Func<ShopPackData, bool> predicate)
        {
            return _dataManager.ShopPackDB
                .GetAllItemIDs()
                .Select(id => _dataManager.ShopPackDB.GetByID(id))
                .Where(pack => predicate(pack))
                .Select(pack => pack.SKU).Where(s => !string.IsNullOrEmpty(s))
                .Concat(_dataManager.ShopPackDB
                    .GetAllItemIDs()
                    .Select(id => _dataManager.ShopPackDB.GetByID(id))
                    .Where(pack => predicate(pack))
                    .Select(pack => pack.DiscountSKU).Where(s => !string.IsNullOrEmpty(s)));
        }

        public IEnumerable<string> GetPackIDsWhere(Func<ShopPackData, bool> predicate)
        {
            return _dataManager.ShopPackDB
                .GetAllItemIDs()
                .Select(id => _dataManager.ShopPackDB.GetByID(id))
                .Where(pack => predicate(pack))
                .Select(pack => pack.ID);
        }

        //Localized price strings of form $0.99
        public string GetLocalisedPriceStringForSKU(string sku)
        {
            return _iapManager.getLocalisedPriceString(sku);
        }

        /// <summary>
        /// Real-currency packs go to the store asynchronously, and their result arrives later
        /// through the storefront callbacks. Other currencies are settled at once. An unknown ID
        /// raises only OnPurchaseRequest.
        /// </summary>
        public void Purchase(string ID, bool forceDiscount = false)
        {
            OnPurchaseRequest?.Invoke(this, new ShopEventArgs(ID));

            ShopPackData data = _dataManager.ShopPackDB.GetByID(ID);
            if (data == null)
                return;

            if (data.PriceCurrency == Currency.RealCurrency)
            {
                AsyncPurchase(data, forceDiscount);
            }
            else
            {
                SyncPurchase(data);
            }
        }

        /// <summary>
        /// Same split as the ID overload, but soft-currency purchases use the instance's own price
        /// and contents. When the instance has no pack data, only OnPurchaseRequest is raised.
        /// </summary>
        public void Purchase(ShopItemInstance shopItemInstance, bool forceDiscount = false)
        {
            OnPurchaseRequest?.Invoke(this, new ShopEventArgs(shopItemInstance));

            ShopPackData data;
            data = shopItemInstance.ShopPackData;
            if(data != null)
            {
                if (data.PriceCurrency == Currency.RealCurrency)
                {
                    AsyncPurchase(data, forceDiscount);
                }
                else
                {
                    SyncPurchase(shopItemInstance);
                }
            }
        }

        /// <summary>
        /// Performs a purchase of the ShopPack. This is a sync operation for currencies like cat food, hearts, stars
        /// 
        /// Purchasing an IAP does NOT use this method. That one is asynchronous and involves opening the appropriate store via RunawayIAP plugin
        /// </summary>
        private void SyncPurchase(ShopPackData shopPack)
        {
            // The FCM price is used only when the player is FCM and the pack has a discount price.
            // The price is cast to long, which drops any fraction (12.7 becomes 12), and it is
            // passed negated so that the currency is spent.
            bool isFCM = _fcmManager.IsPlayerFCM() && shopPack.DiscountPrice > 0;
            float price = shopPack.GetPrice(isFCM);
            TransactionReceiptInstance receipt = _inventoryManager.ModifyCurrency(shopPack.PriceCurrency, -(long)price);

            // Contents are handed out only after the currency was taken successfully. A failed
            // deduction gives nothing and raises OnPurchaseFailed instead.
            if (receipt.TransactionSuccessful)
            {
                IList<TransactionReceiptInstance> packReceipts = GivePackContents(shopPack);

                var eventData = new Dictionary<string, string>() { { "ShopPackID", shopPack.ID } };
                _statsManager.SendEvent(TrackedEvent.ShopPurchase, eventData);

                OnPurchaseComplete?.Invoke(this, new ShopEventArgs(shopPack.ID, receipt, packReceipts));
            }
            else
            {
                OnPurchaseFailed?.Invoke(this, new ShopEventArgs(shopPack.ID));
            }
        }

        private void SyncPurchase(ShopItemInstance shopItemInstance)
        {
            // Mirrors the ShopPackData overload, but the price comes from the shop item instance
            // and the tracked ID is its ItemID.
            bool isFCM = _fcmManager.IsPlayerFCM() && shopItemInstance.ShopPackData.DiscountPrice > 0;
            float price = shopItemInstance.GetPrice(isFCM);
            TransactionReceiptInstance receipt = _inventoryManager.ModifyCurrency(shopItemInstance.ShopPackData.PriceCurrency, -(long)price);

            if (receipt.TransactionSuccessful)
            {
                IList<TransactionReceiptInstance> packReceipts = GivePackContents(shopItemInstance);

                var eventData = new Dictionary<string, string>() { { "ShopPackID", shopItemInstance.ItemID } };
                _statsManager.SendEvent(TrackedEvent.ShopPurchase, eventData);

                OnPurchaseComplete?.Invoke(this, new ShopEventArgs(shopItemInstance, receipt, packReceipts));
            }
            else
            {
                OnPurchaseFailed?.Invoke(this, new ShopEventArgs(shopItemInstance));
            }
        }

        /// <summary>
        /// Performs a RunawayIAP purchase of the ShopPack. This is an async operation, will cause the platform native purchase dialogue to open
        /// </summary>
        private void AsyncPurchase(ShopPackData shopPack, bool forceDiscount = false)
        {
            // The discount SKU is bought when the player is FCM and the pack has one, or when
            // forceDiscount is set.
            bool isFCM = _fcmManager.IsPlayerFCM() && !string.IsNullOrEmpty(shopPack.DiscountSKU);
            string sku = shopPack.GetSku(isFCM || forceDiscount);

            // With FreePurchases on, the IAP manager grants the SKU without opening the store.
            if (_globalSettings.FreePurchases)
            {
                //Give out the purchase without actually purchasing - skipping platform dialogs and calling RunawayIAP.PurchaseProduct
                _iapManager._debugGiveFreePurchase(sku);
                return;
            }

            _iapManager.PurchaseProduct(sku);
        }

        /// <summary>
        /// Gives each content entry and returns one receipt per entry, in the same order. Only
        /// currency entries get a real receipt, and every other entry adds null, so indexes stay
        /// aligned with the contents.
        /// </summary>
        private IList<TransactionReceiptInstance> GivePackContents(List<ItemInfoInstance> shopPack)
        {
            List<TransactionReceiptInstance> receipts = new List<TransactionReceiptInstance>();
            foreach ( ItemInfoInstance content in shopPack)
            {
                switch (content.ItemType)
                {
                    case ItemType.Furniture:
                        _furnitureManager.GiveFurniture(content.ItemID, content.Quantity);
                        receipts.Add(null); //Giving items does not return a receipt
                        break;
                    case ItemType.GenericCurrency:
                        receipts.Add(_inventoryManager.ModifyCurrency(content.Currency, content.Quantity, true));
                        break;
                    case ItemType.Delivery:
                        DeliveryInstance basket = _deliveryManager.GetInstantBasket(content.ItemID, false);
                        _deliveryManager.OpenEarnedDeliveryInstance(basket, true);
                        receipts.Add(null);
                        break;
                    case ItemType.CatUpgradeItem:
                        CatUpgradeItemData upgradeItemData = _dataManager.CatUpgradeItemDB.GetByID(content.ItemID);
                        _inventoryManager.ModifyItem(upgradeItemData, content.Quantity);
                        receipts.Add(null);
                        break;
                    // A cat entry always gives exactly one cat, whatever its Quantity.
                    case ItemType.Cats:
                        _itemManager.GiveItem(new ItemInfoInstance(ItemType.Cats, content.ItemID, 1), true);
                        receipts.Add(null);
                        break;
                    case ItemType.FCMSubscription:
                        // Subscriptions are given under the fixed ID "FCM", with the entry's
                        // quantity.
                        _itemManager.GiveItem(new ItemInfoInstance(ItemType.FCMSubscription, "FCM", content.Quantity), true);
                        receipts.Add(null);
                        break;
                    case ItemType.EventBooster:
                        _worldManager.GetIGEventStatus().EventBoosterActive = true;
                        receipts.Add(null);
                        break;
                    // An unsupported type throws partway through the loop. Entries before it in
                    // the list have already been given at that point.
                    default:
                        receipts.Add(null);
                        throw new NotImplementedException("ShopManager.Purchase cannot give this item type at present");
                }
            }

            return receipts;
        }

        private IList<TransactionReceiptInstance> GivePackContents(ShopPackData shopPack)
        {
            return GivePackContents(shopPack.ContentList);
        }

        private IList<TransactionReceiptInstance> GivePackContents(ShopItemInstance shopItemInstance)
        {
            return GivePackContents(shopItemInstance.ShopPackData.ContentList);
        }

        /// <summary>
        /// Finds the pack whose regular or discount SKU matches. Returns null when none matches,
        /// and SingleOrDefault throws when more than one pack shares the SKU.
        /// </summary>
        private string GetPackIDForSKU(string sku)
        {
            return _dataManager.ShopPackDB
            .GetAllItemIDs()
            .Select(id => _dataManager.ShopPackDB.GetByID(id))
            .Where(pack => pack.SKU == sku || pack.DiscountSKU == sku)
            .Select(pack => pack.ID)
            .SingleOrDefault();
        }

        private ShopPackData GetShopPackForSKU(string sku)
        {
            string id = GetPackIDForSKU(sku);
            return _dataManager.ShopPackDB.GetByID(id);
        }

        /// <summary>
        /// The three SKU lists handed to the IAP manager include only active packs, and each list
        /// carries both regular and discount SKUs.
        /// </summary>
        List<string> IRunawayStorefront.GetConsumableSkus()
        {
            return GetPackSkusWhere(pack => pack.SKUType == SKUType.Consumable && pack.Active).ToList();
        }

        List<string> IRunawayStorefront.GetNonConsumableSkus()
        {
            return GetPackSkusWhere(pack => pack.SKUType == SKUType.NonConsumable && pack.Active).ToList();
        }

        List<string> IRunawayStorefront.GetSubscriptionSkus()
        {
            return GetPackSkusWhere(pack => pack.SKUType == SKUType.Subscription && pack.Active).ToList();
        }

        void IRunawayStorefront.OnInitialiseFailed(IAPErrors error)
        {
            Debug.Log("Shop initialization failed.");
        }

        /// <summary>
        /// Called with a completed real-money SKU. In order, it sends tracking data with the
        /// localised price, gives the contents, and counts the purchase on the pack's timed
        /// instance. A tiered purchase also raises the IAP tier and schedules the next tiered offer
        /// after the shorter rush time span. The player is then marked as paid, and completion is
        /// raised with a null currency receipt, since no in-game currency was spent.
        /// </summary>
        void IRunawayStorefront.OnPurchaseCompleted(string sku)
        {
            ShopPackData shopPack = GetShopPackForSKU(sku);

            decimal salePrice = _iapManager.getLocalisedPrice(sku);
            string priceCurrencyCode = _iapManager.getLocalisedCurrencyCode(sku);

            var eventData = new Dictionary<string, string>()
            {
                { "ShopPackID", shopPack.ID },
                { "ShopPackPrice" , salePrice.ToString() },
                { "CurrencyCode", priceCurrencyCode },
                { "SKU", sku },
                { "AdjustToken", shopPack.AdjustToken }
            };

            _statsManager.SendEvent(TrackedEvent.ShopPurchase, eventData);

            IList<TransactionReceiptInstance> receipts = GivePackContents(shopPack);

            //Update stuff for timed shop packs
            TimedShopPackInstance timedShopPackInstance = GetTimedShopPackInstanceForSKU(sku);
            if (timedShopPackInstance != null)
            {
                timedShopPackInstance.AmountPurchased++;
            }

            if (shopPack.PackType == ShopPackType.TieredIAP)
            {
                _inventoryManager.IncrementIAPTier();

                TimeSpan nextIAPTime = _dataManager.MiscConfigDB.Items[0].TieredIAPRushTimeSpan;
                _worldManager.SetNextTieredIAPTime(_timeManager.GetTime() + nextIAPTime);
            }

            _inventoryManager.SetPlayerPaid();

            OnPurchaseComplete?.Invoke(this, new ShopEventArgs(shopPack.ID, null, receipts));
        }

        /// <summary>
        /// Maps each timed instance to its pack, keeps the pack whose SKU matches, and maps that
        /// pack back to its single timed instance. Returns null when none matches.
        /// </summary>
        private TimedShopPackInstance GetTimedShopPackInstanceForSKU(string sku)
        {
            return _worldManager.WorldInstance.TimedShopPackDB.Items.Select(s => GetShopPackForTimedShopPackInstance(s)).Where(s => s.SKU == sku).Select(s => GetTimedShopPackInstanceForShopPack(s)).SingleOrDefault();
        }

        private ShopPackData GetShopPackForTimedShopPackInstance(TimedShopPackInstance instance)
        {
            return _dataManager.ShopPackDB.Items.Where(s => s.ID == instance.ShopPackID).SingleOrDefault();
        }

        public TimedShopPackInstance GetTimedShopPackInstanceForShopPack(ShopPackData data)
        {
            return _worldManager.WorldInstance.TimedShopPackDB.Items.Where(i => i.ShopPackID == data.ID)
            .SingleOrDefault();

        }

        /// <summary>
        /// The pack ID stays null when the SKU is empty or unknown. OnIAPPurchaseFailed carries the
        /// store error, and OnPurchaseFailed is raised after it, for listeners that only handle
        /// shop events.
        /// </summary>
        void IRunawayStorefront.OnPurchaseFailed(string sku, IAPErrors error)
        {
            string moduleKey = null;
            if (!string.IsNullOrEmpty(sku))
            {
                moduleKey = GetPackIDForSKU(sku);
            }

            var failArgs = new IAPFailedEventArgs(moduleKey, error);
            OnIAPPurchaseFailed?.Invoke(this, failArgs);

            OnPurchaseFailed?.Invoke(this, new ShopEventArgs(moduleKey));
        }

        public void InitialisePurchasing()
        {
            _iapManager.InitialisePurchasing(this, _platformServer);
        }

        /// <summary>
        /// The order matters here. Purchasing starts first. A newer shop listing version forces a
        /// full reload, then the saved items are loaded and reset if stale, and last every content
        /// list is filled for the purchase checks.
        /// </summary>
        public void GameStarted()
        {
            _iapManager.InitialisePurchasing(this, _platformServer);

            if (HasShopDataUpdated())
            {
                ForceReloadShop();
            }

            LoadShopItemInstances();

            //We need to populate empty content lists for every shop pack so that things like contents listing and the confirmation popup can work
            CacheItemInfoForShopPacks();
        }

        /* This method returns true if the shop needs to be re-configured, i.e. it is empty or holds items created on an earlier day */
        public bool CheckShopDailyReset()
        {
            // An empty shop counts as needing a reset. Only the calendar date is compared, so an
            // item made at 23:59 is stale one minute later.
            if (!_shopItemInstances.Any())
                return true;

            for(int i = 0; i < _shopItemInstances.Count(); i++)
            {
                if (_shopItemInstances[i].DayCreated.Date != _timeManager.GetLocalisedTime().Date)
                {
                    return true;
                }
            }

            return false;
        }

        //Checks to see if the player update version stored on the device is the same as the available version stored on the server
        public bool HasShopDataUpdated()
        {
            // Reading the config version also copies it into the delivery tracker's
            // DeliveryVersionNumber. When it is higher than the locally saved shop version, it is
            // saved and true is returned. For example, local 3 and config 4 saves 4 and returns
            // true, so the next call returns false.
            int currentVersionLocal = _inventoryManager.GetCurrentShopVersion();
            
            int version = _worldManager.GetEarnedDeliveryTrackerInstance().DeliveryVersionNumber = _dataManager.MiscConfigDB.Items[0].ShopListingVersionNumber;
            if (version > currentVersionLocal)
            {
                SetShopDataUpdated();
                return true;
            }

            return false;
        }

        public void SetShopDataUpdated()
        {
            // Saves the config's shop listing version as the player's shop version, and copies it
            // into the delivery tracker as well.
            _inventoryManager.SetShopVersion(_worldManager.GetEarnedDeliveryTrackerInstance().DeliveryVersionNumber = _dataManager.MiscConfigDB.Items[0].ShopListingVersionNumber);
        }

        /// <summary>
        /// Replaces the non-IAP items: old ones are removed from the world and from the list before
        /// new ones are made.
        /// </summary>
        public void GetNewItems()
        {
            RemoveNonIAPShopItems();
            CreateNewShopItems();
        }

        private void LoadShopItemInstances()
        {
            // Takes the saved items from the world, then rerolls them when they are empty or were
            // made on an earlier day.
            _shopItemInstances = _worldManager.GetAllShopItems(false);

            if (CheckShopDailyReset())
            {
                GetNewItems();
            }
        }

        /* This method should be used when the server pushes new items - worldinstance does not know how many of which items we already have */
        private void RemoveNonIAPShopItems()
        {
            // Each item is removed from the world first, and the list is then cleared as a whole,
            // so the loop never changes the collection it walks.
            foreach (ShopItemInstance instance in _shopItemInstances)
            {
                _worldManager.RemoveShopItem(instance);
            }

            _shopItemInstances.Clear();
        }

        private void CreateNewShopItems()
        {
            List<ShopPackData> upgradeItems = _dataManager.ShopPackDB.Items.Where(i => i.PackType == ShopPackType.Item).ToList();
            // One upgrade slot is made per Item pack, limited by how many upgrade items are
            // available. The slot index sets the rarity band in GetUpgradeItem.
            for (int i = 0; i < Mathf.Min(_itemManager.GetAvailableCatUpgradeItems().Count, upgradeItems.Count()); i++)
            {
                ShopItemInstance newInstance = MakeUpgradeItemPackInstance(i);
                _shopItemInstances.Add(newInstance);
                _worldManager.AddShopItem(newInstance);
            }

            List<ShopPackData> deliveryItems = _dataManager.ShopPackDB.Items.Where(i => i.PackType == ShopPackType.Delivery).ToList();
            for (int i = 0; i < deliveryItems.Count(); i++)
            {
                ShopItemInstance newInstance = MakeDeliveryPackInstance(deliveryItems[i]);
                _shopItemInstances.Add(newInstance);
                _worldManager.AddShopItem(newInstance);
            }

            // One furniture slot is made per Customisation pack. For FCM players the last slot
            // offers FCM-only furniture. For example, with three packs, slots 0 and 1 are regular
            // and slot 2 is FCM.
            List<ShopPackData> furnitureItems = _dataManager.ShopPackDB.Items.Where(i => i.PackType == ShopPackType.Customisation).ToList();
            for (int i = 0; i < furnitureItems.Count(); i++)
            {
                ShopItemInstance newInstance = MakeFurniturePackInstance(_fcmManager.IsPlayerFCM() && i + 1 == furnitureItems.Count());
                // Each item is added to the list before the next one is picked, so
                // IsFurnitureItemAvailableForPurchase skips furniture already in the shop.
                _shopItemInstances.Add(newInstance);
                _worldManager.AddShopItem(newInstance);
            }

            CacheItemInfoForShopPacks();
        }

        private ShopItemInstance MakeDeliveryPackInstance(ShopPackData data)
        {
            // DayCreated is set again in the initializer, after the constructor has run.
            return new ShopItemInstance(data, _timeManager.GetLocalisedTime(), true)
            { DayCreated = _timeManager.GetLocalisedTime() };
        }

        
        private ShopItemInstance MakeUpgradeItemPackInstance(int index)
        {
            CatUpgradeItemData upgradeItemData = GetUpgradeItem(index);
            return new ShopItemInstance(upgradeItemData, _timeManager.GetLocalisedTime());
        }

        private ShopItemInstance MakeFurniturePackInstance(bool fcmPack = false)
        {
            FurnitureItemData furnitureItemData = GetRandomFurnitureItem(fcmPack);
            return new ShopItemInstance(furnitureItemData, _timeManager.GetLocalisedTime());
        }

        /// <summary>
        /// Rarity bands by slot are: 0 Common, 1 Common or Uncommon, 2 Uncommon or Rare, 3 Epic or
        /// Legendary, any other index Common. When a band is empty, the index drops by one and the
        /// lower band is tried. For example, slot 3 with no Epic or Legendary items tries Uncommon
        /// or Rare next, and a negative index takes the Common branch.
        /// </summary>
        private CatUpgradeItemData GetUpgradeItem(int index)
        {
            int playerLevel = (int)_inventoryManager.GetPlayerLevel();
            //Get list of items of a certain rarity (based on index)
            List<CatUpgradeItemData> validItems = new List<CatUpgradeItemData>();

            while(!validItems.Any())
            {
                //try to get a common item for shop offering item with index of 0
                if (index == 0)
                {
                    validItems = _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { ItemRarity.Common });
                }
                else if (index == 1)
                {
                    validItems = _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { ItemRarity.Common, ItemRarity.Uncommon });
                }
                else if (index == 2)
                {
                    validItems = _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { ItemRarity.Uncommon, ItemRarity.Rare });
                }
                else if (index == 3)
                {
                    validItems = _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { ItemRarity.Epic,  ItemRarity.Legendary });
                }
                else
                {
                    validItems = _itemManager.GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { ItemRarity.Common});
                }

                //try to get the next rarity down if this fails
                index--;
            }

            //Select random item out of valid items
            CatUpgradeItemData newItem = validItems[UnityEngine.Random.Range(0, validItems.Count())];
            // Items already in the shop are dropped from the candidates and another is drawn. When
            // only one candidate is left it is returned, even if it is a duplicate.
            while (CheckForItemDuplicate(newItem))
            {
                //try to get another item
                if (validItems.Count() <= 1)
                {
                    break;
                }
                validItems.Remove(newItem);
                newItem = validItems[UnityEngine.Random.Range(0, validItems.Count())];
            }

            return newItem;
        }

        private FurnitureItemData GetRandomFurnitureItem(bool fcmPack = false)
        {
            return _dataManager.FurnitureDB.Items.Where(item => IsFurnitureItemAvailableForPurchase(item) && item.IsFCMCustomisation == fcmPack).ToList().RandomItem();
        }

        private bool IsFurnitureItemAvailableForPurchase(FurnitureItemData item)
        {
            // The level limit is the player level, raised to at least
            // CONSIDERED_LEVEL_FOR_FURNITURE: a level 2 player sees items unlocked up to level 4,
            // a level 7 player up to 7. Only shop-rotation furniture qualifies. Items already in
            // the shop, and walls or floors the player owns, are excluded.
            if (item.LevelUnlocked <= Mathf.Max((int)_inventoryManager.GetPlayerLevel(), CONSIDERED_LEVEL_FOR_FURNITURE) && item.ObtainMethod == FurnitureObtainMethod.ShopRotation && !_shopItemInstances.Any(i => i.ItemID == item.ID) && !(IsFurnitureWallOrFloor(item) && _inventoryManager.GetFurnitureQuantityForID(item.ID) > 0))
                return true;

            return false;
        }

        private bool IsFurnitureWallOrFloor(FurnitureItemData item)
        {
            return item.FurnitureType == FurnitureType.WorldFloor || item.FurnitureType == FurnitureType.WorldWall;
        }

        private bool CheckForItemDuplicate(CatUpgradeItemData item)
        {
            return CheckShopContainsItem(item.ID);
        }

        private bool CheckForFurnitureDuplicate(FurnitureItemData item)
        {
            return CheckShopContainsItem(item.ID);
        }

        public IList<ShopItemInstance> GetNonIAPInstances()
        {
            return _shopItemInstances;
        }

        /// <summary>
        /// Compares only the first content entry of each item, so every shop item needs a non-empty
        /// content list.
        /// </summary>
        public bool CheckShopContainsItem(string itemID)
        {
            foreach(ShopItemInstance instance in _shopItemInstances)
            {
                if(instance.ShopPackData.ContentList[0].ItemID == itemID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool PlayerCanPurchase(string sku)
        {
            ShopPackData pack = GetShopPackForSKU(sku);

            return PlayerCanPurchase(pack);
        }

        /// <summary>
        /// A pack is blocked when it holds a cat the player has already unlocked, or furniture that
        /// PlayerCanPurchasePackContainingFurnitureID rejects. Other content types never block. The
        /// content list must be filled first, which CacheItemInfoForShopPacks does.
        /// </summary>
        public bool PlayerCanPurchase(ShopPackData packData)
        {
            foreach (ItemInfoInstance content in packData.ContentList)
            {
                if (content.ItemType == ItemType.Cats)
                {
                    string catID = content.ItemID;
                    if (PlayerCanPurchasePackContainingCatID(catID))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (content.ItemType == ItemType.Furniture)
                {
                    string furnitureID = content.ItemID;
                    if (!PlayerCanPurchasePackContainingFurnitureID(furnitureID))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool PlayerCanPurchasePackContainingCatID(string catID)
        {
            return !_worldManager.HasPlayerUnlockedCat(catID);
        }

        public bool PlayerCanPurchasePackContainingFurnitureID(string furnitureID)
        {
            var itemData = _dataManager.FurnitureDB.GetByID(furnitureID);
            // Furniture that is neither a wall, a floor nor one-off can always be bought again.
            // Walls, floors and one-off pieces can be bought only while not yet unlocked.
            return (itemData.FurnitureType != FurnitureType.WorldWall && itemData.FurnitureType != FurnitureType.WorldFloor && !itemData.OneOff) || !_worldManager.HasUnlockedFurnitureForID(furnitureID);
        }

        /// <summary>
        /// Shows a localised alert saying the promoted purchase cannot be made. The SKU is not
        /// used.
        /// </summary>
        public void OnPromotedPurchaseBlocked(string sku)
        {
            string title = _localizationManager.GetString("SHOP_CANNOT_PURCHASE_TITLE");
            string desc = _localizationManager.GetString("SHOP_CANNOT_PURCHASE_DESC");
            _modalDialogueManager.CreateAlertDialogue(title, desc, null);
        }
    }
}
