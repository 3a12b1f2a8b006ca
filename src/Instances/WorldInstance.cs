/*
 * Aggregates a player's whole world save: trackers for inventory, schedule, statistics and other
 * state, plus provider collections for cats, furniture, goals, deliveries and more. The
 * constructor gives every field a fresh object, so a new world starts with no null sections. The
 * save-status properties have no storage of their own; they read and write through
 * SaveInformationInstance. ToJson and FromJson move the whole object graph through Unity's
 * JsonUtility, which handles serializable fields but not properties.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class WorldInstance
    {
        /// <summary>
        /// This property has no backing field, like the other save-status properties below, so its
        /// value is saved only as part of SaveInformationInstance.
        /// </summary>
        public bool IsNewSave
        {
            get { return SaveInformationInstance.IsNewSave; }
            set { SaveInformationInstance.IsNewSave = value; }
        }

		public bool DataValid
        {
            get { return SaveInformationInstance.DataValid; }
            set { SaveInformationInstance.DataValid = value; }
        }

        public bool ShouldResetStateOnLoad
        {
            get { return SaveInformationInstance.ShouldResetStateOnLoad; }
            set { SaveInformationInstance.ShouldResetStateOnLoad = value; }
        }

        /// <summary>
        /// Current Save Version
        /// </summary>
        public long SaveVersion
        {
            get { return SaveInformationInstance.SaveVersion; }
            set { SaveInformationInstance.SaveVersion = value; }
        }

        public bool ShouldGiveWallCustomisations
        {
            get { return SaveInformationInstance.ShouldGiveWallCustomisations; }
            set { SaveInformationInstance.ShouldGiveWallCustomisations = value; }
        }

        public bool SaveExistedBeforeBasketsCounted
        {
            get { return SaveInformationInstance.SaveExistedBeforeBasketsCounted; }
            set { SaveInformationInstance.SaveExistedBeforeBasketsCounted = value; }
        }

        /// <summary>
        /// The forwarding properties above depend on this field; they throw if it is ever set to
        /// null.
        /// </summary>
        public SaveInformationInstance SaveInformationInstance;
        public InventoryInstance InventoryInstance;
        public ScheduleInstance ScheduleInstance;
        public PlayerStatisticsInstance PlayerStatisticsInstance;
        public EnvironmentCustomisationInstance EnvironmentCustomisationInstance;
        public IGEventTrackerInstance IGEventTrackerInstance;
        public UnclaimedGoalRewardsInstance UnclaimedRewards;
        public NewsTrackerInstance NewsTrackerInstance;
        public FCMInstance FCMInstance;
        public FreeDeliveryTrackerInstance FreeDeliveryTrackerInstance;
        public EarnedDeliveryTrackerInstance EarnedDeliveryTrackerInstance;

        //Instance databases
        public CatProvider CatInstanceDB;
        public CustomerProvider CustomerInstanceDB;
        public CatInteractionsProvider CatInteractionInstanceDB;
        public FurnitureProvider FurnitureInstanceDB;
        public FurnitureStorageProvider FurnitureStorageDB;
        public CollectibleProvider CollectibleInstanceDB;
        public TimedEventInstanceProvider TimedEventInstanceDB;
        public ExpansionAreaInstanceProvider ExpansionAreaInstanceDB;
        public GoalProvider GoalInstanceDB;
        public ShopItemProvider ShopItemInstanceDB;
        public VIPCustomerProvider VIPCustomerDB;
        public TimedShopPackProvider TimedShopPackDB;
        public DeliveryProvider DeliveryInstanceDB;


        /// <summary>
        /// Each section is built here because FromJsonOverwrite replaces only what the JSON
        /// contains. Sections that a saved JSON lacks, for example one written before a section
        /// existed, keep these fresh defaults instead of becoming null.
        /// </summary>
        public WorldInstance()
        {
            SaveInformationInstance = new SaveInformationInstance();
            InventoryInstance = new InventoryInstance();
            ScheduleInstance = new ScheduleInstance();
            PlayerStatisticsInstance = new PlayerStatisticsInstance();
            EnvironmentCustomisationInstance = new EnvironmentCustomisationInstance();
            IGEventTrackerInstance = new IGEventTrackerInstance();
            UnclaimedRewards = new UnclaimedGoalRewardsInstance();
            NewsTrackerInstance = new NewsTrackerInstance();
            FCMInstance = new FCMInstance();
            FreeDeliveryTrackerInstance = new FreeDeliveryTrackerInstance();
            EarnedDeliveryTrackerInstance = new EarnedDeliveryTrackerInstance();
            CatInstanceDB = new CatProvider();
            CustomerInstanceDB = new CustomerProvider();
            CatInteractionInstanceDB = new CatInteractionsProvider();
            FurnitureInstanceDB = new FurnitureProvider();
            FurnitureStorageDB = new FurnitureStorageProvider();
            CollectibleInstanceDB = new CollectibleProvider();
            TimedEventInstanceDB = new TimedEventInstanceProvider();
            ExpansionAreaInstanceDB = new ExpansionAreaInstanceProvider();
            GoalInstanceDB = new GoalProvider();
            ShopItemInstanceDB = new ShopItemProvider();
            VIPCustomerDB = new VIPCustomerProvider();
            TimedShopPackDB = new TimedShopPackProvider();
            DeliveryInstanceDB = new DeliveryProvider();
        }

        public void FromJson(string json)
        {
            // Overwrites this existing object in place rather than creating a new one. Call it on
            // a constructed instance so fields missing from the JSON keep their constructor
            // defaults.
            JsonUtility.FromJsonOverwrite(json, this);
        }

        public string ToJson()
        {
            // Writes the serializable fields of this object and its nested sections. The
            // forwarding properties add nothing of their own, because their values already sit
            // inside SaveInformationInstance.
            return JsonUtility.ToJson(this);
        }
    }
}
