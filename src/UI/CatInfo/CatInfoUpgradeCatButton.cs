/*
 * Handles the upgrade button on a cat info panel. UpgradeCat finds the CatInfoContainer above the
 * button and checks soft currency, hearts and upgrade items against CatManager's requirements,
 * then either levels the cat up or shows why it can't. LevelUpCat spends the SC and items, sends
 * analytics and sound, places a newly adopted cat in the world, and resets hearts before raising
 * the level. RunCatUpgradeFeedback refreshes the panel, spawns an XP collectible, and waits on the
 * container's own feedback coroutine before sending another analytics event. The coroutine reads
 * the _catInfoContainer that UpgradeCat stores, so it must not run before UpgradeCat.
 */
using System.Collections.Generic;
using System.Collections;
using Zenject;
using UnityEngine;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;
using CatCafe.Instances;
using CatCafe.Behaviours;
using CatCafe.UI.Effects;
using CatCafe.Data;
using Runaway.Extensions;

namespace CatCafe.UI.CatInfo
{
    public class CatInfoUpgradeCatButton : MonoBehaviour
    {
        private CatInfoContainer _catInfoContainer;

        private FloatyTextBehaviour.Factory _floatyTextFactory;

        private CatInfoController _catInfoController;
        private DataManager _dataManager;
        private CatManager _catManager;
        private InventoryManager _inventoryManager;
        private WorldManager _worldManager;
        private CollectibleManager _collectibleManager;
        private StatisticsManager _statsManager;
        private AudioManager _audioManager;
        private MenuManager _menuManager;
        private ModalDialogueManager _modalDialogueManager;

        [Inject]
        private void Initialise(
            CatManager catManager,
            FloatyTextBehaviour.Factory floatyTextFactory,
            CatInfoController catInfoController,
            DataManager dataManager,
            InventoryManager inventoryManager,
            WorldManager worldManager,
            CollectibleManager collectibleManager,
            StatisticsManager statsManager,
            AudioManager audioManager,
            MenuManager menuManager,
            ModalDialogueManager modalDialogueManager
        )
        {
            _dataManager = dataManager;
            _floatyTextFactory = floatyTextFactory;
            _catInfoController = catInfoController;
            _catManager = catManager;
            _inventoryManager = inventoryManager;
            _worldManager = worldManager;
            _collectibleManager = collectibleManager;
            _statsManager = statsManager;
            _audioManager = audioManager;
            _menuManager = menuManager;
            _modalDialogueManager = modalDialogueManager;
        }

        public void UpgradeCat()
        {
            // Stored in a field because RunCatUpgradeFeedback needs the same container later.
            _catInfoContainer = GetComponentInParent<CatInfoContainer>();

            CatInstance instance = _catInfoContainer._catInstance;
            CatItemData catItemData = _dataManager.CatsDB.GetByID(instance.ItemID);
            List<UpgradeItemProxy> upgradingItems = _catManager.GetItemRequirementsToUpgradeForCatInstance(instance);
            InventoryInstance inventory = _worldManager.GetInventory();
            bool canUpgrade = true;
            string failMessage = "";
            bool itemsCheckOut = true;
            bool SCCheckout = true;
            bool heartsCheckOut = true;

            // The SC cost is looked up for the next level (Level + 1), while the heart check below
            // uses the current level. LevelUpCat charges the same Level + 1 price.
            if (inventory.SC < _catManager.GetSCRequiredToUpgradeForRarityToLevel(catItemData.Rarity, instance.Level + 1))
            {
                SCCheckout = false;
                failMessage = "UPGRADE_FAILED_REASON3";
            }

            if (instance.HeartsForLevel < _catManager.GetHeartRequirementsToUpgradeForRarityAndLevel(catItemData.Rarity, instance.Level))
            {
                heartsCheckOut = false;
                failMessage = "UPGRADE_FAILED_REASON2";
            }

            // Each failing check overwrites failMessage, so the last one wins. If both SC and
            // items fall short, the player sees UPGRADE_FAILED_REASON1.
            foreach (UpgradeItemProxy upgradingItem in upgradingItems)
            {
                if (inventory.GetItemAmount(upgradingItem.id) < upgradingItem.amount)
                {
                    itemsCheckOut = false;
                    failMessage = "UPGRADE_FAILED_REASON1";
                }
            }

            canUpgrade = SCCheckout && heartsCheckOut && itemsCheckOut;

            // Caps upgrades at level 10 regardless of the resource checks.
            if (instance.Level >= 10)
                canUpgrade = false;

            if (canUpgrade)
            {
                LevelUpCat(instance, upgradingItems);
                // Read after LevelUpCat has incremented Level, so the reward is for the level just
                // reached. For a cat going from 2 to 3, the lookup uses 3.
                long xpReward = _catManager.GetXPRewardForUpgradeForRarityToLevel(catItemData.Rarity, instance.Level);
                StartCoroutine(RunCatUpgradeFeedback(xpReward, instance, catItemData));
            }
            else
            {
                // The buy-currency prompt appears only when SC is the sole shortfall. Otherwise
                // failMessage floats above the button.
                if (!SCCheckout && heartsCheckOut && itemsCheckOut)
                {
                    _modalDialogueManager.CreatePurchaseMoreCurrencyPrompt(Currency.SC);
                }
                else
                {
                    _floatyTextFactory.Create(failMessage, transform.position, 2.5f, null, true);
                }
            }
        }

        /// <summary>
        /// Spends the next level's SC and every required item, raises Level by one, and returns the
        /// level from before the raise. Level 0 takes the adoption path: it logs AdoptCat, plays
        /// the new-cat sound, creates the cat in the world and, after the increment, calls
        /// OnNewCatAdoptedHandler.
        /// </summary>
        public int LevelUpCat(CatInstance instance, List<UpgradeItemProxy> itemRequirements)
        {
            CatItemData catData = instance.Data as CatItemData;
            // The cost is negated so that ModifyCurrency subtracts it.
            _inventoryManager.ModifyCurrency(Currency.SC, -_catManager.GetSCRequiredToUpgradeForRarityToLevel(catData.Rarity, instance.Level + 1), false);

            foreach (UpgradeItemProxy item in itemRequirements)
            {
                _inventoryManager.ModifyItem(_dataManager.CatUpgradeItemDB.GetByID(item.id), -item.amount);
            }

            Dictionary<string, string> eventProps = new Dictionary<string, string>();
            eventProps.Add("CatID", catData.ID);
            if (instance.Level == 0)
            {
                _statsManager.SendEvent(TrackedEvent.AdoptCat, eventProps);
                _audioManager.PlaySFX(AudioEvent.NewCat);
                _catManager.CreateCatInWorldFromInstance(instance);
            }
            else
            {
                _statsManager.SendEvent(TrackedEvent.CatLevelUp, eventProps);
                _audioManager.PlaySFX(AudioEvent.UpgradeCat);
            }

            // Hearts are reset before the increment, so progress toward the new level starts from
            // zero.
            instance.UpdateHeartsForLevel(0);

            // Post-increment: previousLevel keeps the old value, for example 0, while
            // instance.Level becomes 1.
            int previousLevel = instance.Level++;
            if (previousLevel == 0)
            {
                _catManager.OnNewCatAdoptedHandler();
            }
            return previousLevel;
        }

        /// <summary>
        /// Runs after LevelUpCat, so instance.Level is already the new level when it is sent as
        /// NewLevel.
        /// </summary>
        private IEnumerator RunCatUpgradeFeedback(long xpReward, CatInstance instance, CatItemData catItemData)
        {
            _catInfoController.ResetContainer(instance);

            GameObject XPProgress = GameObject.Find("StatusPanel").transform.SearchForNamedChild<AnimatedProgressBar>("XP").gameObject;

            CollectibleBehaviour collectible = _collectibleManager.CreateCollectible(Currency.XP, xpReward, transform.position, true);
            // The sprite and its particles are both moved to the same sorting layer so they sort
            // together.
            collectible.gameObject.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "FrontEffects2";
            collectible.gameObject.GetComponentInChildren<ParticleSystemRenderer>().sortingLayerName = "FrontEffects2";
            // Rechecks whether any cat can still be upgraded now that resources were spent, and
            // passes the result to CatManager.
            _catManager.OnCatUpgradeStatusChanged(_catManager.CatsAreAvailableForUpgrade());

            // The container's coroutine runs on the container, and yielding on it delays the event
            // below until the container's feedback ends.
            yield return _catInfoContainer.StartCoroutine(_catInfoContainer.RunCatUpgradeFeedback(collectible));

            Dictionary<string, string> eventProps;
            eventProps = new Dictionary<string, string>();
            eventProps.Add("Cat", instance.ItemID);
            eventProps.Add("NewLevel", instance.Level.ToString());
            // A level-up from level 1 or higher sends CatLevelUp twice: once from LevelUpCat with
            // CatID, and once here with Cat and NewLevel. An adoption sends AdoptCat and then this
            // event.
            _statsManager.SendEvent(TrackedEvent.CatLevelUp, eventProps);
        }
    }
}
