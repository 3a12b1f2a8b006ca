/*
 * Wires the hub screen's child panels together and runs its show and hide animations. Zenject
 * injects the shared controllers, then Awake finds the hub panel and game shelf under this object,
 * and the info panel and email dialog under the object named HubModalCanvas. It then hands each
 * piece the references it needs. AnimateIn raises a world blocking layer whose callback is
 * TriggerOnRequestCloseUI, then plays the panel and shelf animations side by side and ends once
 * both have stopped. AnimateOut removes the layer and does the same with the out animations.
 */
using System.Collections;
using CatCafe.UI;
using CatCafe.UI.Shelf;
using CatCafe.UIControllers;
using CatCafe.Managers;
using CatCafe.Enums;
using UnityEngine;
using Zenject;
using Runaway.Extensions;
namespace CatCafe.Hub {
    public class HubUIBehaviour : UIBehaviour {
        RunawayGameShelfController _gameShelfController;
        GoalUIController _goalUIController;
        InputBlockerManager _inputBlockerManager;
        MenuManager _menuManager;
        HubPanelUIBehaviour _hubPanel;
        RunawayGameShelf _runawayGameShelf;
        RunawayGameInfoUIBehaviour _runawayGameInfoPanel;
        EmailInputDialogue _emailInputDialog;

        /// <summary>
        /// Awake reads _gameShelfController and _goalUIController, so this injection has to run
        /// before Awake.
        /// </summary>
        [Inject]
        void Initialize(RunawayGameShelfController runawayGameShelfController, GoalUIController goalUIController, InputBlockerManager inputBlockerManager, MenuManager menuManager) {
            _gameShelfController = runawayGameShelfController;
            _goalUIController = goalUIController;
            _inputBlockerManager = inputBlockerManager;
            _menuManager = menuManager;
        }

        void Awake () {
            _hubPanel = GetComponentInChildren<HubPanelUIBehaviour>();
            _runawayGameShelf = GetComponentInChildren<RunawayGameShelf>();
            // GameObject.Find only returns active objects, so HubModalCanvas must be active when
            // Awake runs. The true arguments below let the child searches also reach inactive
            // panels under it.
            GameObject modalUI = GameObject.Find("HubModalCanvas");
            _runawayGameInfoPanel = modalUI.GetComponentInChildren<RunawayGameInfoUIBehaviour>(true);
            _emailInputDialog = modalUI.GetComponentInChildren<EmailInputDialogue>(true);
            // Each call below only passes in objects already found above, so every lookup must
            // come before these calls.
            _runawayGameShelf.SetReferences(_runawayGameInfoPanel);
            _gameShelfController.SetReferences(_runawayGameInfoPanel, _runawayGameShelf, _goalUIController);
            _goalUIController.SetReferences(_hubPanel, _gameShelfController);

            _runawayGameInfoPanel.SetReferences(_emailInputDialog, _gameShelfController);
        }

        /// <summary>
        /// Overrides the base method without calling it, so OnRequestCloseUI is not raised here;
        /// instead every menu button is deselected. This is the callback handed to the blocking
        /// layer in AnimateIn.
        /// </summary>
        public override void TriggerOnRequestCloseUI () {
            _menuManager.DeselectAllButtons(true);
        }

        public override IEnumerator AnimateIn (UIMenuController controller = null) {
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.World, true, true, TriggerOnRequestCloseUI, true);
            // Both tasks are created before the wait loop, so the panel and the shelf animate at
            // the same time rather than one after the other.
            UnityTaskManager.Task sectionInTask = UnityTaskManager.Task.Create(_hubPanel.AnimateIn(), true);
            UnityTaskManager.Task gameShelfInTask = UnityTaskManager.Task.Create(_runawayGameShelf.AnimateIn(), true);
            // Yields one frame at a time and finishes only when neither task is still running.
            while (sectionInTask.Running || gameShelfInTask.Running) {
                yield return null;
            }
        }
        
        public override IEnumerator AnimateOut (UIMenuController controller = null) {
            // The blocking layer is removed before the out animations start, not after they
            // finish.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.World, 0.5f);
            UnityTaskManager.Task sectionOutTask = UnityTaskManager.Task.Create(_hubPanel.AnimateOut(), true);
            UnityTaskManager.Task gameShelfOutTask = UnityTaskManager.Task.Create(_runawayGameShelf.AnimateOut(), true);
            while (sectionOutTask.Running || gameShelfOutTask.Running) {
                yield return null;
            }
        }
    }
}
