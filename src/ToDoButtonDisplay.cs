/*
 * Drives the To-Do button on the menu bar through four icon states: normal and alert, each with a
 * highlighted form. Highlighting, from MenuManager, swaps the sprite and its size at once. Alert
 * changes go through ChangeIcon, which plays a chalk-erase animation only when moving between the
 * two plain states. Clicks are ignored while the UI is animating. A click reports the button to
 * MenuManager, plays the paw animation and, the first time only, clears the alert. Alerts are
 * ignored below inventory level 3.
 */
using CatCafe.Enums;
using CatCafe.Hub;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.UIControllers;

public class ToDoButtonDisplay : MenuBarButtonDisplayBase
{
    #region Member Variables
    private ResourceManager _resourceManager;
    private MenuManager _menuManager;
    private WorldManager _worldManager;
    private IconSpriteType _currentIcon;
    /// <summary>
    /// While true, SetButtonAlertStatus treats every call as an alert; the first handled click sets
    /// it false.
    /// </summary>
    public bool FirstTimeClicked = false;
    #endregion

    #region Initialization
    [Inject]
    void Initialise(  
                  HubUIController hubUIController,
                  AudioManager audioManager,
                  InputBlockerManager inputBlockerManager, 
                  ItemSelectionScrollViewManager itemSelectionScrollViewManager,
                  ResourceManager resourceManager,
                  MenuManager menuManager,
                  WorldManager worldManager
                  ) 
    {
        UISceneController = hubUIController;
        _resourceManager = resourceManager;
        _menuManager = menuManager;
        // Registering here lets MenuManager highlight and deselect this button with the other bar
        // buttons.
        _menuManager.AddButtonToManagedMenuBarButtons(this);
        _worldManager = worldManager;
        _currentIcon = IconSpriteType.ToDoIconNormal;
    }
    #endregion

    /// <summary>
    /// Resets the sprite only; _currentIcon keeps whatever state it already held.
    /// </summary>
    public override void GameStarted()
    {
        _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.ToDoIconNormal);
    }

    public void OnToDoMenuButtonClickedHandler()
    {
        if (UISceneController.IsAnimating == true)
        {
            return;
        }
        _menuManager.MenuButtonClicked(this);
        HurryPawAnimation();
        // Clears the flag before the call, because SetButtonAlertStatus would read a true flag as
        // an alert.
        if (FirstTimeClicked)
        {
            FirstTimeClicked = false;
            SetButtonAlertStatus(false, true);
        }
    }

    /// <summary>
    /// Toggles only the highlight part of the state and swaps the sprite at once. Example: Alert
    /// highlighted becomes AlertHighlighted and is resized to 100x100 with y at -6.2.
    /// </summary>
    public override void SetButtonHighlightStatus(bool highlighted)
    {
        if (highlighted == true)
        {
            if (_currentIcon == IconSpriteType.ToDoIconNormal)
            {
                _currentIcon = IconSpriteType.ToDoIconNormalHighlighted;
                _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
            }
            else if (_currentIcon == IconSpriteType.ToDoIconAlert)
            {
                _currentIcon = IconSpriteType.ToDoIconAlertHighlighted;
                _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
            }
        }
        else
        {
            if (_currentIcon == IconSpriteType.ToDoIconNormalHighlighted)
            {
                _currentIcon = IconSpriteType.ToDoIconNormal;
                _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
                ResizeToDoImage();
            }
            else if (_currentIcon == IconSpriteType.ToDoIconAlertHighlighted)
            {
                _currentIcon = IconSpriteType.ToDoIconAlert;
                _buttonImage.sprite = _resourceManager.GetSpriteFromEnum(_currentIcon);
            }
        }
        ResizeToDoImage();
    }

    /// <summary>
    /// Alert on: Normal becomes Alert, NormalHighlighted becomes AlertHighlighted, and anything
    /// except AlertHighlighted becomes Alert. Alert off: each alert state goes back to its normal
    /// form. The forced flag is passed to ChangeIcon.
    /// </summary>
    public void SetButtonAlertStatus(bool alert, bool forced = false)
    {
        if (_worldManager.GetInventory().Level < 3)
        {
            return;
        }
        if (alert || FirstTimeClicked)
        {
            if (_currentIcon == IconSpriteType.ToDoIconNormal)
            {
                ChangeIcon(IconSpriteType.ToDoIconAlert, forced);
            }
            else if (_currentIcon == IconSpriteType.ToDoIconNormalHighlighted)
            {
                ChangeIcon(IconSpriteType.ToDoIconAlertHighlighted, forced);
            }
            else if (_currentIcon != IconSpriteType.ToDoIconAlertHighlighted)
            {
                ChangeIcon(IconSpriteType.ToDoIconAlert, forced);
            }
        }
        else
        {
            if (_currentIcon == IconSpriteType.ToDoIconAlert)
            {
                ChangeIcon(IconSpriteType.ToDoIconNormal, forced);
            }
            else if (_currentIcon == IconSpriteType.ToDoIconAlertHighlighted)
            {
                ChangeIcon(IconSpriteType.ToDoIconNormalHighlighted, forced);
            }
        }
    }

    /// <summary>
    /// Plain icons are 60x60 at y -10; highlighted ones are 100x100 at y -6.2.
    /// </summary>
    private void ResizeToDoImage()
    {
        if (_currentIcon == IconSpriteType.ToDoIconNormal || _currentIcon == IconSpriteType.ToDoIconAlert)
        {
            _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 60);
            _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
            _buttonImage.transform.localPosition = new Vector2(0, -10);
        }
        else if (_currentIcon == IconSpriteType.ToDoIconNormalHighlighted || _currentIcon == IconSpriteType.ToDoIconAlertHighlighted)
        {
            _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
            _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
            _buttonImage.transform.localPosition = new Vector2(0, -6.2f);
        }
    }

    /// <summary>
    /// Always updates the state, but swaps the sprite only when unforced and both the old and new
    /// icons are plain. Example: an unforced change from Normal to Alert plays the chalk erase,
    /// while NormalHighlighted to AlertHighlighted only changes the state.
    /// </summary>
    void ChangeIcon(IconSpriteType icon, bool forced = false)
    {
        bool flipImage = false;
        if (!forced)
        {
            if (_currentIcon == IconSpriteType.ToDoIconNormal || _currentIcon == IconSpriteType.ToDoIconAlert)
            {
                if (icon == IconSpriteType.ToDoIconNormal || icon == IconSpriteType.ToDoIconAlert)
                {
                    flipImage = true;
                }
            }
        }

        _currentIcon = icon;
        if (flipImage)
        {
            // Ends any chalk erase already running so that two animations never write the sprite.
            StopAllCoroutines();
            Sprite newIconSprite = _resourceManager.GetSpriteFromEnum(icon);
            StartCoroutine(DoEraseChalkAnimation(newIconSprite));
        }

        flipImage = false;
    }

    /// <summary>
    /// Also stops any running chalk erase. It moves the paw to (0, -175, 0) over 0.15 seconds and
    /// stops the particle system.
    /// </summary>
    public void HurryPawAnimation()
    {
        StopAllCoroutines();
        _catPaw.transform.DOLocalMove(new Vector3(0, -175, 0), 0.15f);
        _ps.Stop();
        ResizeToDoImage();
    }
}
