/*
 * Shows the shop menu-bar button, whose icon combines two remembered flags, pressed and attention,
 * into one of four shop icons held in _currentIcon. Each public setter ignores calls that do not
 * change its flag. A press change plays the paw tween, resizes the image and sets the sprite at
 * once. An attention change uses the inherited chalk-erase animation, but only when the icon is
 * not highlighted; otherwise the new state is only recorded, and the sprite is written on the next
 * press change.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;

namespace CatCafe.UI
{
    public class ShopButtonDisplay : MenuBarButtonDisplayBase
    {
        MenuManager _menuManager;

        private ResourceManager _resourceManager;

        /// <summary>
        /// Last highlight value received; SetButtonHighlightStatus compares against it, so repeated
        /// calls do nothing.
        /// </summary>
        bool pressed;
        /// <summary>
        /// Whether the delivery attention icon is wanted; it is kept separately so it survives
        /// press changes.
        /// </summary>
        bool attention;

        IconSpriteType _currentIcon;

        [Inject]
        void Initialize(MenuManager menuManager, ShopController shopController,
            ResourceManager resourceManager)
        {
            _menuManager = menuManager;
            _resourceManager = resourceManager;
            _menuManager.AddButtonToManagedMenuBarButtons(this);
            UIMenuController = shopController;
            _currentIcon = IconSpriteType.ShopIconNormal;
        }

        public override void GameStarted()
        {
            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.ShopIconNormal);
        }

        public void OnShopMenuButtonClickedHandler()
        {
            _menuManager.MenuButtonClicked(this);
        }

        public override void SetButtonHighlightStatus(bool highlighted)
        {
            if (pressed != highlighted)
            {
                pressed = highlighted;
                UpdatePressed();
            }
        }

        public void ShowDeliveryAttentionIcon(bool visible)
        {
            if (visible != attention)
            {
                attention = visible;
                UpdateAttentionIcon();
            }
        }

        private void UpdateAttentionIcon()
        {
            if (attention)
            {
                if (_currentIcon == IconSpriteType.ShopIconNormal)
                    _currentIcon = IconSpriteType.ShopIconAlert;
                else if (_currentIcon == IconSpriteType.ShopIconNormalHighlighted)
                    _currentIcon = IconSpriteType.ShopIconAlertHighlighted;
            }
            else
            {
                if (_currentIcon == IconSpriteType.ShopIconAlert)
                    _currentIcon = IconSpriteType.ShopIconNormal;
                else if (_currentIcon == IconSpriteType.ShopIconAlertHighlighted)
                    _currentIcon = IconSpriteType.ShopIconNormalHighlighted;
            }

            // While highlighted, only the state changes. For example, pressing and then setting
            // attention true gives ShopIconAlertHighlighted with no redraw. Unpressing later maps
            // it to ShopIconAlert and sets that sprite directly.
            if(_currentIcon != IconSpriteType.ShopIconAlertHighlighted && _currentIcon != IconSpriteType.ShopIconNormalHighlighted)
                ChangeIcon(_resourceManager.GetSpriteFromEnum(_currentIcon));
        }

        private void UpdatePressed()
        {
            // Runs first because it stops all coroutines, cancelling any running chalk animation
            // before the sprite is set directly below.
            HurryPawAnimation();
            if (pressed)
            {
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                if (_currentIcon == IconSpriteType.ShopIconNormal)
                    _currentIcon = IconSpriteType.ShopIconNormalHighlighted;
                else if (_currentIcon == IconSpriteType.ShopIconAlert)
                    _currentIcon = IconSpriteType.ShopIconAlertHighlighted;
            }
            else
            {
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 60);
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
                if (_currentIcon == IconSpriteType.ShopIconNormalHighlighted)
                    _currentIcon = IconSpriteType.ShopIconNormal;
                else if (_currentIcon == IconSpriteType.ShopIconAlertHighlighted)
                    _currentIcon = IconSpriteType.ShopIconAlert;
            }

            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
        }

        private void ChangeIcon(Sprite icon)
        {
            StopAllCoroutines();
            StartCoroutine(DoEraseChalkAnimation(icon));

        }

        public void HurryPawAnimation()
        {
            StopAllCoroutines();
            // DOTween moves the paw to local (0, -175, 0) over 0.15 seconds, and the particle
            // system is stopped.
            _catPaw.transform.DOLocalMove(new Vector3(0, -175, 0), 0.15f);
            _ps.Stop();
        }

    }
}
