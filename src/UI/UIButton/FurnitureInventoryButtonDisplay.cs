/*
 * Shows the furniture inventory menu-bar button, which switches between the furniture icon and a
 * back icon as its highlight state changes. Clicks go to MenuManager, and the furniture scroll
 * view is registered as the menu this button controls.
 */
using UnityEngine;
using Zenject;
using DG.Tweening;
using CatCafe.UIControllers;
using CatCafe.Enums;
using CatCafe.Managers;

namespace CatCafe.UI.UIButton
{
    public class FurnitureInventoryButtonDisplay : MenuBarButtonDisplayBase
    {
        private MenuManager _menuManager;
        private ResourceManager _resourceManager;

        private FurnitureScrollViewController _furnitureScrollViewController;

        IconSpriteType _currentIcon;

        #region Behaviour API

        [Inject]
        void Initialise(MenuManager menuManager, ResourceManager resourceManager,
            FurnitureScrollViewController furnitureScrollViewController)
        {
            _menuManager = menuManager;
            _resourceManager = resourceManager;
            _furnitureScrollViewController = furnitureScrollViewController;
            UIMenuController = _furnitureScrollViewController;
            _menuManager.AddButtonToManagedMenuBarButtons(this);
            _currentIcon = IconSpriteType.FurnitureInventory;
        }

        #endregion


        public override void GameStarted()
        {
            // Starts on the furniture icon, matching the _currentIcon value set in Initialise.
            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.FurnitureInventory);
        }



        public void OnFurnitureInventoryButtonClickedHandler()
        {
            _menuManager.MenuButtonClicked(this);
        }


        /// <summary>
        /// There is no alert state here, so highlighted always shows the back icon and anything
        /// else shows the furniture icon. The sprite swaps instantly, with no animation, and is
        /// then resized.
        /// </summary>
        public override void SetButtonHighlightStatus(bool highlighted)
        {
            // check if we are transitioning from normal to highlighted state
            if (highlighted == true)
            {
                _currentIcon = IconSpriteType.BackIcon;
            }
            else
            {
                _currentIcon = IconSpriteType.FurnitureInventory;
            }

            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
            ResizeFurnitureImage();
        }

        /// <summary>
        /// Sets size and local offset together, so the image is moved as well as resized on every
        /// highlight change. For example, switching to the back icon gives 100 by 100 at y -7. An
        /// icon outside these two cases keeps its previous size and position.
        /// </summary>
        private void ResizeFurnitureImage()
        {
            switch(_currentIcon)
            {
                case IconSpriteType.FurnitureInventory:
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 60);
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
                    _buttonImage.transform.localPosition = new Vector2(0, -10);
                break;
                case IconSpriteType.BackIcon:
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                    _buttonImage.transform.localPosition = new Vector2(0, -7);
                break;
            }
        }
    }
}
