/*
 * Coordinates the shelf and its info panel. ShowGame toggles the panel for a tapped tile, HideGame
 * closes it and restores state, and the back button closes an open panel before anything else.
 * _currentlyActiveGame holds the tile whose panel is open, and these methods branch on it.
 * GoalUIController shows the hub panel behind a world input blocker and opens and closes the shelf
 * controller along with it; HideGame reactivates the hub panel through SetGoalsVisible.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.Shelf;
using CatCafe.UI.InputBlocking;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class RunawayGameShelfController : UIMenuController
    {
        private RunawayGameInfoUIBehaviour _gameInfoPanel;
        private RunawayGameShelf _shelf;

        private ShelfGame _currentlyActiveGame;

        private GoalUIController _goalController;

        // Dependencies
        private AudioManager _audioManager;
        private InventoryManager _inventoryManager;
        private InputBlockerManager _inputBlockerManager;

        [Inject]
        private void Initialize(AudioManager audioManager,
                                InventoryManager inventoryManager,
                                InputBlockerManager inputBlockerManager,
                                BackButtonManager backButtonManager
                               )
        {
            _audioManager = audioManager;
            _inventoryManager = inventoryManager;
            _inputBlockerManager = inputBlockerManager;

            InitialiseBackButton(backButtonManager, "Shelf", 300);
        }

        public void SetReferences(RunawayGameInfoUIBehaviour gameInfoUI, RunawayGameShelf shelf, GoalUIController goalUIController)
        {
            _gameInfoPanel = gameInfoUI;

            _shelf = shelf;
            _goalController = goalUIController;

            // The shelf is this controller's own UI behaviour; the info panel is shown and hidden
            // separately.
            SetUIBehaviour(shelf);
        }

        public void ShowGame(ShelfGame game)
        {
            _audioManager.PlaySFX(AudioEvent.BasicButtonClick);

            // A second tap on the open tile closes the panel instead of reopening it.
            if (_currentlyActiveGame == game)
            {
                // Second click on game shelf item should hide game
                HideGame();
                _shelf.DeselectAllGames();
                return;
            }
            else
            {
                _shelf.DeselectAllGames();
            }

            // The blocking layer's callback is HideGame, so tapping over the HUD or world closes
            // the info panel. A game already open keeps its blocker.
            if (_currentlyActiveGame == null)
                _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, HideGame);

            _gameInfoPanel.ShowMenu();
            _gameInfoPanel.SetGame(game.ShelfItemType);
            // Stored after SetGame, and it decides whether the next ShowGame toggles or creates a
            // blocker.
            _currentlyActiveGame = game;
            _currentlyActiveGame.SetOutlineActive(true);
        }

        public void HideGame()
        {
            // Runs on every close, so the incentive tag is dropped as soon as the incentivised
            // game has been visited.
            _shelf.ResetIncentivisedGamefVisited();
            Debug.Log("Hide game");
            _gameInfoPanel.HideMenu();

            // Removes the HUD-and-world blocker created in ShowGame. HideGame can be reached from
            // the blocker's callback, the close button, PlayGame, the back button or HideMenu.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);

            _goalController.SetGoalsVisible(true);
            _shelf.DeselectAllGames();
            // Cleared last, so the next ShowGame creates a new blocker.
            _currentlyActiveGame = null;
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
        }

        public override void HideMenu()
        {
            // Any open panel is closed through HideGame, so the blocker and selection are cleared
            // as well; otherwise only the panel's slide-out runs.
            base.HideMenu();
            if (_currentlyActiveGame != null)
            {
                HideGame();
            }
            else
            {
                _gameInfoPanel.HideMenu();
            }
        }

        protected override bool HandleOnBackButton()
        {
            // Returning true consumes the back press by closing the panel; false lets it pass on.
            if (_currentlyActiveGame != null)
            {
                HideGame();
                _shelf.DeselectAllGames();
                return true;
            }
            return false;
        }
    }

    public class GoalUIController : UIMenuController
    {
        private CatCafe.Hub.HubPanelUIBehaviour _hubPanel;
        private RunawayGameShelfController _shelfController;

        private InputBlockerManager _inputBlockerManager;

        [Inject]
        public void Initialise(InputBlockerManager inputBlockerManager)
        {
            _inputBlockerManager = inputBlockerManager;
        }

        public void SetReferences(CatCafe.Hub.HubPanelUIBehaviour hubPanel, RunawayGameShelfController shelfController)
        {
            _hubPanel = hubPanel;
            _shelfController = shelfController;

            SetUIBehaviour(_hubPanel);
        }

        public override void ShowMenu()
        {
            // The world blocker has no callback. HideMenu removes it only while IsShowing, so
            // calling hide when not showing removes nothing.
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.World, true, false);

            base.ShowMenu();
            _shelfController.ShowMenu();
        }

        public override void HideMenu()
        {
            if (IsShowing)
            {
                _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.World, 0.5f);
            }            
            base.HideMenu();
            _hubPanel.HideMenu();
            // Hiding the goals also hides the shelf controller, which closes any open game panel.
            _shelfController.HideMenu();
        }

        public void SetGoalsVisible(bool visible)
        {
            _hubPanel.gameObject.SetActive(visible);
        }
    }
}
