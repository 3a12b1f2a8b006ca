/*
 * Loads and unloads the snapshot-mode UI scene, passing its snapshot events out through two public
 * delegates. Loading waits for the base coroutine, subscribes to the SnapshotUIBehaviour events
 * and hides the side button panel. Unloading reverses these steps before calling the base unload.
 * The back button is registered under "Camera" with priority 150, and closes this menu when it is
 * showing.
 */
using CatCafe.SnapshotSharing;
using CatCafe.UIControllers;
using System.Collections;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class SnapshotModeUIController : UISceneController
    {
        private readonly string _sceneName = "SnapshotModeUI";
        GameObject _sideButtonPanel;

        public delegate void OnSnapshotReadyHandler();
		public delegate void OnSnapshotCompleteHandler(bool fullCafe);

		/// <summary>
		/// These are public delegate fields rather than events, so listeners attach with += and the
		/// handlers below check for null before invoking.
		/// </summary>
		public OnSnapshotReadyHandler OnSnapshotReady;
        public OnSnapshotCompleteHandler OnSnapshotComplete;

        [Inject]
        void Initialize(BackButtonManager backButtonManager)
        {
            SceneName = _sceneName;

            backButtonManager.AddBackButtonAction("Camera", HandleBackButton, 150);
        }

        protected override IEnumerator LoadUISceneAsync(System.Action onFinishedLoadingCallback)
        {
            yield return base.LoadUISceneAsync(onFinishedLoadingCallback);

            // Runs only after the base load coroutine has finished, so the cast is done on the
            // loaded scene's behaviour.
            var UI = UIBehaviour as SnapshotUIBehaviour;
            UI.OnSnapshotReady += HandleUIOnSnapshotReady;
            UI.OnSnapshotComplete += HandleUIOnSnapshotComplete;

            // NOTE: This is ugly, but we do need to disable the side button panel
            if(_sideButtonPanel == null)
            {
                _sideButtonPanel = GameObject.Find("SideButtonsCanvas"); // HACK: Bit weird, the UI isn't loaded at this point, and there is no direct reference we can use
            }
            _sideButtonPanel.SetActive(false);
        }

        protected override IEnumerator UnloadUISceneAsync(System.Action onFinishedUnloadingCallback)
        {
            // The panel is re-enabled and the handlers are detached before the base unload runs.
            _sideButtonPanel.SetActive(true);
            var UI = UIBehaviour as SnapshotUIBehaviour;
            UI.OnSnapshotReady -= HandleUIOnSnapshotReady;
            UI.OnSnapshotComplete -= HandleUIOnSnapshotComplete;

            yield return base.UnloadUISceneAsync(onFinishedUnloadingCallback);
        }

        void HandleUIOnSnapshotReady()
        {
            if(OnSnapshotReady != null)
            {
                OnSnapshotReady();
            }
        }

        void HandleUIOnSnapshotComplete(bool fullCafe)
		{
            if(OnSnapshotComplete != null)
            {
                OnSnapshotComplete(fullCafe);
            }
		}

        /// <summary>
        /// Returns true only when the menu was showing and has been hidden, and false otherwise.
        /// </summary>
        bool HandleBackButton()
        {
            // Override the back button behaviour
            if(IsShowing)
            {
                HideMenu(null);
                return true;
            }
            return false;
        }
    }
}
