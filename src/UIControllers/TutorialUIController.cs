/*
 * Controls the tutorial goals panel through TutorialUIContainer and exposes help opened and closed
 * delegates that other code invokes. GameStarted attaches empty handlers to both delegates, so
 * their Invoke calls are safe once startup has run. Hide queues a tutorial-finished notification
 * with localized text before hiding.
 */
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Enums;
using Zenject;
using CatCafe.UI.Goal;
using CatCafe.Interfaces;

namespace CatCafe.UIControllers
{
    public class TutorialUIController : UIMenuController, IGameStartable
    {
        public delegate void OnTutorialHelpOpenedHandler();
        public delegate void OnTutorialHelpClosedHandler();
        TutorialUIContainer _tutorialContainer;
        InputBlockerManager _inputBlockerManager;
        ModalDialogueManager _modalManager;
        LocalizationManager _localizationManager;

        public OnTutorialHelpOpenedHandler OnTutorialHelpOpened;
        public OnTutorialHelpClosedHandler OnTutorialHelpClosed;
        [Inject]
        public void Initialise(TutorialUIContainer tutorialContainer, InputBlockerManager inputBlockerManager, ModalDialogueManager modalManager, LocalizationManager localizationManager, StartableManager startableManager)
        {
            _tutorialContainer = tutorialContainer;
            _inputBlockerManager = inputBlockerManager;
            _modalManager = modalManager;
            _localizationManager = localizationManager;
            // GameStarted is called later through this registration.
            startableManager.RegisterForStartup(this);

            SetUIBehaviour(_tutorialContainer);
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
        }

        /// <summary>
        /// Removes the World input blocker over 0.2 seconds. The exit animation runs as a coroutine
        /// on the container, since this class has no MonoBehaviour of its own.
        /// </summary>
        public override void HideMenu()
        {
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.World, 0.2f);
            _tutorialContainer.StartCoroutine(_tutorialContainer.AnimateOut(this));
        }

        public void HideWhileMenuUp(bool show)
        {
            _tutorialContainer.HideWhileMenuUp(show);
        }

        public override void Hide()
        {
            _modalManager.CreateNotificationDialogue(_localizationManager.GetString("TUTORIAL_FINISHED_TITLE"), _localizationManager.GetString("TUTORIAL_FINISHED_DESC"), false, null, _localizationManager.GetString("TUTORIAL_FINISHED_DESC2"));
            // Calls the base HideMenu, so the blocker removal and animate-out above are skipped.
            base.HideMenu();
        }

        /// <summary>
        /// Sets the container's whole GameObject active or inactive.
        /// </summary>
        public void SetGoalsVisible(bool visible)
        {
            _tutorialContainer.gameObject.SetActive(visible);
        }

        public void GameStarted()
        {
            OnTutorialHelpOpened += OnTutorialHelpOpenedEmpty;
            OnTutorialHelpClosed += OnTutorialHelpClosedEmpty;
        }

        public void OnTutorialHelpOpenedEmpty()
        {

        }

        public void OnTutorialHelpClosedEmpty()
        {

        }
    }
}
