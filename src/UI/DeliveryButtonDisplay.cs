/*
 * Drives the delivery menu-bar button's icon through three delivery states (ready, opening and
 * queue empty), each with a plain and a highlighted form, tracked in _currentIcon. The Show
 * methods switch state and set the soft delivery guidance when needed; otherwise they re-apply the
 * highlight based on whether the delivery controller's menu is showing. SetButtonHighlightStatus
 * resizes the button to 100 or 60 and swaps between plain and highlighted forms. Changing away
 * from a plain icon stops the paw feedback, then waits for DeliveryFeedback to finish before
 * running the chalk-erase animation to the new sprite.
 */
using System;
using System.Collections;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.UIControllers;
using CatCafe.Enums;
using Zenject;
using CatCafe.Interfaces;
using DG.Tweening;
using Object = UnityEngine.Object;

namespace CatCafe.UI
{
    public class DeliveryButtonDisplay : MenuBarButtonDisplayBase
    {
        ResourceManager _resourceManager;
        HintsManager _hintManager;
        MenuManager _menuManager;
        DeliveryFeedback _deliveryFeedback;
        AudioManager _audioManager;
        StartableManager _startableManager;

        private IconSpriteType _deliveryReadyIcon = IconSpriteType.DeliveryReady;
        private IconSpriteType _deliveryStartOpeningIcon = IconSpriteType.DeliveryStartOpening;
        private IconSpriteType _deliveryQueueEmptyIcon = IconSpriteType.DeliveryQueueEmpty;
        private IconSpriteType _deliveryQueueFullHighlightedIcon = IconSpriteType.DeliveryQueueFullHighlighted;
        private IconSpriteType _deliveryStartOpeningHighlightedIcon = IconSpriteType.DeliveryStartOpeningHighlighted;
        private IconSpriteType _deliveryQueueEmptyHighlightedIcon = IconSpriteType.DeliveryQueueEmptyHighlighted;
        private Sprite _deliveryReadySprite;
        private Sprite _deliveryStartOpeningSprite;
        private Sprite _deliveryQueueEmptySprite;        
        private Sprite _deliveryQueueFullHighlightedSprite;
        private Sprite _deliveryStartOpeningHighlightedSprite;
        private Sprite _deliveryQueueEmptyHighlightedSprite;

        /// <summary>
        /// Tracks which of the six delivery icons is showing. It starts as QueueEmpty to match the
        /// sprite that GameStarted sets.
        /// </summary>
        private IconSpriteType _currentIcon;

        /// <summary>
        /// Registers with the MenuManager and stores the delivery controller as UIMenuController,
        /// whose IsShowing the Show methods read.
        /// </summary>
        [Inject]
        void Initialise(ResourceManager resourceManager, HintsManager hintManager, MenuManager menuManager, DeliveryController deliveryController, DeliveryFeedback deliveryFeedback, AudioManager audioManager, StartableManager startableManager)
        {
            _resourceManager = resourceManager;
            _hintManager = hintManager;
            _menuManager = menuManager;
            UIMenuController = deliveryController;
            _deliveryFeedback = deliveryFeedback;
            _audioManager = audioManager;
            _startableManager = startableManager;

            _menuManager.AddButtonToManagedMenuBarButtons(this);

            _currentIcon = IconSpriteType.DeliveryQueueEmpty;
        }

        /// <summary>
        /// Sets the starting sprite and caches the six sprites, using the ResourceManager set at
        /// injection.
        /// </summary>
        public override void GameStarted()
        {
            _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryQueueEmpty);

            _deliveryReadySprite = _resourceManager.GetSpriteFromEnum(_deliveryReadyIcon);
            _deliveryStartOpeningSprite = _resourceManager.GetSpriteFromEnum(_deliveryStartOpeningIcon);
            _deliveryQueueEmptySprite = _resourceManager.GetSpriteFromEnum(_deliveryQueueEmptyIcon);
            _deliveryQueueFullHighlightedSprite = _resourceManager.GetSpriteFromEnum(_deliveryQueueFullHighlightedIcon);
            _deliveryStartOpeningHighlightedSprite = _resourceManager.GetSpriteFromEnum(_deliveryStartOpeningHighlightedIcon);
            _deliveryQueueEmptyHighlightedSprite = _resourceManager.GetSpriteFromEnum(_deliveryQueueEmptyHighlightedIcon);
        }

        /// <summary>
        /// Hands this button's click to the MenuManager.
        /// </summary>
        public void OnDeliveryMenuButtonClickedHandler()
        {
            _menuManager.MenuButtonClicked(this);
        }

        /// <summary>
        /// With highlight on, the button becomes 100 by 100, and a plain icon moves to its
        /// highlighted form with the paw feedback stopped; an icon that is already highlighted is
        /// only resized. Example: QueueEmpty with true becomes QueueEmptyHighlighted.
        /// </summary>
        public override void SetButtonHighlightStatus(bool highlighted)
        {
            if (highlighted)
            {
                var buttonSize = 100.0f;

                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize);
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize);

                switch (_currentIcon)
                {
                    case IconSpriteType.DeliveryReady:
                        _currentIcon = IconSpriteType.DeliveryQueueFullHighlighted;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
                        
                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryStartOpening:
                        _currentIcon = IconSpriteType.DeliveryStartOpeningHighlighted;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
                       
                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryQueueEmpty:
                        _currentIcon = IconSpriteType.DeliveryQueueEmptyHighlighted;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);

                        StopFeedback();
                        break;
                }
            }
            else
            {
                // With highlight off, the button becomes 60 by 60 and each highlighted icon goes
                // back to its plain form.
                var buttonSize = 60.0f;

                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize);
                _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize);

                // Plain empty and opening states are handled too, so a non-highlight call on them
                // still redraws the sprite and stops the paw feedback; a plain ready state only
                // gets its sprite redrawn, so an arriving delivery's paw feedback plays on.
                switch (_currentIcon)
                {
                    case IconSpriteType.DeliveryQueueFullHighlighted:
                        _currentIcon = IconSpriteType.DeliveryReady;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);

                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryStartOpeningHighlighted:
                        _currentIcon = IconSpriteType.DeliveryStartOpening;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon); 

                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryQueueEmptyHighlighted:
                        _currentIcon = IconSpriteType.DeliveryQueueEmpty;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);

                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryQueueEmpty:
                        _currentIcon = IconSpriteType.DeliveryQueueEmpty;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);

                        StopFeedback();
                        break;
                    case IconSpriteType.DeliveryReady:
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
                        break;
                    case IconSpriteType.DeliveryStartOpening:
                    
                        _currentIcon = IconSpriteType.DeliveryStartOpening;
                        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);

                        StopFeedback();
                        break;
                }
            }
        }

        /// <summary>
        /// If the ready icon is already showing, plain or highlighted, the state is kept and only
        /// the highlight is re-applied. Otherwise the icon switches to ready and delivery guidance
        /// turns on, with 10 as its second argument.
        /// </summary>
        public void ShowDeliveryArrived()
        {
            if (_currentIcon != IconSpriteType.DeliveryReady && _currentIcon != IconSpriteType.DeliveryQueueFullHighlighted)
            {
                ChangeIcon(IconSpriteType.DeliveryReady);
                var LiquidBarTimeInWords = 10;
                _hintManager.SoftGuidance.SetDeliveryGuidanceActive(true, LiquidBarTimeInWords);
            }
            else
            {
                this.SetButtonHighlightStatus(this.UIMenuController.IsShowing);
            }
        }

        /// <summary>
        /// Goes by the ready icon, plain or highlighted. When neither is showing, it changes to
        /// ready and turns guidance on with 10.
        /// </summary>
        public void ShowDeliveryStartOpening()
        {
            if (_currentIcon != IconSpriteType.DeliveryReady && _currentIcon != IconSpriteType.DeliveryQueueFullHighlighted)
            {
                ChangeIcon(IconSpriteType.DeliveryReady);
                _hintManager.SoftGuidance.SetDeliveryGuidanceActive(true, 10f );
            }
            else
            {
                this.SetButtonHighlightStatus(this.UIMenuController.IsShowing);
            }
        }

        /// <summary>
        /// When the queue-empty icon isn't showing, switches to it and turns guidance off;
        /// otherwise re-applies the highlight.
        /// </summary>
        public void ShowDeliveryQueueEmpty()
        {
            if (_currentIcon != IconSpriteType.DeliveryQueueEmpty && _currentIcon != IconSpriteType.DeliveryQueueEmptyHighlighted)
            {
                ChangeIcon(IconSpriteType.DeliveryQueueEmpty);
                _hintManager.SoftGuidance.SetDeliveryGuidanceActive(false, 0);
            }
            else
            {
                this.SetButtonHighlightStatus(this.UIMenuController.IsShowing);
            }
        }

        /// <summary>
        /// Follows the same pattern for the opening icon, turning guidance off when it switches.
        /// </summary>
        public void ShowDeliveryRunning()
        {
            if (_currentIcon != IconSpriteType.DeliveryStartOpening && _currentIcon != IconSpriteType.DeliveryStartOpeningHighlighted)
            {
                ChangeIcon(IconSpriteType.DeliveryStartOpening);
                _hintManager.SoftGuidance.SetDeliveryGuidanceActive(false, 0);
            }
            else
            {
                this.SetButtonHighlightStatus(this.UIMenuController.IsShowing);
            }
        }

        /// <summary>
        /// Feedback plays only when leaving a plain icon. Coming from a highlighted icon, only
        /// _currentIcon changes, and the sprite stays as it is until the next
        /// SetButtonHighlightStatus call redraws it. Example: QueueEmpty to Ready stops the paw
        /// feedback and queues the erase to the ready sprite.
        /// </summary>
        private void ChangeIcon(IconSpriteType icon)
        {
            bool playDeliveryFeedback = true;
            if (_currentIcon == IconSpriteType.DeliveryQueueFullHighlighted || _currentIcon == IconSpriteType.DeliveryQueueEmptyHighlighted || _currentIcon == IconSpriteType.DeliveryStartOpeningHighlighted)
            {
                playDeliveryFeedback = false;
            }

            _currentIcon = icon;
            if (playDeliveryFeedback)
            {
                StopFeedback();

                var targetSprite = _resourceManager.GetSpriteFromEnum(icon);
                StartCoroutine(DoEraseChalkAnimationAfterDeliveryFeedback(targetSprite));
            }
        }

        /// <summary>
        /// StopAllCoroutines also cancels any pending chalk-erase coroutine on this button. The
        /// paw's tweens are killed, then zero-duration tweens put its rotation back to zero and its
        /// local position to (0, -175, 0).
        /// </summary>
        private void StopFeedback()
        {
            StopAllCoroutines();
            _catPaw.transform.DOKill();
            _catPaw.transform.DORotate(Vector3.zero,0.0f).WaitForCompletion();
            _catPaw.transform.DOLocalMove(new Vector3(0, -175.0f, 0), 0.0f);
        }

        /// <summary>
        /// Waits 0.1 seconds, then checks each frame until DeliveryFeedback stops running, then
        /// runs the erase animation to the given sprite. A StopFeedback call during either wait
        /// cancels the erase.
        /// </summary>
        IEnumerator DoEraseChalkAnimationAfterDeliveryFeedback(Sprite sprite)
        {
            yield return new WaitForSeconds(0.1f);
            while (_deliveryFeedback.RunningFeedback)
            {
                yield return null;
            }

            yield return DoEraseChalkAnimation(sprite);
        }
    }
}
