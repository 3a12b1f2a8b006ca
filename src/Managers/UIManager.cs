/*
 * Fits and toggles the game's screen-level UI. Once dependency injection supplies the device
 * manager, ResizeCanvases collects every CanvasResizer in the scene and, on tall screens only,
 * gives each one the device's safe area. The show, hide and scroll-view queries pass through to
 * optional controllers and do nothing while those are unset.
 */
using CatCafe.UI;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class UIManager
    {
        private DeviceManager _deviceManager;
        private UIControllers.UIMenuController _uiMenuController;
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;

        /// <summary>
        /// Filled by ResizeCanvases. FitUIToScreen reads it as it stands, so ResizeCanvases has to
        /// run first.
        /// </summary>
        private CanvasResizer[] _canvasResizers;

        [Inject]
        private void Initialise(
            DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }

        public void ResizeCanvases()
        {
            // In rare circumstances this can be called after some of the scene has been unloaded.
            // Quick workaround is to go back and get the new canvasResizers
            _canvasResizers = GameObject.FindObjectsOfType<CanvasResizer>();

            if (_deviceManager.IsTallScreen)
            {
                FitUIToScreen();
            }
        }

        public void SetManagers(
            ItemSelectionScrollViewManager itemSelectionScrollViewManager)
        {
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
        }

        public void HideUI()
        {
            if (_uiMenuController != null)
            {
                _uiMenuController.HideMenu();
            }
        }

        public void ShowUI()
        {
            if (_uiMenuController != null)
            {
                _uiMenuController.ShowMenu();
            }
        }

        public bool IsItemSelectionScrollviewOpen()
        {
            // Returns false while SetManagers has not supplied a scroll view manager.
            return _itemSelectionScrollViewManager != null && _itemSelectionScrollViewManager.IsItemSelectionScrollviewOpen();
        }

        public void FitUIToScreen()
        {
            Rect renderableRegion = _deviceManager.ScreenSafeArea;

            foreach (CanvasResizer canvasResizer in _canvasResizers)
            {
                canvasResizer.ResizeCanvas(renderableRegion);
            }
        }
    }
}
