/*
 * Decides when a snapshot share earns a reward and grants that reward. It uses the last rewarded
 * share time kept by the world manager, plus the interval and reward from the first misc config
 * record, which must exist.
 */
using CatCafe.Enums;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class ShareIncentiveManager
    {
        private WorldManager _worldManager;
        private DataManager _dataManager;
        private TimeManager _timeManager;
        private InventoryManager _inventoryManager;

        [Inject]
        private void Initialize(WorldManager worldManager, DataManager dataManager, TimeManager timeManager, InventoryManager inventoryManager)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _timeManager = timeManager;
            _inventoryManager = inventoryManager;
        }

        public bool IsSharingIncentiveActive()
        {
            // Active once the last share time plus the interval is strictly before now.
            return _worldManager.GetLastSnapshotIncentivisedShareTime() + 
                _dataManager.MiscConfigDB.Items[0].IncentivisedShareInterval < _timeManager.GetTime();
        }

        public int GetIncentivisedShareReward()
        {
            return _dataManager.MiscConfigDB.Items[0].IncentivisedShareReward;
        }

        public void EndShapshotShareIncentive()
        {
            _worldManager.SetLastSnapshotIncentivisedShareTime(_timeManager.GetTime());
        }

        public void ForceIncentivisedShareRewardActive()
        {
            // Backdates the last share by one interval: with interval 100 at time 1000 it stores
            // 900, so the check becomes active as soon as time passes 1000.
            _worldManager.SetLastSnapshotIncentivisedShareTime(_timeManager.GetTime() -
                _dataManager.MiscConfigDB.Items[0].IncentivisedShareInterval);
        }

        public void ToggleIncentivisedShareRewardActive()
        {
            if (IsSharingIncentiveActive())
            {
                Debug.Log("Toggle share incentive: OFF");
                EndShapshotShareIncentive();
            }
            else
            {
                Debug.Log("Toggle share incentive: ON");
                ForceIncentivisedShareRewardActive();
            }
        }

        public void GiveSnapshotIncentive()
        {
            // Closes the window before paying, and does not itself check whether the incentive was
            // active.
            EndShapshotShareIncentive();
            _inventoryManager.ModifyCurrency(Currency.SC, GetIncentivisedShareReward());
        }
    }
}
