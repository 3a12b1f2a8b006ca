/*
 * Base controller for a UI menu, wrapping a UIBehaviour that does the actual showing and hiding.
 * ShowMenu and HideMenu keep IsShowing in step and raise OnShown or OnHidden, but only when a
 * UIBehaviour has been set through SetUIBehaviour. Subclasses can register a back-button action
 * that hides the menu while it is showing. The minigame overloads pass their arguments to the
 * behaviour as a MinigameContainer.
 */
using System;
using CatCafe.Enums;
using CatCafe.UI;
using CatCafe.Managers;
using CatCafe.UI.Minigame;
using CatCafe.Instances;

namespace CatCafe.UIControllers {
    public class UIMenuController {
        private BackButtonManager _backButtonManager;
        public UI.UIBehaviour UIBehaviour { get; private set; }

        public bool IsShowing { get; protected set; }

        public event EventHandler OnShown;
        public event EventHandler OnHidden;

        /// <summary>
        /// Registers HandleOnBackButton under menuName with the back button manager; priority
        /// defaults to 100.
        /// </summary>
        protected void InitialiseBackButton (BackButtonManager backButtonManager, string menuName, int priority = 100) {
            _backButtonManager = backButtonManager;
            _backButtonManager.AddBackButtonAction(menuName, HandleOnBackButton, priority);
        }

        /// <summary>
        /// Returns true only when it hid a showing menu, reporting to the back button manager
        /// whether the press was handled.
        /// </summary>
        virtual protected bool HandleOnBackButton () {
            if (IsShowing) {
                this.HideMenu();
                return true;
            }
            return false;
        }

		public void SetUIBehaviour (CatCafe.UI.UIBehaviour uiBehaviour) {
            UIBehaviour = uiBehaviour;
        }

        /// <summary>
        /// With no UIBehaviour set, nothing happens: IsShowing keeps its value and OnHidden is not
        /// raised.
        /// </summary>
        virtual public void HideMenu () {
            if (UIBehaviour != null) {
                UIBehaviour.HideMenu();
                IsShowing = false;
                OnHidden?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// With no UIBehaviour set, nothing happens: IsShowing keeps its value and OnShown is not
        /// raised.
        /// </summary>
        virtual public void ShowMenu () {
            if (UIBehaviour != null) {
                UIBehaviour.ShowMenu();
                IsShowing = true;
                OnShown?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// UIBehaviour must be a MinigameContainer here, because the as cast yields null otherwise
        /// and the call then throws a NullReferenceException; this overload and the next two do not
        /// change IsShowing or raise OnShown.
        /// </summary>
        virtual public void ShowMenu (CustomerInstance customer, MinigameType type) {
            (UIBehaviour as MinigameContainer).ShowMenu(customer, type);
        }

         virtual public void ShowMenu (CatInstance cat, MinigameType type) {
            (UIBehaviour as MinigameContainer).ShowMenu(cat, type);
        }

		virtual public void ShowMenu (MinigameInitiatorInstance minigameInitiator) {
            var minigameContainer = (UIBehaviour as MinigameContainer);
            minigameContainer.ShowMenu(minigameInitiator);
            
            // Only the OpenCompartments minigame is also given access to the container.
            if(minigameInitiator.MinigameType == MinigameType.OpenCompartments) {
                minigameContainer.GiveMinigameAccessToContainer();
            }
        }

        /// <summary>
        /// Toggles through the behaviour directly, so IsShowing is not updated and no events are
        /// raised.
        /// </summary>
        virtual public void ToggleMenu () {
            UIBehaviour.ToggleMenu();
        }

        /// <summary>
        /// Empty virtual hook for subclasses.
        /// </summary>
        virtual public void Hide () {

        }
    }
}
