/*
 * Controls the cat info menu by wrapping a CatInfoContainer, which it registers as its UI
 * behaviour, and registers a back-button entry named "CatInfo". ShowInfoPanel opens the menu,
 * fills the container for one cat and starts its animate-in. HideMenu and HideCatInfo start the
 * container's animate-out, and HideMenu also hides all tooltips. Each animation first stops the
 * container's running coroutines so an in and an out animation never run together.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.CatInfo;
using CatCafe.UI.ToolTip;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class CatInfoController : UIMenuController
    {
        private CatInfoContainer _catInfoContainer;
        private TooltipController _tooltipController;

        [Inject]
        public void Initialise(CatInfoContainer catInfoContainer, TooltipController tooltipController, BackButtonManager backButtonManager)
        {
            _catInfoContainer = catInfoContainer;
            _tooltipController = tooltipController;

            SetUIBehaviour(_catInfoContainer);

            InitialiseBackButton(backButtonManager, "CatInfo", 100);
        }

        /// <summary>
        /// Opens the cat info passing instance and animation name to be hadled in the catinfo container.
        /// </summary>
        public void ShowInfoPanel(CatInstance catInstance, string animName)
        {
            ShowMenu();
            _catInfoContainer.OpenPanel(catInstance, animName);

            // The animate-in starts only if ShowMenu and OpenPanel left the container active.
            if (_catInfoContainer.gameObject.activeSelf == true)
            {
                _catInfoContainer.StopAllCoroutines();
                _catInfoContainer.StartCoroutine(_catInfoContainer.AnimateIn());
            }
        }

        public override void HideMenu()
        {
            // Nothing happens when the container is already inactive, so the tooltips stay as they
            // are in that case.
            if (_catInfoContainer.gameObject.activeSelf == true)
            {
                _catInfoContainer.StopAllCoroutines();
                _catInfoContainer.StartCoroutine(_catInfoContainer.AnimateOut(this));
                _tooltipController.HideAllTooltips();
            }
        }

        /// <summary>
        /// Hides the cat info without hiding the tooltips. Returns whether the panel was open.
        /// </summary>
        public bool HideCatInfo()
        {
            if (_catInfoContainer.gameObject.activeSelf == true)
            {
                _catInfoContainer.StopAllCoroutines();
                _catInfoContainer.StartCoroutine(_catInfoContainer.AnimateOut(this));

                return true;
            }
            return false;
        }

        public void ResetContainer(CatInstance catInstance)
        {
            // Refreshes the container's panel for the given cat without showing, hiding or
            // animating it.
            _catInfoContainer.RefreshPanel(catInstance);
        }

        public override void Hide()
        {
            // Bypasses the animated override: the base class's HideMenu runs, then the container's
            // own HideMenu is called directly, and tooltips are left untouched.
            base.HideMenu();
            _catInfoContainer.HideMenu();
        }
    }
}
