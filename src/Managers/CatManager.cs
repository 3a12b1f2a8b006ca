/*
 * Keeps the café's cats in the scene in step with a cat limit, and answers queries about cat
 * collections, upgrade costs and unlocks. After injection and game start, CatLimit is the customer
 * manager's target count plus MaxExcessCats. Tick then runs a check every few seconds: it moves
 * one inactive adopted cat into the world while under the limit, or removes one free in-world cat
 * while over it. Cats enter the scene through CreateCatInWorldFromInstance and leave through
 * RemoveExcessCat, which destroys the scene objects but keeps the instance with the world manager,
 * so the cat counts as inactive again. Upgrade checks read per-level rows from the data manager's
 * tables and pick the column by rarity.
 */
using System;
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.UI.CatInfo;
using CatCafe.UI.CatInventory;
using DG.Tweening;
using JetBrains.Annotations;
using Runaway.Extensions;
using UnityEngine;
using Zenject;
using Rect = UnityEngine.Rect;
using System.Collections.Generic;
using System.Linq;

namespace CatCafe.Managers
{
    /// <summary>
    /// Cat state lives in CatInstance objects held by the world manager; this class only reads and
    /// flips their flags and spawns or destroys their behaviours.
    /// </summary>
    public class CatManager : ITickable, IGameStartable
    {
        #region Dependencies

        /// <summary>
        /// Zenject injection entry point. It wires the handlers and registers for startup, and
        /// CatLimit stays 0 until GameStarted runs, so before then ShouldAddExcessCat is false and
        /// Tick never adds cats.
        /// </summary>
        [Inject]
        private void Initialise(WorldManager worldManager, DataManager dataManager, CatBehaviour.Factory catBehaviourFactory, TimeManager timeManager, InventoryManager inventoryManager, 
            NavigationManager navManager, WorldBounds worldBounds, CustomerManager customerManager, ExpansionManager expansionManager, StartableManager startableManager, GamePauseManager gamePauseManager,
            MenuManager menuManager, CatInfoContainer catInfoContainer, CatInventoryContainer catInventoryContainer)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _catBehaviourFactory = catBehaviourFactory;
            _timeManager = timeManager;
            _inventoryManager = inventoryManager;
            _navManager = navManager;
            _worldBounds = worldBounds;
            _customerManager = customerManager;
            _expansionManager = expansionManager;
            _startableManager = startableManager;
            _gamePauseManager = gamePauseManager;
            _menuManager = menuManager;
            _catInfoContainer = catInfoContainer;
            _catInventoryContainer = catInventoryContainer;

            // Subscribing the internal handlers, two of them empty, means these delegates are
            // non-null before any outside subscriber is added.
            OnCatUpgradeStatusChanged += HandleCatUpgradeStatusChanged;
            OnNewCatEnteredWorld += HandleNewCatEnteredWorld;
            _expansionManager.OnUpdateWorldArea += HandleWorldAreaUpdated;
            OnNewCatAdoptedHandler += OnNewCatAdoptedHandlerEmpty;
            // Resuming from pause reshuffles the excess cats; ShuffleExcessCats itself does
            // nothing until the game has started.
            _gamePauseManager.OnGameResumed += ShuffleExcessCats;

            _startableManager.RegisterForStartup(this);

            // Captured once here, so later upgrade checks read SC from this same inventory object.
            _playerInventory = _worldManager.GetInventory();
        }

        private WorldManager _worldManager;
        private DataManager _dataManager;
        private CatBehaviour.Factory _catBehaviourFactory;
        private TimeManager _timeManager;
        private InventoryManager _inventoryManager;
        private NavigationManager _navManager;
        private WorldBounds _worldBounds;
        private CustomerManager _customerManager;
        private ExpansionManager _expansionManager;
        private StartableManager _startableManager;
        private InventoryInstance _playerInventory;
        private GamePauseManager _gamePauseManager;
        private MenuManager _menuManager;
        private CatInfoContainer _catInfoContainer;
        private CatInventoryContainer _catInventoryContainer;
        
        #endregion

        #region Delegates

        public delegate void OnCatUpgradeStatusChangedHandler(bool catsAvailableForUpgrade);

        public OnCatUpgradeStatusChangedHandler OnCatUpgradeStatusChanged;

        public delegate void OnNewCatEnteredWorldHandler(CatInstance newCat);

        public OnNewCatEnteredWorldHandler OnNewCatEnteredWorld;

        public delegate void OnNewCatAdopted();

        public OnNewCatAdopted OnNewCatAdoptedHandler;

        #endregion

        #region Public Fields

        /// <summary>
        /// Used both as the headroom added to the customer target and as the cap in
        /// GetTargetNumberOfExcessCats.
        /// </summary>
        public const int MaxExcessCats = 3;
        /// <summary>
        /// Public and recomputed on game start and on every world area update; with a target of 5
        /// customers it becomes 5 + 3 = 8.
        /// </summary>
        public int CatLimit;
        public const int PinLimit = 2;
        public const float RESIZED_PORTRAIT_SCALE = 0.55f;
        
        #endregion
        
        #region Private Fields
        
        /// <summary>
        /// The check runs only once the current time is strictly past the last check time plus this
        /// interval.
        /// </summary>
        public TimeSpan ExcessCatArriveCheckInterval = TimeSpan.FromSeconds(3.0);
        /// <summary>
        /// Starts at the default DateTime, so the first Tick after start passes the interval test
        /// at once.
        /// </summary>
        private DateTime _lastExcessCatCheckTime;
        
        #endregion

        #region Game Loop

        public void GameStarted()
        {
            SetCatLimit();
        }

        private void SetCatLimit()
        {
            CatLimit = _customerManager.GetTargetCustomerCount() + MaxExcessCats;
        }

        private void HandleCatUpgradeStatusChanged(bool catsAvailableForUpgrade)
        {
        }

        private void OnNewCatAdoptedHandlerEmpty()
        {

        }

        /// <summary>
        /// The rect is ignored; the limit is simply recomputed from the customer manager's current
        /// target.
        /// </summary>
        private void HandleWorldAreaUpdated(Rect worldArea)
        {
            SetCatLimit();
        }

        /// <summary>
        /// Counts include the new cat. With a limit of 8 and 8 active cats, one free unpinned cat
        /// other than the newcomer is removed.
        /// </summary>
        private void HandleNewCatEnteredWorld(CatInstance newCat)
        {
            if (GetAllActiveCats().Count >= CatLimit)
            {
                RemoveRandomUnpinnedCatExcept(newCat);
            }
        }
        
        /// <summary>
        /// Each passing check makes at most one change, and adding wins over removing, so the cat
        /// count moves toward CatLimit by one cat every interval.
        /// </summary>
        public void Tick()
        {
            var currentTime = _timeManager.GetTime();

            if (currentTime <= _lastExcessCatCheckTime + ExcessCatArriveCheckInterval)
                return;
            
            _lastExcessCatCheckTime = currentTime;
            
            if (ShouldAddExcessCat())
            {
                AddRandomExcessCat();
                return;
            }
            
            if (ShouldRemoveExcessCat())
            {
                RemoveRandomExcessCat();
            }
            
        }
        
        #endregion

        #region Cat Creation

        /// <summary>
        /// Relinks each stored instance to its data row by ItemID, and spawns behaviours only for
        /// cats saved as being in the world.
        /// </summary>
        public void CreateLoadedCatInstancesInWorld()
        {
            foreach (var catInstance in _worldManager.GetAllCats())
            {
                var catData = _dataManager.CatsDB.GetByID(catInstance.ItemID);
                catInstance.Data = catData;
                
                if (catInstance.IsInWorld)
                {
                    CreateCatInWorldFromInstance(catInstance);
                }
            }
        }

        /// <summary>
        /// Returns early only when the cat is both flagged in world and already has a behaviour. A
        /// loaded cat flagged in world but without a behaviour is therefore spawned here.
        /// </summary>
        public CatInstance CreateCatInWorldFromInstance(CatInstance catInstance)
        {
            if (catInstance.IsInWorld && catInstance.Behaviour != null)
            {
                return catInstance;
            }

            var newCatInWorld = _catBehaviourFactory.Create(catInstance);

            // The saved X/Y is used first, and a random free point in the world bounds replaces it
            // only if navigation reports that point as blocked.
            newCatInWorld.transform.position = new Vector2(catInstance.PositionX, catInstance.PositionY);

            //ensure the cat isn't positioned in a navmesh hole
            if (!_navManager.IsPointFree(newCatInWorld.transform.position))
            {
                newCatInWorld.transform.position = _navManager.FindRandomFreePointInBounds(_worldBounds.Bounds);
            }
            
            catInstance.IsInWorld = true;
            _worldManager.AddCat(catInstance);
            
            return catInstance;
        }

        /// <summary>
        /// Reuses the world manager's instance for this ID when one exists, so dropping an owned
        /// cat doesn't create a second instance.
        /// </summary>
        public CatInstance CreateCatInWorldFromData(CatItemData catItemData)
        {
            var existingCat = _worldManager.GetCatForItemID(catItemData.ID);
            var newInstance = existingCat == null ? new CatInstance(catItemData) : existingCat;
            //assume cat is level 1 when dropped in world
            if (newInstance.Level == 0)
            {
                newInstance.Level = 1;
            }
            return CreateCatInWorldFromInstance(newInstance);
        }

        public CatInstance CreateCatInWorldFromID(string id)
        {
            var catData = _dataManager.CatsDB.GetByID(id);
            return CreateCatInWorldFromData(catData);
        }

        public CatInstance CreateRandomCatInWorld()
        {
            var catId = _dataManager.CatsDB.GetRandomItemID();
            return CreateCatInWorldFromID(catId);
        }
        #endregion

        #region Cat Utilities

        /// <summary>
        /// Adds a fresh level-1 instance for every data row marked Active, without checking for
        /// instances the player already has.
        /// </summary>
        public void GiveAllCats()
        {
            foreach (var catData in _dataManager.CatsDB.Items)
            {
                if (catData.IsActiveStatus == CatIsActiveStatus.Active)
                {
                    var itemInstance = new CatInstance(catData);
                    itemInstance.Level = 1;
                    _worldManager.AddCat(itemInstance);
                }               
            }
        }

        /// <summary>
        /// The SC cost is read from the next level's row, while the items and hearts come from the
        /// current level's rows. For example, a level 3 Common cat needs the level-4
        /// CommonSCRequired but the level-3 item and heart amounts. Cats at level 10 or above never
        /// qualify.
        /// </summary>
        public bool CatCanBeUpgraded(CatInstance cat)
        {
            var catData = cat.Data as CatItemData;
            
            return (cat.Level < 10) && 
                   _playerInventory.SC >= GetSCRequiredToUpgradeForRarityToLevel(catData.Rarity, cat.Level + 1) && 
                   HasCatUpgradeItems(cat);
        }

        /// <summary>
        /// Both listed items must be held in at least the required amounts, and the cat's hearts
        /// for this level must reach the rarity's threshold. A level 0 cat has an empty item list
        /// and a heart requirement of 0.
        /// </summary>
        public bool HasCatUpgradeItems(CatInstance cat)
        {
            var catData = cat.Data as CatItemData;
            var upgradeItemRequirements = GetItemRequirementsToUpgradeForCatInstance(cat);
            foreach (var itemRequirement in upgradeItemRequirements)
            {
                if (_inventoryManager.GetCatUpgradeItemQuantityForID(itemRequirement.id) < itemRequirement.amount)
                {
                    return false;
                }
            }

            if (cat.HeartsForLevel < GetHeartRequirementsToUpgradeForRarityAndLevel(catData.Rarity, cat.Level))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Level 0 is read as level 1. The result is the first row with that level, or null if no
        /// row matches.
        /// </summary>
        public CatUpgradeData GetUpgradeDataForLevel(int level)
        {
            if (level == 0)
            {
                level = 1;
            }
            return _dataManager.CatUpgradeDB.Items.Where(i => i.Level == level).FirstOrDefault();
        }

        /// <summary>
        /// Levels above 10 cost 0. A rarity not listed here gives -1.
        /// </summary>
        public long GetSCRequiredToUpgradeForRarityToLevel(ItemRarity rarity, int level)
        {
            if (level > 10)
                return 0;
            
            var upgradeData = GetUpgradeDataForLevel(level);
            switch (rarity)
            {
                case ItemRarity.Common:
                    return upgradeData.CommonSCRequired;
                case ItemRarity.Uncommon:
                    return upgradeData.UncommonSCRequired;
                case ItemRarity.Rare:
                    return upgradeData.RareSCRequired;
                case ItemRarity.Epic:
                    return upgradeData.EpicSCRequired;
                case ItemRarity.Legendary:
                    return upgradeData.LegendarySCRequired;
                default:
                    return -1;
            }  
        }

        /// <summary>
        /// Same lookup as the SC cost, against the XP columns: 0 above level 10, and -1 for an
        /// unlisted rarity.
        /// </summary>
        public long GetXPRewardForUpgradeForRarityToLevel(ItemRarity rarity, int level)
        {
            if (level > 10)
                return 0;
            
            var upgradeData = GetUpgradeDataForLevel(level);
            switch (rarity)
            {
                case ItemRarity.Common:
                    return upgradeData.CommonXPGranted;
                case ItemRarity.Uncommon:
                    return upgradeData.UncommonXPGranted;
                case ItemRarity.Rare:
                    return upgradeData.RareXPGranted;
                case ItemRarity.Epic:
                    return upgradeData.EpicXPGranted;
                case ItemRarity.Legendary:
                    return upgradeData.LegendaryXPGranted;
                default:
                    return -1;
            } 
        }

        /// <summary>
        /// firstOrSecond equal to 1 picks the first-item column, and any other value picks the
        /// second. The rarity passed in is the item's own rarity, not the cat's.
        /// </summary>
        public long GetItemNumberRequiredForUpgradeForRarityAndLevel(ItemRarity rarity, int level, int firstOrSecond)
        {
            if (level > 10)
                return 0;
            
            var upgradeData = GetUpgradeDataForLevel(level);
            switch (rarity)
            {
                case ItemRarity.Common:
                    return firstOrSecond == 1 ? upgradeData.FirstItemCommonsRequired : upgradeData.SecondItemCommonsRequired;
                case ItemRarity.Uncommon:
                    return firstOrSecond == 1 ? upgradeData.FirstItemUncommonsRequired : upgradeData.SecondItemUncommonsRequired;
                case ItemRarity.Rare:
                    return firstOrSecond == 1 ? upgradeData.FirstItemRaresRequired :  upgradeData.SecondItemRaresRequired;
                case ItemRarity.Epic:
                    return firstOrSecond == 1 ? upgradeData.FirstItemEpicsRequired : upgradeData.SecondItemEpicsRequired;
                case ItemRarity.Legendary:
                    return firstOrSecond == 1 ? upgradeData.FirstItemLegendaryRequired : upgradeData.SecondItemLegendaryRequired;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Looks the cat data up again by ItemID rather than using catInstance.Data. The result
        /// always holds exactly two entries when the level is nonzero. For example, with a Rare
        /// first item at cat level 2, the first amount is FirstItemRaresRequired from the level-2
        /// row.
        /// </summary>
        public List<UpgradeItemProxy> GetItemRequirementsToUpgradeForCatInstance(CatInstance catInstance)
        {
            var upgradeItemRequirements = new List<UpgradeItemProxy>();
            
            if (catInstance.Level == 0)
                return upgradeItemRequirements; //return empty list if instance is level 0

            var catData = _dataManager.CatsDB.GetByID(catInstance.ItemID);
            var firstItem = _dataManager.CatUpgradeItemDB.GetByID(catData.UpgradeItem1);
            var secondItem = _dataManager.CatUpgradeItemDB.GetByID(catData.UpgradeItem2);
            upgradeItemRequirements.Add(new UpgradeItemProxy(firstItem.ID, GetItemNumberRequiredForUpgradeForRarityAndLevel(firstItem.Rarity, catInstance.Level, 1)));
            upgradeItemRequirements.Add(new UpgradeItemProxy(secondItem.ID, GetItemNumberRequiredForUpgradeForRarityAndLevel(secondItem.Rarity, catInstance.Level, 2)));
            return upgradeItemRequirements;
        }

        /// <summary>
        /// Returns 0 for level 0 and for levels above 10, and -1 for an unlisted rarity.
        /// </summary>
        public int GetHeartRequirementsToUpgradeForRarityAndLevel(ItemRarity rarity, int level)
        {
            if (level > 10)
                return 0;
            
            if (level == 0)
                return 0;
            
            var upgradeData = GetUpgradeDataForLevel(level);
            switch (rarity)
            {
                case ItemRarity.Common:
                    return upgradeData.CommonHeartsRequired;
                case ItemRarity.Uncommon:
                    return upgradeData.UncommonHeartsRequired;
                case ItemRarity.Rare:
                    return upgradeData.RareHeartsRequired;
                case ItemRarity.Epic:
                    return upgradeData.EpicHeartsRequired;
                case ItemRarity.Legendary:
                    return upgradeData.LegendaryHeartsRequired;
                default:
                    return -1;
            }
 
        }

        /// <summary>
        /// Takes the first session row for this exact level; unlike the upgrade lookup, level 0 is
        /// not remapped.
        /// </summary>
        public TimeSpan GetMaxInteractionTimeForCatLevelAndRarity(int level, ItemRarity rarity)
        {
            var allInteractionTimes = _dataManager.CatSessionDB.Items;
            var works = allInteractionTimes.Where(i => i.Level == level).FirstOrDefault();

            return works.GetSessionTimeForRarity(rarity);
        }

        /// <summary>
        /// Same level lookup as the interaction time, reading the hearts cap for the rarity
        /// instead.
        /// </summary>
        public long GetMaxHeartsEarnedForCatLevelAndRarity(int level, ItemRarity rarity)
        {
            var allMaxHearts = _dataManager.CatSessionDB.Items;
            var works = allMaxHearts.Where(i => i.Level == level).FirstOrDefault();
            return works.GetHeartsForRarity(rarity);
        }

        #endregion

        #region Cat Collections

        /// <summary>
        /// A cat is free when no interaction in the world manager carries its ItemID.
        /// </summary>
        public bool IsCatFree(CatInstance cat)
        {
            return _worldManager.GetAllCatInteractions().Where(i => i.CatID == cat.ItemID).FirstOrDefault() == null;
        }

        /// <summary>
        /// Starts from the adopted cats and removes the matching cat for each interaction. An
        /// interaction whose cat isn't in the list finds null, and removing null leaves a list with
        /// no null entries unchanged.
        /// </summary>
        public List<CatInstance> GetAllFreeCats()
        {
            var allCats = GetAllAdoptedCats();
            var allInteractions = _worldManager.GetAllCatInteractions();
            foreach (var interaction in allInteractions)
            {
                var catInWithInteraction = allCats.Where(i => i.ItemID == interaction.CatID).FirstOrDefault();
                allCats.Remove(catInWithInteraction);
            }
            return allCats;

        }

        public List<CatInstance> GetAllFreeCatsInWorld()
        {
            return GetAllFreeCats().Where(i => i.IsInWorld).ToList();
        }

        public List<CatInstance> GetAllAdoptedCats()
        {
            //excludes created-but-not-adopted instances
            return _worldManager.GetAllCats().Where(i => i.Level > 0).ToList(); 
        }

        /// <summary>
        /// Active and inactive split the adopted cats (Level &gt; 0) by IsInWorld, so each adopted
        /// cat falls in exactly one of them.
        /// </summary>
        public List<CatInstance> GetAllActiveCats()
        {
            return _worldManager.GetAllCats().Where(i => i.IsInWorld && i.Level > 0).ToList(); //excludes created-but-not-adopted instances
        }

        public List<CatInstance> GetAllInactiveCats()
        {
            return _worldManager.GetAllCats().Where(i => !i.IsInWorld && i.Level > 0).ToList();//excludes created-but-not-adopted instances
        }

        /// <summary>
        /// Every free in-world cat counts as excess, whatever its IsExcessCat flag says.
        /// </summary>
        public List<CatInstance> GetAllExcessCats()
        {
            return GetAllFreeCatsInWorld();
        }

        public List<CatInstance> GetAllFreeUnpinnedCats()
        {
            return GetAllFreeCats().Where(i => !i.IsPinned && i.IsInWorld).ToList();
        }

        #endregion

        #region Satisfy Cat Upgrade Requirements

        /// <summary>
        /// The result is how many more items the player needs, and it can be negative: needing 5
        /// while holding 7 gives -2. It is 0 when the item isn't required, including for level 0
        /// cats.
        /// </summary>
        public long GetNumberOfItemRequiredToUpgradeCat(CatInstance cat, string itemID)
        {
            var requiredCount = GetItemRequirementsToUpgradeForCatInstance(cat).Where(i => i.id == itemID).Select(i => i.amount).SingleOrDefault();

            if (requiredCount == 0)
                return 0;

            return requiredCount - _inventoryManager.GetCatUpgradeItemQuantityForID(itemID);
        }

        /// <summary>
        /// Lazily evaluated, so the requirement lists are built when the caller enumerates the
        /// result, not when this is called.
        /// </summary>
        public IEnumerable<CatInstance> GetAdoptedCatsThatRequireItem(string itemID)
        {
            return GetAllAdoptedCats().Where(c => GetItemRequirementsToUpgradeForCatInstance(c).Select(i => i.id).Contains(itemID));
        }

        #endregion

        #region Excess Cats

        public int GetNumberOfExcessCats()
        {
            return GetAllExcessCats().Count;
        }

        /// <summary>
        /// The sum is capped at MaxExcessCats; for example, 2 inactive plus 4 excess gives 6, which
        /// is clamped to 3.
        /// </summary>
        public int GetTargetNumberOfExcessCats()
        {
            var targetNumberOfExcess = GetAllInactiveCats().Count + GetNumberOfExcessCats();

            if (targetNumberOfExcess > MaxExcessCats)
            {
                return MaxExcessCats;
            }
            else
            {
                return targetNumberOfExcess;
            }

        }

        /// <summary>
        /// Returns null when there are no inactive adopted cats; otherwise one is picked through
        /// the RandomItem extension.
        /// </summary>
        [CanBeNull]
        public CatInstance GetCandidateInactiveCat()
        {
            var inactiveCats = GetAllInactiveCats();
            if (!inactiveCats.Any())
                return null;

            return inactiveCats.RandomItem();
        }

        /// <summary>
        /// The flag is set before spawning, so it is already in place when the behaviour is
        /// created.
        /// </summary>
        public CatInstance AddExcessCat(CatInstance cat)
        {
            cat.IsExcessCat = true;
            CreateCatInWorldFromInstance(cat);
            
            return cat;
        }

        public CatInstance AddRandomExcessCat()
        {
            var candidateCat = GetCandidateInactiveCat();

            if (candidateCat == null)
                return null;
            
            return AddExcessCat(candidateCat);
        }

        /// <summary>
        /// Each add turns an inactive cat into an active one, so repeated calls stop once the limit
        /// is reached or no inactive cats remain.
        /// </summary>
        public bool ShouldAddExcessCat()
        {
            return GetAllActiveCats().Count < CatLimit && GetAllInactiveCats().Count > 0;
        }

        public bool ShouldRemoveExcessCat()
        {
            return GetAllActiveCats().Count > CatLimit;
        }

        /// <summary>
        /// Always clears the flag. Scene teardown happens only for cats in the world, and the
        /// instance stays in the world manager, so the cat becomes inactive rather than lost.
        /// </summary>
        public void RemoveExcessCat(CatInstance catInstance)
        {
            catInstance.IsExcessCat = false;
            if (catInstance.IsInWorld)
            {
                (catInstance.Behaviour.AI as CatAI).FullInterrupt();

                // Cleared before the objects are destroyed, so collection queries made from here
                // on no longer count this cat as active.
                catInstance.IsInWorld = false;

                var catBehaviour = catInstance.Behaviour as CatBehaviour;
                
                // The reserved destination is released while the agent still exists, before its
                // game object is destroyed below.
                catBehaviour.NavigationAgent.UnreserveLastDestination();
                
                // The thought bubble is destroyed separately from the cat's own game object.
                GameObject.Destroy(catBehaviour.AI.BehaviourThoughtBubble.gameObject);
                GameObject.Destroy(catBehaviour.gameObject);
            }
        }

        /// <summary>
        /// Sends every cat the world manager lists as excess out of the world, then refills from a
        /// random pick of inactive cats until the limit is met, so a different set of cats can
        /// appear after a resume.
        /// </summary>
        public void ShuffleExcessCats()
        {
            if (!_startableManager.IsGameStarted())
                return;
            
            var excessCats = _worldManager.GetExcessCats();
            foreach (var catInstance in excessCats)
            {
                RemoveExcessCat(catInstance);
            }

            while(ShouldAddExcessCat())
            {
                AddRandomExcessCat();
            }
            
        }
        #endregion

        #region Pinned Cats

        /// <summary>
        /// Null is ignored, which covers RemoveRandomUnpinnedCatExcept when no candidate is picked.
        /// </summary>
        public void RemoveCat(CatInstance catInstance)
        {
            if (catInstance == null)
                return;
            
            (catInstance.Behaviour.AI as CatAI).FullInterrupt();
            RemoveExcessCat(catInstance);
        }

        /// <summary>
        /// The cat to keep is taken out of the candidates first, so a newly arrived cat is never
        /// the one removed.
        /// </summary>
        public void RemoveRandomUnpinnedCatExcept(CatInstance catToKeep)
        {
            var unpinnedCats = GetAllFreeUnpinnedCats();
            if (catToKeep != null)
            {
                unpinnedCats.Remove(catToKeep);
            }
            
            var catInstance = unpinnedCats.RandomItem();
            RemoveCat(catInstance);
        }

        #endregion

        #region Organise Cats

        /// <summary>
        /// Despite the name, this takes the first free in-world cat rather than a random one, and
        /// does nothing when there are none.
        /// </summary>
        public void RemoveRandomExcessCat()
        {
            var catInstance = GetAllExcessCats().FirstOrDefault();
            if (catInstance == null)
                return;
            RemoveExcessCat(catInstance);
        }
        
        /// <summary>
        /// Combines Default cats unlocked at or below the player's level with active Event or IAP
        /// cats the player already has an instance of; Union drops duplicates between the two
        /// lists.
        /// </summary>
        public List<CatItemData> GetCatsAvailableAtCurrentLevel()
        {
            var playerLevel = (int) _inventoryManager.GetPlayerLevel();
            
            var defaultCatsForLevel = _dataManager.CatsDB.Items.Where(i=> i.LevelUnlocked <= playerLevel && i.IsActiveStatus == CatIsActiveStatus.Active && i.ObtainMethod == CatObtainMethod.Default).ToList();
            var nonDefaultCatsInWorld = _dataManager.CatsDB.Items.Where(
                i =>
                {
                    if (i.ObtainMethod == CatObtainMethod.Event || i.ObtainMethod == CatObtainMethod.IAP)
                    {
                        if (i.IsActiveStatus == CatIsActiveStatus.Active)
                        {
                            return _worldManager.GetCatForItemID(i.ID) != null;
                        }
                    }
                    return false;
                }
            
                ).ToList();     
            
            return defaultCatsForLevel.Union(nonDefaultCatsInWorld).ToList();
        }

        /// <summary>
        /// Same filter as the default part of GetCatsAvailableAtCurrentLevel, without the owned
        /// Event and IAP cats.
        /// </summary>
        public List<CatItemData> GetCatsUnlockedAtPlayerLevel()
        {
            var playerLevel = (int) _inventoryManager.GetPlayerLevel();
            return _dataManager.CatsDB.Items.Where(i=> i.LevelUnlocked <= playerLevel && i.IsActiveStatus == CatIsActiveStatus.Active && i.ObtainMethod == CatObtainMethod.Default).ToList();
        }

        /// <summary>
        /// Only cats currently in the world are counted, so pinned cats that are out of the world
        /// are not included.
        /// </summary>
        public int GetNumberOfPinnedCats()
        {
            return GetAllActiveCats().Count(i => i.IsPinned);
        }

        /// <summary>
        /// Checks every instance the world manager holds and stops at the first one that passes
        /// CatCanBeUpgraded.
        /// </summary>
        public bool CatsAreAvailableForUpgrade()
        {
            var allCatInstances = _worldManager.GetAllCats();
            foreach (CatInstance catInstance in allCatInstances)
            {
                if (CatCanBeUpgraded(catInstance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An already-unlocked cat is not added again and only logs a warning. The detail menu,
        /// upgrade feedback and card rebuild run in both cases.
        /// </summary>
        public void UnlockCatAndDoFeedback(CatInstance catInstance)
        {
            if (_worldManager.HasPlayerUnlockedCat(catInstance.ItemID))
            {
                Debug.LogWarningFormat("Cat Instance with id: {0} has already been unlocked.", catInstance.ItemID);
            }
            else
            {
                _worldManager.AddCat(catInstance);
            }

            _menuManager.OpenCatDetail(catInstance);
            _catInfoContainer.TriggerAlternateCatUpgradeFeedback();
            _catInventoryContainer.RecreateCards();
        }
        
        /// <summary>
        /// Only cats whose data says IAP are unlocked; any other obtain method logs a warning and
        /// shows no feedback.
        /// </summary>
        public void UnlockPremiumCatAndDoFeedback(CatInstance premiumCatInstance)
        {
            var catData = (premiumCatInstance.Data as CatItemData);
            
            if (catData.ObtainMethod == CatObtainMethod.IAP)
            {
                UnlockCatAndDoFeedback(premiumCatInstance);
            }
            else
            {
                Debug.LogWarningFormat("Cat Instance with id: {0} is not premium. Cat was not unlocked.", premiumCatInstance.ItemID);
            }
        }

        /// <summary>
        /// Groups the cats as Default, then Event, then IAP, and keeps the input order within each
        /// group. Cats with any other obtain method are left out of the result.
        /// </summary>
        public List<CatItemData> SortCatsForDisplay(List<CatItemData> catsToSort)
        {
            var defaultCats = new List<CatItemData>();
            var eventCats = new List<CatItemData>();  
            var premiumCats = new List<CatItemData>();
            
            foreach (var catInstance in catsToSort)
            {
                switch (catInstance.ObtainMethod)
                {
                    case CatObtainMethod.Default:
                        defaultCats.Add(catInstance);
                        break;
                    case CatObtainMethod.Event:
                        eventCats.Add(catInstance);
                        break;
                    case CatObtainMethod.IAP:
                        premiumCats.Add(catInstance);
                        break;
                }
            }
            
            var sortedCatsList = defaultCats.ToList();
            sortedCatsList.AddRange(eventCats);
            sortedCatsList.AddRange(premiumCats);
            
            return sortedCatsList;
        }
        
        #endregion

    }
}
