using System.Collections;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Injection;
using CatCafe.Instances;
using UnityEngine;
using UPlatform;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Begins the main scene. The saved world is already loaded when the scene opens (the login
    /// sequence loads it first), so once every object of the scene has run its Start and the
    /// sprite atlases are cached, this puts the saved furniture, cats, customers, their
    /// interactions and collectibles back in the café, prepares statistics, goals, deliveries,
    /// minigames and the environment, and then starts the game through
    /// StartableManager.GameStarted. From then on the mailbox and the server's connection are
    /// checked every CheckMailFrequency seconds, and the game is saved on the save loop, when the
    /// app goes to the background, when it quits and when the player logs out.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        private GlobalSettings _globalSettings;
        private StartableManager _startableManager;
        private PersistenceManager _persistenceManager;
        private GamePauseManager _gamePauseManager;
        private NavigationManager _navigationManager;
        private DeliveryManager _deliveryManager;
        private FurnitureManager _furnitureManager;
        private CatManager _catManager;
        private CustomerManager _customerManager;
        private InteractionManager _interactionManager;
        private CollectibleManager _collectibleManager;
        private MinigameManager _minigameManager;
        private EnvironmentCustomisationManager _environmentCustomisationManager;
        private StatisticsManager _statisticsManager;
        private GoalManager _goalManager;
        private MailboxManager _mailboxManager;
        private ResourceManager _resourceManager;
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
        [Inject] private MiniInteractionManager _miniInteractionManager;
        [Inject] private InventoryManager _inventoryManager;

        private bool _gameStarted;

        [Inject]
        private void Initialise(GlobalSettings globalSettings, StartableManager startableManager, PersistenceManager persistenceManager, GamePauseManager gamePauseManager,
            NavigationManager navigationManager, DeliveryManager deliveryManager, FurnitureManager furnitureManager,
            CatManager catManager, CustomerManager customerManager, InteractionManager interactionManager, CollectibleManager collectibleManager,
            MinigameManager minigameManager, EnvironmentCustomisationManager environmentCustomisationManager, StatisticsManager statisticsManager,
            GoalManager goalManager, MailboxManager mailboxManager, ResourceManager resourceManager,
            PlatformServer<WorldInstance, CatCafePublicData> platformServer)
        {
            _globalSettings = globalSettings;
            _startableManager = startableManager;
            _persistenceManager = persistenceManager;
            _gamePauseManager = gamePauseManager;
            _navigationManager = navigationManager;
            _deliveryManager = deliveryManager;
            _furnitureManager = furnitureManager;
            _catManager = catManager;
            _customerManager = customerManager;
            _interactionManager = interactionManager;
            _collectibleManager = collectibleManager;
            _minigameManager = minigameManager;
            _environmentCustomisationManager = environmentCustomisationManager;
            _statisticsManager = statisticsManager;
            _goalManager = goalManager;
            _mailboxManager = mailboxManager;
            _resourceManager = resourceManager;
            _platformServer = platformServer;
        }

        private void Start()
        {
            StartCoroutine(StartGame());
        }

        private IEnumerator StartGame()
        {
            // One frame, so every object of the scene has had its Start (and registered itself)
            // before the world is rebuilt around them.
            yield return null;
            // The world's objects take their sprites from these atlases as they are made.
            yield return _resourceManager.CacheSpriteAtlases();

            _statisticsManager.SetupEventLists();
            _statisticsManager.SendEvent(TrackedEvent.PostLoadGameScene);
            _navigationManager.RebuildNavigationGrid();
            _deliveryManager.DeliveryInitialization();
            _minigameManager.InitializeMinigameStates();
            _minigameManager.CheckIfPlayerEligibleForMinigames();
            _miniInteractionManager.CheckIfPlayerEligibleForMiniInteractions(_inventoryManager.GetPlayerLevel());
            _environmentCustomisationManager.LoadCustomisations();

            // Furniture first, so the cats and customers that follow find its obstacles and seats.
            _furnitureManager.CreateLoadedFurnitureInWorld();
            _catManager.CreateLoadedCatInstancesInWorld();
            yield return _customerManager.CreateLoadedCustomerInstancesInWorld();
            // Arrivals run from the start; the first-time grant pauses and resumes them.
            _customerManager.CheckForCustomerArrival = true;
            _interactionManager.InitializeLoadedCatInteractionInstances();
            _collectibleManager.InitializeLoadedCollectibleInstances();

            _goalManager.Setup();
            _statisticsManager.SendEvent(TrackedEvent.SessionStarted);
            _startableManager.GameStarted();
            // The world bounds stand at the unlocked area's edge only from GameStarted (WorldBoundaryBehaviour), so
            // the walkable area is rebuilt to them.
            _navigationManager.RebuildNavigationGrid();
            _gameStarted = true;

            _persistenceManager.StartSaveLoop();
            _persistenceManager.SaveGame();
            StartCoroutine(CheckMailLoop());
        }

        private IEnumerator CheckMailLoop()
        {
            WaitForSeconds waiter = new WaitForSeconds(_globalSettings.CheckMailFrequency);
            while (true)
            {
                _mailboxManager.CheckForMail();
                // A server that stopped answering sends the game offline; one that answers again
                // brings it back.
                _platformServer.CheckConnectionStatus();
                yield return waiter;
            }
        }

        /// <summary>
        /// Saves what the player has before the login scene replaces this one; the save loop stops
        /// so nothing is saved from the old scene after logout.
        /// </summary>
        public void SaveFromLogout()
        {
            _persistenceManager.StopSaveLoop();
            _persistenceManager.SaveGame();
        }

        /// <summary>
        /// Leaving the scene (logout, restart) lets go of the atlases it cached.
        /// </summary>
        private void OnDestroy()
        {
            _resourceManager.UnloadCachedAssets();
        }

        private void OnApplicationPause(bool paused)
        {
            if (!_gameStarted)
            {
                return;
            }

            if (paused)
            {
                _gamePauseManager.TriggerOnGamePaused();
                _persistenceManager.SaveGame();
            }
            else
            {
                _gamePauseManager.TriggerOnGameResumed();
            }
        }

        private void OnApplicationQuit()
        {
            if (_gameStarted)
            {
                _persistenceManager.SaveGame();
            }
        }
    }
}
