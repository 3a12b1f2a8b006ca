/*
 * Keeps the cat inventory menu-bar button's icon in one of four states built from two independent
 * flags: highlighted or not, and alert or not. Highlight changes swap the sprite at once. Alert
 * changes come from CatManager's upgrade-status event and also switch the cat soft-guidance hint
 * on or off. They play the inherited chalk-erase animation when the result is a non-highlighted
 * icon. Both setters end by resizing the image, to 100 for highlighted icons and 60 otherwise.
 * _currentIcon is the single record of the state, so each transition reads it before writing a new
 * one.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;

namespace CatCafe.UI.CatInventory
{
    public class CatInventoryButtonDisplay : MenuBarButtonDisplayBase
    {
        /// <summary>
        /// Seconds passed to the soft-guidance call when an alert begins, so the hint circle
        /// appears only after that delay.
        /// </summary>
        private const float CAT_INVENTORY_SOFT_GUIDANCE_DELAY = 5.0f;

        private ResourceManager _resourceManager;
        private CatManager _catManager;
        private MenuManager _menuManager;
        private HintsManager _hintsManager;
        private StartableManager _startableManager;

        /// <summary>
        /// Every transition and the resize read this value rather than the sprite, so it is updated
        /// together with, or before, the sprite.
        /// </summary>
        private IconSpriteType _currentIcon = IconSpriteType.CatInventoryNormal;       // default to this

        private const IconSpriteType _defaultNormalCatIcon = IconSpriteType.CatInventoryNormal;
        private const IconSpriteType _defaultHighlightedCatIcon = IconSpriteType.CatInventoryNormalHighlighted;
        private const IconSpriteType _alertNormalCatIcon = IconSpriteType.CatInventoryAlert;
        private const IconSpriteType _alertHighlightedCatIcon = IconSpriteType.CatInventoryAlertHighlighted;

        private Sprite _defaultNormalCatSprite;
        private Sprite _defaultHighlightedCatSprite;
        private Sprite _alertNormalCatSprite;
        private Sprite _alertHighlightedCatSprite;

        private CatInfoController _catInfoController;

        [Inject]
        void Initialise(ResourceManager resourceManager, CatManager catManager,
            MenuManager menuManager, CatInventoryController catInventoryController,
            CatInfoController catInfoController, HintsManager hintsManager,
            StartableManager startableManager)
        {
            _resourceManager = resourceManager;
            _catManager = catManager;
            _menuManager = menuManager;
            UIMenuController = catInventoryController;
            _catInfoController = catInfoController;
            _hintsManager = hintsManager;
            _startableManager = startableManager;
            // Registers with MenuManager and subscribes to the upgrade-status event, which drives
            // the alert state.
            _menuManager.AddButtonToManagedMenuBarButtons(this);
            _catManager.OnCatUpgradeStatusChanged += HandleCatUpgradeStatusChanged;
        }

        public override void GameStarted()
        {
            // Resets the state to the plain normal icon, replacing any icon that was set before
            // this call.
            SetNewIcon(IconSpriteType.CatInventoryNormal);
            _defaultNormalCatSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.CatInventoryNormal);
            _defaultHighlightedCatSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.CatInventoryNormalHighlighted);
            _alertNormalCatSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.CatInventoryAlert);
            _alertHighlightedCatSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.CatInventoryAlertHighlighted);
        }

        public void OnCatInventoryMenuButtonClikckedHandler()
        {
            // While the cat detail screen is open, a click closes it and resets the inventory menu
            // instead of passing the click on to MenuManager.
            if(_catInfoController.IsShowing == true)
            {
                // the user is trying to close the cat screen by clicking on the menu button
                _catInfoController.HideMenu();
                (UIMenuController as CatInventoryController).ResetMenu();
            }
            else
            {
                _menuManager.MenuButtonClicked(this);
            }
        }

        /// <summary>
        /// Moves only along the highlight axis and keeps the alert axis. For example,
        /// CatInventoryAlert with highlighted true becomes CatInventoryAlertHighlighted. An icon
        /// already in the requested highlight state matches no case and keeps its sprite, though it
        /// is still resized.
        /// </summary>
        public override void SetButtonHighlightStatus(bool highlighted)
        {
            // check if we are transitioning from normal to highlighted state
            if (highlighted == true)
            {
                switch(_currentIcon)
                {
                    case IconSpriteType.CatInventoryNormal:
                        SetNewIcon(IconSpriteType.CatInventoryNormalHighlighted);
                        break;
                    case IconSpriteType.CatInventoryAlert:
                        SetNewIcon(IconSpriteType.CatInventoryAlertHighlighted);
                        break;
                }
            }
            else
            {
                switch(_currentIcon)
                {
                    case IconSpriteType.CatInventoryNormalHighlighted:
                        SetNewIcon(IconSpriteType.CatInventoryNormal);
                        break;
                    case IconSpriteType.CatInventoryAlertHighlighted:
                        SetNewIcon(IconSpriteType.CatInventoryAlert);
                        break;
                }
            }

            ResizeCatImage();
        }

        /// <summary>
        /// Moves only along the alert axis and keeps the highlight axis. A repeated call with the
        /// same value matches no case and changes no icon, but it still restarts or cancels the
        /// soft-guidance hint timer.
        /// </summary>
        public void SetButtonAlertStatus(bool alert)
        {
            if (alert == true)
            {
                switch(_currentIcon)
                {
                    case IconSpriteType.CatInventoryNormal:
                        AnimateIconChange(IconSpriteType.CatInventoryAlert);
                        break;
                    case IconSpriteType.CatInventoryNormalHighlighted:
                        AnimateIconChange(IconSpriteType.CatInventoryAlertHighlighted);
                        break;
                }
                // start the delayed timer for the hint circle
                _hintsManager.SoftGuidance.SetCatHintGuidanceActive(true, CAT_INVENTORY_SOFT_GUIDANCE_DELAY);
            }
            else
            {
                switch(_currentIcon)
                {
                    case IconSpriteType.CatInventoryAlert:
                        AnimateIconChange(IconSpriteType.CatInventoryNormal);
                        break;
                    case IconSpriteType.CatInventoryAlertHighlighted:
                        AnimateIconChange(IconSpriteType.CatInventoryNormalHighlighted);
                        break;
                }

                _hintsManager.SoftGuidance.SetCatHintGuidanceActive(false);
            }

            ResizeCatImage();
        }

        /// <summary>
        /// Passes the event's flag straight through, so the alert shows exactly while the last
        /// event reported true.
        /// </summary>
        private void HandleCatUpgradeStatusChanged(bool catsAvailableForUpgrade)
        {
            SetButtonAlertStatus(catsAvailableForUpgrade);
        }

        /// <summary>
        /// Highlighted icons get a 100 by 100 image and normal ones 60 by 60, sized against the
        /// current anchors; any other icon value keeps its size.
        /// </summary>
        private void ResizeCatImage()
        {
            switch(_currentIcon)
            {
                case IconSpriteType.CatInventoryNormalHighlighted:
                case IconSpriteType.CatInventoryAlertHighlighted:
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                break;
                case IconSpriteType.CatInventoryNormal:
                case IconSpriteType.CatInventoryAlert:
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 60);
                    _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
                break;
            }
        }

        /// <summary>
        /// Instant swap: records the state and loads its sprite from ResourceManager in one step.
        /// </summary>
        private void SetNewIcon(IconSpriteType newIcon)
        {
            _currentIcon = newIcon;
            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(newIcon);
        }

        /// <summary>
        /// The state is stored before any animation starts, so calls that arrive mid-animation
        /// already see the new icon. Stopping all coroutines cancels a chalk animation still
        /// running from an earlier change. Only the non-highlighted targets animate. Highlighted
        /// targets fall to the default case and swap instantly.
        /// </summary>
        private void AnimateIconChange(IconSpriteType newIcon)
        {
            _currentIcon = newIcon;
            StopAllCoroutines();

            switch (_currentIcon)
            {
                case IconSpriteType.CatInventoryNormal:
                case IconSpriteType.CatInventoryAlert:
                    StartCoroutine(DoEraseChalkAnimation(_resourceManager.GetSpriteFromEnum(_currentIcon)));
                break;
                default:
                    SetNewIcon(_currentIcon);
                break;
            }
        }
    }
}
