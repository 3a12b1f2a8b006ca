/*
 * Applies cheat and test actions to a running game. It grants currencies, items, furniture and
 * cats, levels cats up and skips time. It can also save or flag a reset, queue VIP and unique
 * customers, start minigames on a random cat or customer, switch scenes, toggle the platform
 * server's online state, and throw an exception on purpose. Zenject hands in all the services it
 * acts on once, through Initialise, and they are kept in private fields. Most handlers then make
 * one or a few calls on them, so Initialise must have run before any handler that uses those
 * fields.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using Zenject;
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Injection;
using Runaway.Extensions;
using CatCafe.Data;
using UPlatform;

namespace CatCafe
{
    /// <summary>
    /// Keeps no state of its own beyond the injected references, so every effect lands in the
    /// managers, the world instance or the loaded scene.
    /// </summary>
    public class DebugCommands : MonoBehaviour
    {
        private GlobalSettings _globalSettings;
        private WorldManager _worldManager;
        private PersistenceManager _persistenceManger;
        private CatManager _catManager;
        private InventoryManager _inventoryManager;
        private FurnitureManager _furnitureManager;
        private TimeManager _timeManager;
        private MinigameManager _minigameManager;
        private DataManager _dataManager;
        private ErrorHandlerManager _errorHandlerManager;
        private StatisticsManager _statsManager;
        private VIPManager _vipManager;
        private ModalDialogueManager _modalDialogueManager;
        private RatePromptManager _ratePromptManager;
        private DeliveryManager _deliveryManager;
        private SnapshotModeUIController _snapshotModeManager;
        private CustomerManager _customerManager;
        private MiniInteractionManager _miniInteractionManager;
        private VideoPlayer _videoPlayer;
        private ShareIncentiveManager _shareIncentiveManager;
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
        
        /// <summary>
        /// Zenject calls this method with the bound instances when it injects the object. It only
        /// stores each argument, so a missing binding would surface later as a
        /// NullReferenceException in whichever handler uses that field.
        /// </summary>
        [Inject]
        public void Initialise(GlobalSettings globalSettings, WorldManager worldManager, PersistenceManager persistenceManager, CatManager catManager, InventoryManager inventoryManager, FurnitureManager furnitureManager, TimeManager timeManager, MinigameManager minigameManager, DataManager dataManager, ErrorHandlerManager errorHandlerManager, StatisticsManager statisticsManager, VIPManager vipManager, ModalDialogueManager modalDialogueManager, RatePromptManager ratePromptManager, DeliveryManager deliveryManager, SnapshotModeUIController snapshotModeManager, CustomerManager customerManager, 
        MiniInteractionManager miniInteractionManager, VideoPlayer videoPlayer, ShareIncentiveManager shareIncentiveManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer)
        {
            _globalSettings = globalSettings;
            _worldManager = worldManager;
            _persistenceManger = persistenceManager;
            _catManager = catManager;
            _inventoryManager = inventoryManager;
            _furnitureManager = furnitureManager;
            _timeManager = timeManager;
            _minigameManager = minigameManager;
            _dataManager = dataManager;
            _errorHandlerManager = errorHandlerManager;
            _statsManager = statisticsManager;
            _vipManager = vipManager;
            _modalDialogueManager = modalDialogueManager;
            _ratePromptManager = ratePromptManager;
            _deliveryManager = deliveryManager;
            _snapshotModeManager = snapshotModeManager;
            _customerManager = customerManager;
            _miniInteractionManager = miniInteractionManager;
            _videoPlayer = videoPlayer;
            _shareIncentiveManager = shareIncentiveManager;
            _platformServer = platformServer;
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void ResetGameButtonHandler()
        {
            // The reset flag is set on the current world instance before the save, so the state
            // written by SaveGame carries it; without the save the flag would exist only in
            // memory.
            _worldManager.WorldInstance.ShouldResetStateOnLoad = true;

            _persistenceManger.SaveGame();
        }

        public void GiveXPButtonHandler()
        {
            // The XP grant scales with the player's level: the level is cast to int, multiplied by
            // ten and widened to long, so at level 7 the grant is 70 XP.
            _inventoryManager.ModifyCurrency(Currency.XP, (long)((int)_inventoryManager.GetPlayerLevel() * 10));
        }

        public void GiveSCButtonHandler()
        {
            // Grants a fixed 50 of the SC currency on every call; the HC handler below works the
            // same way with its own currency.
            _inventoryManager.ModifyCurrency(Currency.SC, 50);
        }

        public void GiveHCButtonHandler()
        {
            _inventoryManager.ModifyCurrency(Currency.HC, 50);
        }

        public void GiveFurnitureButtonHandler()
        {
            _furnitureManager.GiveAllFurniture();
        }

        public void LevelUpAllCats()
        {
            List<CatInstance> cats = _worldManager.GetAllCats();

            foreach (CatInstance cat in cats)
            {
                // Only cats at levels 1 to 9 go up by one. A cat at 9 reaches 10 and then stays
                // there on later calls, and a cat at level 0 is never raised by this loop.
                if (cat.Level < 10	 && cat.Level != 0)
                {
                    cat.Level++;
                }
            }
        }

        public void GiveHeartsHandler()
        {
            // Tops the Hearts currency up by exactly the amount GetHeartsNeeded returns at that
            // moment.
            long heartsNeeded = _inventoryManager.GetHeartsNeeded();
            _inventoryManager.ModifyCurrency(Currency.Hearts, heartsNeeded);
        }

        public void SkipTimeButtonHandler()
        {
            // Advances game time through the time manager's cheat hook by a fixed two hours per
            // call.
            _timeManager.CheatTime(TimeSpan.FromHours(2));
        }

        public void SaveHandler()
        {
            _persistenceManger.SaveGame();
        }


        public void StopMinigamesHandler()
        {
            _minigameManager.StopMinigames = true;
        }

        public void GiveAllCatsHandler()
        {
            _catManager.GiveAllCats();
        }

        public void GoToCustomerViewerHandler()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("CustomerViewer");
        }

        public void GiveItemsHandler()
        {
            // Builds one proxy per upgrade item in the database, each with a quantity of 50, and
            // applies them all in a single ModifyItems call.
            List<UpgradeItemProxy> items = new List<UpgradeItemProxy>();

            foreach (CatUpgradeItemData item in _dataManager.CatUpgradeItemDB.Items)
            {
                items.Add(new UpgradeItemProxy(item.ID, 50));               
            }

            _inventoryManager.ModifyItems(items);
        }

        public void GiveFCHandler()
        {
            // Uses the TransactionInstance overload with Currency.Tokens, an amount of 100 and
            // DateTime.Now as the local timestamp. The other grants instead pass a currency and an
            // amount directly.
            _inventoryManager.ModifyCurrency(new TransactionInstance(Currency.Tokens, 100, DateTime.Now));
        }

        public void IntroduceVIPCustomerHandler()
        {
            // Marks the next customer as VIP without choosing which one; the Introduce handlers
            // below instead queue a specific VIP looked up by ID.
            _vipManager.NextCustomerShouldBeVIP = true;
        }

        public void IntroduceCherryHandler()
        {
            // Each of these Introduce handlers looks up one fixed ID in the VIP customer database
            // and queues that entry for arrival; only the ID differs between them.
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_001"));
        }

        public void IntroduceSarahHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_002"));
        }

        public void IntroduceRileyHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_003"));
        }

        public void IntroduceJunSeoHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_004"));
        }

        public void IntroduceJordanHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_005"));
        }

        public void IntroduceSuzyHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_006"));
        }

        public void IntroduceRinHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_007"));
        }

        public void IntroduceJadaHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_008"));
        }

        public void IntroduceLeonHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_009"));
        }

        public void IntroduceRupertHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_010"));
        }

        public void IntroduceLucaHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_011"));
        }

        public void IntroduceJiyooHandler()
        {
            _vipManager.QueueVIPArrival(_dataManager.VIPCustomerDB.GetByID("VIP_012"));
        }

        public void TriggerBrushMinigameHandler()
        {
            // Picks one active cat at random, and the null check skips the start call when no cat
            // comes back. The other cat-based triggers below follow the same pattern with a
            // different MinigameType.
            CatInstance cat = _catManager.GetAllActiveCats().RandomItem();
            if(cat != null)
                _minigameManager.StartMinigame(cat, MinigameType.Brush);
        }

        public void TriggerDrinkMinigameHandler()
        {
            // Candidates are non-VIP customers already in the world whose HasPaired flag is true.
            // The filtered sequence is turned into a list before a random one is taken, and a null
            // result skips the start.
            CustomerInstance customer = _worldManager.GetAllNonVIPCustomersInWorld().Where(i => i.HasPaired).ToList().RandomItem();
            if (customer != null)
                _minigameManager.StartMinigame(customer, MinigameType.Coffee);
        }

        public void TriggerPawprintsMinigameHandler()
        {
            CatInstance cat = _catManager.GetAllActiveCats().RandomItem();
            if (cat != null)
                _minigameManager.StartMinigame(cat, MinigameType.CleanPawPrints);
        }       

        public void TriggerSaladMinigameHandler()
        {
            CustomerInstance customer = _worldManager.GetAllNonVIPCustomersInWorld().Where(i => i.HasPaired).ToList().RandomItem();
            if (customer != null)
                _minigameManager.StartMinigame(customer, MinigameType.MakeSalad);
        }

        public void TriggerSundaeMinigameHandler()
        {
            CustomerInstance customer = _worldManager.GetAllNonVIPCustomersInWorld().Where(i => i.HasPaired).ToList().RandomItem();
            if (customer != null)
                _minigameManager.StartMinigame(customer, MinigameType.MakeSundae);
        }

        public void TriggerSmoothieMinigameHandler()
        {
            CustomerInstance customer = _worldManager.GetAllNonVIPCustomersInWorld().Where(i => i.HasPaired).ToList().RandomItem();
            if (customer != null)
                _minigameManager.StartMinigame(customer, MinigameType.MakeSmoothie);
        }

        public void TriggerAdMinigameHandler()
        {
            // Unlike the other triggers, this one needs no cat or customer and calls a dedicated
            // start method on the minigame manager.
            _minigameManager.StartOpenCompartmentsMinigame();
        }

        public void TriggerWaffleMinigameHandler()
        {
            CustomerInstance customer = _worldManager.GetAllNonVIPCustomersInWorld().Where(i => i.HasPaired).ToList().RandomItem();
            if (customer != null)
                _minigameManager.StartMinigame(customer, MinigameType.MakeWaffles);
        }

        public void TriggerCatTreatMinigameHandler()
        {
            CatInstance cat = _catManager.GetAllActiveCats().RandomItem();
            if (cat != null)
                _minigameManager.StartMinigame(cat, MinigameType.GiveCatTreat);
        }

        public void TriggerCatToyMinigame()
        {
            CatInstance cat = _catManager.GetAllActiveCats().RandomItem();
            if (cat != null)
                _minigameManager.StartMinigame(cat, MinigameType.CatToy);
        }

        public void TriggerThrowCatTreatMinigame()
        {
            CatInstance cat = _catManager.GetAllActiveCats().RandomItem();
            if (cat != null)
                _minigameManager.StartMinigame(cat, MinigameType.ThrowCatTreat);
        }

        public void GiveCatHearts()
        {
            List<CatInstance> cats = _worldManager.GetAllCats();

            foreach (CatInstance cat in cats)
            {
                // Adds 50 to the total hearts earned of every cat that GetAllCats returns,
                // whatever its level; no currency balance is changed here.
                cat.IncrementTotalHeartsEarned(50);
            }
        }

        public void AddEventCurrencyHandler(int amount)
        {
            // The only handler that takes an argument; the amount goes to ModifyCurrency for
            // EventCurrency unchanged.
            _inventoryManager.ModifyCurrency(Currency.EventCurrency, amount);
        }

        public void RateGameHandler()
        {
            _ratePromptManager.DebugForceShowRatePrompt();
        }

        public void FreeDelivery()
        {
            // First throws InvalidOperationException if no delivery item has the ID FC01, so this
            // handler depends on that entry being present in DeliveryItemsDB.
            DeliveryInstance instance = new DeliveryInstance(_dataManager.DeliveryItemsDB.Items.Where(i => i.ID == "FC01").First(), 0);
            _deliveryManager.AddFreeDelivery(instance);
        }

        public void ToggleIncentivisedShare()
        {
            _shareIncentiveManager.ToggleIncentivisedShareRewardActive();
        } 

        public void StartMiniInteraction()
        {
            _miniInteractionManager.TriggerNewMiniInteraction();
        }

        public void ArriveUniqueCustomer()
        {
            _customerManager.ForceUniqueCustomer = true;
        }

        public void ArriveShelby()
        {
            // Sets the pending unique customer from a fixed database ID first, then reuses
            // ArriveUniqueCustomer to raise the force flag, so both values are in place together.
            _customerManager.PendingUniqueCustomer = _dataManager.UniqueCustomerDB.GetByID("CUST_008");
            ArriveUniqueCustomer();
        }

        public void VideoAnalysis()
        {
            _videoPlayer.ShowIntegrationAnalysisResults();
        }

        public void SwitchToCatLoungeScene()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("CatLounge");
        }

        public void ForceOfflineMode()
        {
            // Works as a toggle: when the server reports that it is not online it goes online,
            // otherwise it goes offline, logging the state it switches to.
            if (!_platformServer.IsOnline())
            {
                Debug.Log("ONLINE!");
                _platformServer.GoOnline();
            }
            else
            {
                Debug.Log("OFFLINE!");
                _platformServer.GoOffline();
            }
        }

        public void ForceNullPointerException()
        {
            // Accessing a member of the null GameObject throws a NullReferenceException at the
            // first access, so the parent chain and the Rotate call are never reached.
            GameObject testing = null;
            testing.transform.parent.parent.parent.parent.parent.parent.parent.parent.parent.Rotate(Vector3.left, 127.5f);
        }
    }
}
