/*
 * Drives the HUD button for in-game events. It shows or hides the button as events start, finish
 * or change status, picks an icon for the event type, and counts down the time left on each tick.
 * It keeps two flags: _tappedThisSession lets the reward badge be updated, and _wantsToOpen asks
 * for the event panel. Tick opens the panel when all menus are closed and an open has been
 * requested. Requests come when a new event starts at player level 6 or above, or when a new
 * reward index becomes available. Injection subscribes to the manager's events, and GameStarted
 * loads the sprites and applies the current status.
 */
using System.Collections;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Interfaces;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.InGameEvent
{
    public class EventButtonDisplay : MonoBehaviour, IGameTickable, IGameStartable
    {
        /// <summary>
        /// Each field below is set either by injection or by GetReferences, and none is reassigned
        /// afterwards.
        /// </summary>
        private EventUIController _igEventUIController;
        private bool _tappedThisSession;
        private bool _wantsToOpen;
        
        private Transform _rootTransform;
        private GameObject _badge;
        private Text _eventTimeLabel;

        private Image _eventIcon;
        private Sprite _catnipEventSprite;
        private Sprite _matatabiEventSprite;
        private Sprite _leavesEventSprite;
        private Sprite _paperballEventSprite;
        private Sprite _tokenEventSprite;
        private Sprite _fishEventSprite;

        private MenuManager _menuManager;
        private IGEventManager _igEventManager;
        private InventoryManager _inventoryManager;

        private StartableManager _startableManager;
        private ResourceManager _resourceManager;

        [Inject]
        public void Initialise(MenuManager menuManager, EventUIController igEventController,
            IGEventManager igEventManager, InventoryManager inventoryManager, ResourceManager resourceManager,
            StartableManager startableManager)
        {
            _igEventUIController = igEventController;
            _menuManager = menuManager;
            _igEventManager = igEventManager;
            _inventoryManager = inventoryManager;
            _startableManager = startableManager;
            _resourceManager = resourceManager;
            // Registering here makes the StartableManager call GameStarted later, which loads the
            // icon sprites before the first status update uses them.
            _startableManager.RegisterForStartup(this);
            _igEventManager.OnNewEventStarted += OnEventStartedHandler;
            _igEventManager.OnEventFinished += OnEventFinishedHandler;
            _igEventManager.OnEventStatusUpdated += HandleEventStatusUpdated;

            GetReferences();
        }

        /// <summary>
        /// The root is the parent transform, so HandleEventStatusUpdated toggles the whole parent
        /// rather than just this object.
        /// </summary>
        private void GetReferences()
        {
            _badge = transform.SearchForNamedChild("Badge").gameObject;
            _rootTransform = transform.parent;

            _eventTimeLabel = transform.SearchForNamedChild<Text>("EventTimerLabel");
            _eventIcon = transform.SearchForNamedChild<Image>("EventIcon");
        }

        public void GameStarted()
        {
            _catnipEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.CatnipEvent);
            _matatabiEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.MatatabiEvent);
            _leavesEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.LeavesEvent);
            _paperballEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.PaperBallEvent);
            _tokenEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.BonusTokenEvent);
            _fishEventSprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.BonusFishEvent);
            
            HandleEventStatusUpdated(_igEventManager.EventIsActive);
        }

        /// <summary>
        /// Unity runs Start as a coroutine here, so registering for ticks happens at once and the
        /// two-second wait delays only the flag check.
        /// </summary>
        IEnumerator Start()
        {
            _startableManager.RegisterForTickUpdates(this);

            _badge.SetActive(false);
            yield return new WaitForSeconds(2);
            //this is used to check if the player has tapped the button this session
            if (_igEventManager.EventIsActive || _inventoryManager.GetPlayerLevel() >= 5)
            {
                _tappedThisSession = true;
            }
        }

        private void OnEventStartedHandler(IGEventData igEventData)
        {
            gameObject.SetActive(true);
            // When no menu is open and the player is level 6 or higher, the panel opens on the
            // next tick. Otherwise a badge appears and badge updates stop until the player taps
            // the button.
            if (_menuManager.allMenusClosed && _inventoryManager.GetPlayerLevel() >= 6)
            {
                _wantsToOpen = true;
            }
            else
            {
                _tappedThisSession = false;
                _badge.SetActive(true);
            }
        }

        private void OnEventFinishedHandler(IGEventData igEventData)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing _wantsToOpen stops Tick from opening the panel again on the following frame.
        /// </summary>
        public void OpenEventPanel()
        {
            _wantsToOpen = false;
            _tappedThisSession = true;
            _igEventUIController.ShowMenu();
        }

        public void HandleEventStatusUpdated(bool isEventCurrentlyActive)
        {
            // The parent is always hidden first, so at player level 5 or below it stays hidden
            // even while an event runs.
            _rootTransform.gameObject.SetActive(false);
            if (_inventoryManager.GetPlayerLevel() > 5)
            {
                _rootTransform.gameObject.SetActive(isEventCurrentlyActive);
            }

            if (isEventCurrentlyActive)
            {
                switch (_igEventManager.ActiveIGEvent.EventType)
                {
                    // The double-currency and double-token events share the token icon and margin.
                    // A regular event is matched on its currency name, and a name not listed keeps
                    // the previous sprite and margin.
                    case IGEventType.DoubleCurrencyEvent:
                        _eventIcon.sprite = _tokenEventSprite;
                        SetEventIconMargins(8f);
                        break;
                    case IGEventType.DoubleTokensEvent:
                        _eventIcon.sprite = _tokenEventSprite;
                        SetEventIconMargins(8f);
                        break;
                    case IGEventType.DoubleFishEvent:
                        _eventIcon.sprite = _fishEventSprite;
                        SetEventIconMargins(5f);
                        break;
                    case IGEventType.RegularEvent:
                        switch (_igEventManager.ActiveIGEvent.EventCurrencyName)
                        {
                            case "EVENT_CURRENCY_LEAF":
                                _eventIcon.sprite = _leavesEventSprite;
                                SetEventIconMargins(7f);
                                break;
                            case "EVENT_CURRENCY_CATNIP":
                                _eventIcon.sprite = _catnipEventSprite;
                                SetEventIconMargins(3f);
                                break;
                            case "EVENT_CURRENCY_MATATABI":
                                _eventIcon.sprite = _matatabiEventSprite;
                                SetEventIconMargins(0f);
                                break;
                            case "EVENT_CURRENCY_PAPERBALL":
                                _eventIcon.sprite = _paperballEventSprite;
                                SetEventIconMargins(9f);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Insets the icon evenly on all four sides. A margin of 8 sets offsetMin to (8, 8) and
        /// offsetMax to (-8, -8), shrinking the icon by 16 units in each direction.
        /// </summary>
        private void SetEventIconMargins(float margin)
        {
            RectTransform maskTransform = _eventIcon.rectTransform;
            maskTransform.offsetMax = new Vector2(-margin, -margin);
            maskTransform.offsetMin = new Vector2(margin, margin);
        }

        /// <summary>
        /// Reward index that last triggered an automatic open. Starting at -1 means the first
        /// available index, for example 0, differs and triggers an open. The same index then does
        /// not trigger again.
        /// </summary>
        private int lastOpenedForIndex = -1;

        public void Tick()
        {
            if (_igEventManager.EventIsActive)
            {
                if (gameObject.activeSelf)
                {
                    _eventTimeLabel.text = TimeManager.GetEventCountdownTimeString(_igEventManager.GetTimeLeftForCurrentEvent());
                }

                // The badge is only updated after the player has tapped this session or Start has
                // set the flag. Until then, a badge shown by OnEventStartedHandler stays visible.
                if (_tappedThisSession)
                {
                    int rewardIndex = _igEventManager.IsAnyRewardAvailable();
                    // A result above -1 means a reward is available. Only regular events show the
                    // badge, and other event types clear it.
                    if (_igEventManager.ActiveIGEvent.EventType == IGEventType.RegularEvent && _igEventManager.IsAnyRewardAvailable() > -1)
                    {
                        _badge.SetActive(true);
                        if (rewardIndex != lastOpenedForIndex && _inventoryManager.GetPlayerLevel() >= 6f)
                        {
                            _wantsToOpen = true;
                            lastOpenedForIndex = rewardIndex;
                        }
                    }
                    else
                    {
                        _badge.SetActive(false);
                    }
                }

                // The open request waits here until every menu is closed, so a request made while
                // a menu was open is acted on later.
                if (_menuManager.allMenusClosed == true && _wantsToOpen == true)
                {
                    OpenEventPanel();
                }
            }
        }
    }
}
