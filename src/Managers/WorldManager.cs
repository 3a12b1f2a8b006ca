/*
 * Holds one WorldInstance with the game's world state and gives typed ways to read and change its
 * parts: schedule times, cats, regular and VIP customers, placed and stored furniture, deliveries,
 * collectibles, timed events, goals, shop items, timed shop packs, unclaimed rewards, news and FCM
 * data. Nearly every method reaches through _worldInstance to one sub-object or instance database
 * and calls its AddInstance, RemoveInstance, GetByItemID or Items. The manager keeps no other
 * state. Most list getters return new lists, but some methods return live sub-objects.
 * InitialiseState and the WorldInstance setter both replace the whole world, so any sub-object a
 * caller fetched before either call no longer belongs to the current world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Instances;
using CatCafe.Enums;
using UnityEngine;
using CatCafe.Data;
using CatCafe;
using Zenject;

namespace CatCafe.Managers
{
    /*
     * Keeps track of and manages the world state.
     */
	public class WorldManager
	{
        #region Properties
        /// <summary>
        /// The setter swaps in a whole new world object, so every later call works on that object
        /// and sub-objects fetched before the swap belong to the old one.
        /// </summary>
        public WorldInstance WorldInstance { get { return _worldInstance; } set { _worldInstance = value; } }
        #endregion

        #region Internal Variables
        /// <summary>
        /// Starts as a fresh WorldInstance, so the manager is usable before InitialiseState is
        /// called.
        /// </summary>
        WorldInstance _worldInstance = new WorldInstance();
        #endregion

        public void InitialiseState()
        {
            // Discards all world state at once; references returned earlier, such as from
            // GetInventory or GetScheduleInstance, still point at the old objects.
            _worldInstance = new WorldInstance();
        }

        public void InitializeInventory(List<CatUpgradeItemData> itemDataList)
        {
            // Forwards to the inventory of the current world, so call it after InitialiseState or
            // a world swap, not before.
            _worldInstance.InventoryInstance.InitializeInventory(itemDataList);
        }

        public DateTime GetLastUniqueCustomerArrivalTime()
        {
            return _worldInstance.ScheduleInstance.LastUniqueCustomerArrivalTime;
        }

        public void SetLastUniqueCustomerArrivalTime(DateTime newTime)
        {
            _worldInstance.ScheduleInstance.LastUniqueCustomerArrivalTime = newTime;
        }

        public DateTime GetLastVIPArrivalTime()
        {
            return _worldInstance.ScheduleInstance.LastVIPArrivalTime;
        }

        public void SetLastVIPArrivalTime(DateTime newTime)
        {
            _worldInstance.ScheduleInstance.LastVIPArrivalTime = newTime;
        }

        public DateTime GetLastVideoMinigamePlayTime()
        {
            return _worldInstance.ScheduleInstance.LastVideoMinigamePlayTime;
        }

        /// <summary>
        /// Writes the same field that GetLastVideoMinigamePlayTime reads; the method name is used
        /// as it stands.
        /// </summary>
        public void SetLastVideoMinigemaPlayTime(DateTime newTime)
        {
            _worldInstance.ScheduleInstance.LastVideoMinigamePlayTime = newTime;
        }

        public DateTime GetNextTieredIAPTime()
        {
            return _worldInstance.ScheduleInstance.NextTieredIAPTime;
        }

        public void SetNextTieredIAPTime(DateTime newTime)
        {
            _worldInstance.ScheduleInstance.NextTieredIAPTime = newTime;
        }

        public DateTime GetLastSnapshotIncentivisedShareTime()
        {
            return _worldInstance.ScheduleInstance.LastSnapshotIncentivisedShareTime;
        }

        public void SetLastSnapshotIncentivisedShareTime(DateTime newTime)
        {
            _worldInstance.ScheduleInstance.LastSnapshotIncentivisedShareTime = newTime;
        }

        public TimeSpan GetCheatedTime()
        {
            // Returns the running total built up by CheatTime.
            return _worldInstance.ScheduleInstance.TimeCheated;
        }

        public ScheduleInstance GetScheduleInstance()
        {
            // Returns the live schedule object, so writes through it change world state directly.
            return _worldInstance.ScheduleInstance;
        }

        public void CheatTime(TimeSpan cheatTime)
        {
            // Adds to the total rather than replacing it: two calls of one hour each raise
            // TimeCheated by two hours.
            _worldInstance.ScheduleInstance.TimeCheated += cheatTime;
        }

        /*
         * Use item type enums to get a list of things like all cats in the world.
         */
        public List<ItemInstance> GetAllItemsOfType(ItemType itemType)
        {
            // Each case builds a new list of base-type ItemInstance; any item type other than the
            // three listed gives null, so callers must check for it.
            switch (itemType)
            {
                case ItemType.Cats:
                    // Goes through GetAllCats, which already copies, and ConvertAll then makes a
                    // second new list.
                    return GetAllCats().ConvertAll<ItemInstance>(i => i);
                case ItemType.Furniture:
                    return _worldInstance.FurnitureInstanceDB.Items.ConvertAll<ItemInstance>(i => i);
                case ItemType.FurnitureStorage:
                    return _worldInstance.FurnitureStorageDB.Items.ConvertAll<ItemInstance>(i => i);
                default:
                    return null;
            }
        }

        public List<CollectibleInstance> GetAllCollectables()
        {
            // Copies the items so callers can change the returned list without touching the
            // database.
            return new List<CollectibleInstance>(_worldInstance.CollectibleInstanceDB.Items);
        }

        public void AddCat(CatInstance cat)
        {
            // Cats are unique by ItemID: if one with the same ItemID already exists, the new
            // instance is dropped and no error is raised.
            if (_worldInstance.CatInstanceDB.GetByItemID(cat.ItemID) != null)
            {
                // Unlocking multiple of the same token doesn't give any benefit.
                return;
            }

            _worldInstance.CatInstanceDB.AddInstance(cat);
        }

        public CatInstance GetCatForItemID(string id)
        {
            return _worldInstance.CatInstanceDB.GetByItemID(id);
        }

        public CatInstance GetCatForInstanceID(string id)
        {
            return _worldInstance.CatInstanceDB.GetByUniqueID(id);
        }

        public List<CatInstance> GetAllCats()
        {
            // The copy lets callers add or remove cats while looping over the result.
            return new List<CatInstance>(_worldInstance.CatInstanceDB.Items);
        }

        public bool HasPlayerUnlockedCat(string catID)
        {
            // Matches on the cat's data ID, not on ItemID as AddCat does, and stops at the first
            // match.
            foreach(CatInstance c in GetAllCats())
            {
                if (c.Data.ID == catID)
                {
                    return true;
                }
            }

            return false;
        }

        public List<CatInstance> GetExcessCats()
        {
            // Keeps only cats whose IsExcessCat flag is set and copies them into a new list.
            return new List<CatInstance>(_worldInstance.CatInstanceDB.Items.Where(i => i.IsExcessCat));
        }

        public void AddCustomer(CustomerInstance customer)
        {
            _worldInstance.CustomerInstanceDB.AddInstance(customer);
        }

        public CustomerInstance GetCustomerForItemID(string id)
        {
            // Searches only the regular customer database, while GetCustomerForInstanceID also
            // covers VIP customers.
            return _worldInstance.CustomerInstanceDB.GetByItemID(id);
        }

        public CustomerInstance GetCustomerForInstanceID(string id)
        {
            // Searches the merged list from GetAllCustomers, so VIP customers are found too; gives
            // null when no InstanceID matches.
            return GetAllCustomers().Where(i => i.InstanceID == id).FirstOrDefault();
        }

        public List<CustomerInstance> GetAllCustomers()
        {
            // Both databases are copied before merging, so the result is independent of later adds
            // or removes.
            var customerInstances = _worldInstance.CustomerInstanceDB.Items.ToList();
            var vipCustomerInstances = _worldInstance.VIPCustomerDB.Items.ToList();

            //Merge the two lists. Wih our naming scheme so far, this would technically just be returning CustomerInstances, but I've used it to be explicit.
            var customers = new List<CustomerInstance>(customerInstances);
            // VIP customers are appended after the regular ones, so regular customers always come
            // first in the result.
            foreach (var c in vipCustomerInstances)
            {
                customers.Add(c);
            }
            return customers;
        }

        public List<CustomerInstance> GetAllCustomersInWorld()
        {
            // Same merge as GetAllCustomers, but each database is first filtered to instances
            // whose IsInWorld is set.
            var customerInstances = _worldInstance.CustomerInstanceDB.Items.Where(i => i.IsInWorld).ToList();
            var vipCustomerInstances = _worldInstance.VIPCustomerDB.Items.Where(i => i.IsInWorld).ToList();

            //Merge the two lists. Wih our naming scheme so far, this would technically just be returning CustomerInstances, but I've used it to be explicit.
            var customers = new List<CustomerInstance>(customerInstances);
            foreach (var c in vipCustomerInstances)
            {
                customers.Add(c);
            }
            return customers;
        }

        public List<CustomerInstance> GetAllNonVIPCustomersInWorld()
        {
            // Only the regular customer database is read, so VIP customers in the world are left
            // out.
            return _worldInstance.CustomerInstanceDB.Items.Where(i => i.IsInWorld).ToList();
        }

        public InventoryInstance GetInventory()
        {
            // Returns the live inventory object, not a copy.
            return _worldInstance.InventoryInstance;
        }

        public IGEventTrackerInstance GetIGEventStatus()
        {
            return _worldInstance.IGEventTrackerInstance;
        }

        public IGEventTrackerInstance ResetIGEventStatus()
        {
            // Replaces the tracker with a new one; anyone still holding the old tracker will not
            // see later changes.
            _worldInstance.IGEventTrackerInstance = new IGEventTrackerInstance();
            return _worldInstance.IGEventTrackerInstance;
        }

        public void RemoveCustomer(CustomerInstance instance)
        {
            // Removes only from the regular customer database; VIP customers are held in
            // VIPCustomerDB and this call does not touch it.
            _worldInstance.CustomerInstanceDB.RemoveInstance(instance);
        }

        public void RemoveCat(CatInstance instance)
        {
            // The record is removed first, then the scene object is destroyed when one is
            // attached; Unity performs the Destroy at the end of the frame.
            _worldInstance.CatInstanceDB.RemoveInstance(instance);

            if(instance.Behaviour != null)
            {
                GameObject.Destroy(instance.Behaviour.gameObject);
            }
        }

        public void AddFurnitureToWorld(FurnitureInstance furniture)
        {
            _worldInstance.FurnitureInstanceDB.AddInstance(furniture);
        }

        public void RemoveFurnitureFromWorld(FurnitureInstance furniture)
        {
            _worldInstance.FurnitureInstanceDB.RemoveInstance(furniture);
        }

        // Add furniture instance to furniture storage instance
        public void AddFurnitureToStorage(FurnitureInstance furniture)
        {
            // Stores exactly one unit.
            AddFurnitureToStorage(furniture, 1);
        }

        public void AddFurnitureToStorage(FurnitureInstance furniture, int quantity)
        {
            // Storage records are keyed by ItemID; a missing record is created on demand below.
            FurnitureStorageInstance storageInstance = _worldInstance.FurnitureStorageDB.GetByItemID(furniture.ItemID);
            if (storageInstance == null)
            {                
                // The cast throws if the furniture's Data is not a FurnitureItemData.
                storageInstance = CreateFurnitureStorage((FurnitureItemData)furniture.Data);
            }
            // Adds to whatever the record already holds: with 2 stored and a quantity of 3,
            // Quantity becomes 5.
            storageInstance.Quantity += quantity;
        }

        public FurnitureStorageInstance CreateFurnitureStorage(FurnitureItemData furnitureData)
        {
            // Adds the new storage record to the database and returns what AddInstance gives back.
            return _worldInstance.FurnitureStorageDB.AddInstance(new FurnitureStorageInstance(furnitureData));
        }

        public FurnitureStorageInstance GetFurnitureStorageForData(FurnitureItemData furnitureData)
        {
            // Get-or-create: asking about furniture with no record adds a new storage record as a
            // side effect.
            FurnitureStorageInstance instance = _worldInstance.FurnitureStorageDB.GetByItemID(furnitureData.ID);
            if (instance == null)
            {
                return CreateFurnitureStorage(furnitureData);
            }
            return instance;
        }

        public long GetFurnitureQuantityStoredForID(string id)
        {
            FurnitureStorageInstance instance = _worldInstance.FurnitureStorageDB.GetByItemID(id);
            if (instance == null)
            {
                // Missing records count as zero stored, and no record is created here.
                return 0;
            }
            return instance.Quantity;
        }

        public int GetFurnitureQuantityInWorldForID(string id)
        {
            // Counts placed furniture whose ItemID matches exactly; the result is 0 when none is
            // placed.
            var furnitureInWorld = GetAllFurnitureInWorld()
                .Where(f => f.ItemID == id);

            return furnitureInWorld.Count();
        }

        public bool HasUnlockedFurnitureForID(string id)
        {
            int furnitureInWorldCount = GetFurnitureQuantityInWorldForID(id);
            FurnitureStorageInstance storedInstance = _worldInstance.FurnitureStorageDB.GetByItemID(id);

            // Without a storage record the answer is false even when copies are placed in the
            // world.
            if (storedInstance == null)
            {
                return false;
            }

            long storedCount = storedInstance.Quantity;
            // For example, 2 placed and a record holding 0 gives a total of 2, so the furniture
            // counts as unlocked.
            long totalQuanity = furnitureInWorldCount + storedCount;

            return (totalQuanity > 0);
        }

        public List<FurnitureInstance> GetAllFurnitureInWorld()
        {
            return new List<FurnitureInstance>(_worldInstance.FurnitureInstanceDB.Items);
        }

        public void AddCatInteraction(CatInteractionInstance interaction)
        {
            _worldInstance.CatInteractionInstanceDB.AddInstance(interaction);
        }

        public void RemoveCatInteraction(CatInteractionInstance interaction)
        {
            _worldInstance.CatInteractionInstanceDB.RemoveInstance(interaction);
        }

        public List<CatInteractionInstance> GetAllCatInteractions()
        {
            // Copies the interactions so callers can loop over them while interactions are added
            // or removed.
            return new List<CatInteractionInstance>(_worldInstance.CatInteractionInstanceDB.Items);
        }

        /*
         * Tracked event methods.
         */
        public void NewInteraction()
        {
            // Each call raises the customer interaction count by one; GetTotalInteractionCount
            // reads the same counter.
            IncrementEvent(TrackedEvent.CustomerInteraction);
        }

        public int GetTotalInteractionCount()
        {
            return GetEventCount(TrackedEvent.CustomerInteraction);
        }

        public int GetNumMinigamesCompleted()
        {
            // Reads the Minigame counter; nothing in this class increments it, so it only changes
            // through IncrementEvent.
            return GetEventCount(TrackedEvent.Minigame);
        }

        public void IncrementSessionCount()
        {
            IncrementEvent(TrackedEvent.SessionStarted);
        }

        public int GetSessionCount()
        {
            return GetEventCount(TrackedEvent.SessionStarted);
        }

        public void IncrementEvent(TrackedEvent trackedEvent)
        {
            // All tracked counters go through the statistics instance, keyed by the TrackedEvent
            // value.
            _worldInstance.PlayerStatisticsInstance.IncrementStatistic(trackedEvent);
        }

        public int GetEventCount(TrackedEvent trackedEvent)
        {
            return _worldInstance.PlayerStatisticsInstance.GetStatistic(trackedEvent);
        }

        public EarnedDeliveryTrackerInstance GetEarnedDeliveryTrackerInstance()
        {
            return _worldInstance.EarnedDeliveryTrackerInstance;
        }

        public FreeDeliveryTrackerInstance GetFreeDeliveryTrackerInstance()
        {
            return _worldInstance.FreeDeliveryTrackerInstance;
        }

        public List<DeliveryInstance> GetAllEarnedDeliveries()
        {
            // Copies the earned deliveries into a new list.
            return _worldInstance.EarnedDeliveryTrackerInstance.EarnedDeliveries.Items.ToList();
        }

        public List<DeliveryInstance> GetAllFreeDeliveries()
        {
            // Reads through GetFreeDeliveryTrackerInstance, which returns the same tracker as the
            // field used by the other free-delivery methods.
            return GetFreeDeliveryTrackerInstance().CurrentDeliveries.Items.ToList();
        }

        public DeliveryInstance GetEarnedDeliveryForItemID(string id)
        {
            return _worldInstance.EarnedDeliveryTrackerInstance.EarnedDeliveries.GetByItemID(id);
        }

        public DeliveryInstance GetFreeDeliveryForItemID(string id)
        {
            return _worldInstance.FreeDeliveryTrackerInstance.CurrentDeliveries.GetByItemID(id);
        }

        public void AddEarnedDelivery(DeliveryInstance delivery)
        {
            _worldInstance.EarnedDeliveryTrackerInstance.EarnedDeliveries.AddInstance(delivery);
        }

        public void AddFreeDelivery(DeliveryInstance delivery)
        {
            _worldInstance.FreeDeliveryTrackerInstance.CurrentDeliveries.AddInstance(delivery);
        }

        public void RemoveEarnedDelivery(DeliveryInstance delivery)
        {
            _worldInstance.EarnedDeliveryTrackerInstance.EarnedDeliveries.RemoveInstance(delivery);
        }

        public void RemoveFreeDelivery(DeliveryInstance delivery)
        {
            _worldInstance.FreeDeliveryTrackerInstance.CurrentDeliveries.RemoveInstance(delivery);
        }

        /*
         * Collectables.
         */
        public void AddCollectibleToWorld(CollectibleInstance collectibleInstance)
        {
            _worldInstance.CollectibleInstanceDB.AddInstance(collectibleInstance);
        }

        public void RemoveCollectibleFromWorld(CollectibleInstance collectibleInstance)
        {
            _worldInstance.CollectibleInstanceDB.RemoveInstance(collectibleInstance);
        }
        
        public void AddTimedEvent(TimedEventInstance timedEventInstance)
        {
            // Only one timed event per event type may exist: a second one of the same type is
            // ignored without error.
            if(GetTimedEventInstanceForEventType(timedEventInstance.EventType) != null)
            {
                // There is already an event of this type active.
                return;
            }

            _worldInstance.TimedEventInstanceDB.AddInstance(timedEventInstance);
        }

        public void RemoveTimedEvent(TimedEventInstance timedEventInstance)
        {
            _worldInstance.TimedEventInstanceDB.RemoveInstance(timedEventInstance);
        }

        public TimedEventInstance GetTimedEventInstanceForEventType(TimedEventType timedEventType)
        {
            // Returns the first event of the given type, or null when none exists.
            return _worldInstance.TimedEventInstanceDB.Items.Where(i => i.EventType == timedEventType).FirstOrDefault();
        }

        /*
         * Goals.
         */
        public void AddGoal(GoalInstance instance)
        {
            _worldInstance.GoalInstanceDB.AddInstance(instance);
        }

        public void RemoveGoal(GoalInstance instance)
        {
            _worldInstance.GoalInstanceDB.RemoveInstance(instance);
        }

        public List<GoalInstance> GetAllGoals()
        {
            return new List<GoalInstance>(_worldInstance.GoalInstanceDB.Items);
        }

        public void SetCustomisationID(FurnitureType furnitureType, string id)
        {
            // Only floor and wall types are stored; any other furniture type leaves state
            // unchanged.
            switch (furnitureType)
            {
                case FurnitureType.WorldFloor:
                    {
                        _worldInstance.EnvironmentCustomisationInstance.FloorID = id;
                        break;
                    }
                case FurnitureType.WorldWall:
                    {
                        _worldInstance.EnvironmentCustomisationInstance.WallID = id;
                        break;
                    }
            }
        }

        public string GetCustomisationID(FurnitureType furnitureType)
        {
            switch (furnitureType)
            {
                case FurnitureType.WorldFloor:
                    {
                        return _worldInstance.EnvironmentCustomisationInstance.FloorID;
                    }
                case FurnitureType.WorldWall:
                    {
                        return _worldInstance.EnvironmentCustomisationInstance.WallID;
                    }
            }
            
            // Any type other than floor or wall logs a warning and gives null.
            Debug.LogWarningFormat("No ID found for furniture type {0}", furnitureType.ToString());
            return null;
        }

        #region Shop Methods     
        public void AddShopItem(ShopItemInstance itemInstance)
        {
            _worldInstance.ShopItemInstanceDB.AddInstance(itemInstance);
        }

        public ShopItemInstance GetShopItemFromID(string id)
        {
            return _worldInstance.ShopItemInstanceDB.GetByItemID(id);
        }

        public List<ShopItemInstance> GetAllShopItems(bool canModify = false)
        {
            // With canModify true the live list is returned, so changes to it change world state;
            // otherwise the caller gets a copy.
            if(canModify)
            {
                return _worldInstance.ShopItemInstanceDB.Items;
            }
            else
            {
                return new List<ShopItemInstance>(_worldInstance.ShopItemInstanceDB.Items);
            }
        }

        public void RemoveShopItem(ShopItemInstance itemInstance)
        {
            _worldInstance.ShopItemInstanceDB.RemoveInstance(itemInstance);
        }

        public void RemoveAllShopItems()
        {
            // Empties the database's item list in place.
            _worldInstance.ShopItemInstanceDB.Items.Clear();
        }
        #endregion

        #region VIP Customer Methods

        public void AddVIPCustomer(VIPCustomerInstance vipCustomerInstance)
        {
            _worldInstance.VIPCustomerDB.AddInstance(vipCustomerInstance);
        }

        public VIPCustomerInstance GetVIPCustomerFromID(string vipID)
        {
            // Looks VIP customers up by ItemID.
            return _worldInstance.VIPCustomerDB.GetByItemID(vipID);
        }

        public List<VIPCustomerInstance> GetAllVIPCustomerInstances()
        {
            return _worldInstance.VIPCustomerDB.Items.ToList();
        }

        #endregion

        #region Timed Shop Packs Methods

        public void AddTimedShopPack(TimedShopPackInstance timedShopPack)
        {
            _worldInstance.TimedShopPackDB.AddInstance(timedShopPack);
        }

        public void RemoveTimedShopPack(TimedShopPackInstance shopPack)
        {
            _worldInstance.TimedShopPackDB.RemoveInstance(shopPack);
        }

        public void RemoveAllTimedShopPacks()
        {
            // Empties the timed shop pack list in place.
            _worldInstance.TimedShopPackDB.Items.Clear();
        }

        public TimedShopPackInstance GetTimedInstanceForShopPackID(string shopPackID)
        {
            // SingleOrDefault gives null when no pack matches and throws when more than one pack
            // has the same ShopPackID.
            return _worldInstance.TimedShopPackDB.Items.Where(s => s.ShopPackID == shopPackID).SingleOrDefault();
        }

        public List<TimedShopPackInstance> GetCurrentTimedTieredShopPacks()
        {
            return _worldInstance.TimedShopPackDB.Items.ToList();
        }
        #endregion

        #region Storing Rewards Methods

        public void AddUnclaimedReward(GoalInstance goalReward)
        {
            // No duplicate check is made, so the same goal can be listed more than once.
            _worldInstance.UnclaimedRewards.UnclaimedRewardList.Add(goalReward);
        }

        public List<GoalInstance> GetUnclaimedRewards()
        {
            // Returns a copy, so claiming rewards while looping over the result is allowed.
            return _worldInstance.UnclaimedRewards.UnclaimedRewardList.ToList();
        }

        public void RemoveUnclaimedReward(GoalInstance goalReward)
        {
            // List.Remove takes out only the first matching entry.
            _worldInstance.UnclaimedRewards.UnclaimedRewardList.Remove(goalReward);
        }

        #endregion

        #region News Methods
        public DateTime GetLastRegisteredNewsStoryDate()
        {
            return _worldInstance.NewsTrackerInstance.LastNewsStoryDateTime;
        }

        public void SetLastRegisteredNewsStoryDate(DateTime dateTime)
        {
            _worldInstance.NewsTrackerInstance.LastNewsStoryDateTime = dateTime;
        }
        #endregion

        // Free cat month methods

        public bool GetIsPlayerFCM()
        {
            // Reads the active flag of the current FCM instance.
            return _worldInstance.FCMInstance.FCMActive;
        }
        public void SetFCMActiveStatus(bool isActive)
        {
            _worldInstance.FCMInstance.FCMActive = isActive;
        }

        public long GetFCMDaysRenewedFor()
        {
            return _worldInstance.FCMInstance.DaysRenewedFor;
        }

        public void RenewFCMForDays(long days)
        {
            // Overwrites rather than adds: renewing for 30 days and then for 7 leaves 7.
            _worldInstance.FCMInstance.DaysRenewedFor = days;
        }

        public void SetFCMRenewalCountdownDate(DateTime date)
        {
            _worldInstance.FCMInstance.RenewalCountdownStartTime = date;
        }

        public void WipeFCM()
        {
            // Resets every FCM field at once by replacing the instance with a new one.
            _worldInstance.FCMInstance = new FCMInstance();
        }

        public DateTime GetFCMLastRenewalDate()
        {
            return _worldInstance.FCMInstance.LastRenewalDate;
        }

        public DateTime GetFCMLastBonusCurrencyClaimedDate()
        {
            return _worldInstance.FCMInstance.LastBonusCurrencyClaimedDate;
        }

        public DateTime GetFCMRenewalCountdownDate()
        {
            return _worldInstance.FCMInstance.RenewalCountdownStartTime;
        }

        public void SetFCMLastRenewalDate(DateTime newRenewalDate)
        {
            _worldInstance.FCMInstance.LastRenewalDate = newRenewalDate;
        }

        public void SetFCMLastBonusCurrencyClaimedDate(DateTime newBonusCurrencyClaimedDate)
        {
            // Only the hour, minute and second are checked: a time of 00:00:00 on any day is
            // stored, while 00:00:30 is rejected.
            if (newBonusCurrencyClaimedDate.Second == 0
                && newBonusCurrencyClaimedDate.Minute == 0
                && newBonusCurrencyClaimedDate.Hour == 0)
            {
                _worldInstance.FCMInstance.LastBonusCurrencyClaimedDate = newBonusCurrencyClaimedDate;
            }
            else
            {
                // A rejected date leaves the stored value unchanged and only logs a warning.
                Debug.LogWarningFormat("Rejected date: {0}. Reason: date is not midnight.", newBonusCurrencyClaimedDate);
            }

        }

    }
}
