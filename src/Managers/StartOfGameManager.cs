/*
 * Runs the one-time setup for a player's first session and decides the level-gated soft guidance
 * for the cat inventory. The first-session work is a coroutine started by a startup component. It
 * keys off the inventory's firstTimePlaying flag and clears that flag, so the currency grant, the
 * server balance setup and the starter cat happen once per inventory.
 */
using UnityEngine;
using System.Collections;
using CatCafe.Instances;
using CatCafe.Enums;
using CatCafe.Data;


namespace CatCafe.Managers
{
    public class StartOfGameManager
    {
        DeliveryManager _deliveryManager;
        CustomerManager _customerManager;
        WorldManager _worldManager;
        HintsManager _hintManager;
        public bool DeliveryRewardFastClose;

        PushNotificationManager _pushNotificationManager;
        CatManager _catManager;
        DataManager _dataManager;
        InventoryManager _inventoryManager;
        UPlatform.PlatformServer<WorldInstance, CatCafePublicData> _platformServer;

        [Zenject.Inject]
        public void Initialise(DeliveryManager deliveryManager,
            CustomerManager customerManager,
            WorldManager worldManager,
			HintsManager hintManager,
            PushNotificationManager pushNotificationManager,
            CatManager catManager,
            DataManager dataManager,
            InventoryManager inventoryManager,
            UPlatform.PlatformServer<WorldInstance, CatCafePublicData> platformServer)
        {
            _deliveryManager = deliveryManager;
            _customerManager = customerManager;
            _worldManager = worldManager;
			_hintManager = hintManager;
            _pushNotificationManager = pushNotificationManager;
            _catManager = catManager;
            _dataManager = dataManager;
            _inventoryManager = inventoryManager;
            _platformServer = platformServer;
        }

        /// <summary>
        /// Reads the flag fresh on each call, so it returns false once FirstTimeStartingGame has
        /// cleared it.
        /// </summary>
        public bool ShouldPerformFirstTimeDelivery()
        {
            if (_worldManager.GetInventory().firstTimePlaying)
            {
               return true;
            }

            return false;
        }

        public IEnumerator FirstTimeStartingGame()
        {
            // Yielding first delays the whole setup by one frame, so the flag is checked after
            // that wait rather than when the coroutine is created.
            yield return 0;
            
            if (ShouldPerformFirstTimeDelivery())
            {
                _pushNotificationManager.CancelAllNotifications();
                
                // Customer arrival checks stay off while the new inventory is set up, and are
                // turned back on once the flag is cleared.
                _customerManager.CheckForCustomerArrival = false;

                _inventoryManager.ModifyCurrency(Currency.SC, 5);

                // The server's hard-currency balance starts at the new inventory's.
                var inventory = _worldManager.GetInventory();
                // The callback stores the server's transaction id, cast to int, on the inventory
                // object read just above.
                _platformServer.InitialiseHCBalance("NewGame", (int)inventory.HC, data => inventory.LastHCTransaction = (int)data.hc_transaction_id);

                // Clearing the flag is what stops the grant and the starter cat from repeating on
                // later starts.
                _worldManager.GetInventory().firstTimePlaying = false;

                _customerManager.CheckForCustomerArrival = true;
                CatInstance catInstance = new CatInstance(_dataManager.CatsDB.GetByID("CAT_003"));
                catInstance.Level = 0;
                _worldManager.AddCat(catInstance);
            }
            
            // Runs whether or not this is the first game, so listeners always learn whether any
            // cat can be upgraded.
            _catManager.OnCatUpgradeStatusChanged.Invoke(_catManager.CatsAreAvailableForUpgrade());
            yield return null;

            
        }

        public void SetCatInventoryButtonSoftGuidance(bool active)
        {
            // For example, level 3 gives 3 > 3.5 false, so the hint follows active with 10, while
            // level 4 turns it off with 0.
            if (_inventoryManager.GetPlayerLevel() > 3.5f)
            {
                _hintManager.SoftGuidance.SetCatHintGuidanceActive(false, 0);
            }
            else
            {
                _hintManager.SoftGuidance.SetCatHintGuidanceActive(active, 10);
            }
        }

        /// <summary>
        /// Uses the same 3.5 threshold as the button guidance; the active argument does not affect
        /// the result.
        /// </summary>
        public bool SetCatInventoryCardsSoftGuidance(bool active)
        {
            if (_inventoryManager.GetPlayerLevel() > 3.5f)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
