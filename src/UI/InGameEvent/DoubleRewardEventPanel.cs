/*
 * Shows an info panel for the active double-reward event. It picks localized texts and currency
 * images for each event type and scales in and out with DOTween. It asks its owner to close
 * through OnRequestClosePanel in three cases: the event finishes, the fake close button is
 * pressed, or the input blocker it creates in Start reports a hide. Closing goes through the
 * owner, which is expected to run CleanUpBeforeCloseUI to remove that blocker.
 */
using System.Collections;
using DG.Tweening;
using CatCafe.UIControllers;
using CatCafe.UI.UIButton;
using CatCafe.Managers;
using Runaway.Extensions;
using Zenject;
using CatCafe.UI.InputBlocking;
using CatCafe.Enums;
using CatCafe.Data;
using CatCafe.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.InGameEvent
{
    public class DoubleRewardEventPanel : MonoBehaviour
    {
        public delegate void OnRequestClosePanelHandler();

        /// <summary>
        /// The panel never closes itself. Every close path only raises this event, and nothing
        /// happens when no one has subscribed.
        /// </summary>
        public event OnRequestClosePanelHandler OnRequestClosePanel;

        /// <summary>
        /// The panel starts at this scale in Start and AnimateOut returns to it. If it is left at
        /// its default of 0, the panel is invisible until AnimateIn runs.
        /// </summary>
        public float OffScreenScale;
        public float OnScreenScale = 1f;

        public float AnimationSpeed = 5f;

        // Member Variables
        private CustomButton _fakeCloseButton;
        private Text _title;
        private LocalizedText _localizedTitle;
        private Text _subtitle;
        private LocalizedText _localizedSubtitle;
        private Text _description;
        private LocalizedText _localizedDescription;
        private Image _tokenImage;
        private Image _fishImage;

        // Zen Managers
        AudioManager _audioManager;
        IGEventManager _igEventManager;
        InputBlockerManager _inputBlockerManager;
        #region Dependency Injection
        [Inject]
        void Initialize(AudioManager audioManager, IGEventManager igEventManager, InputBlockerManager inputBlockerManager)
        {
            _audioManager = audioManager;

            _igEventManager = igEventManager;
            // Subscribes during injection, which happens before Awake and Start, so an event that
            // finishes early still requests a close.
            _igEventManager.OnEventFinished += HandleEventFinished;

            _inputBlockerManager = inputBlockerManager;
        }

        #endregion

        #region Unity Methods

        private void Awake()
        {
            GetReferences();
        }

        private void Start()
        {
            RefreshPanel();
            // The blocker covers the HUD and world behind the panel and hands
            // InputBlockerHideHandler as its hide callback, which requests a close.
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, InputBlockerHideHandler);
            // Sets the scale to the off-screen value so that AnimateIn grows the panel from it.
            transform.localScale = new Vector3(OffScreenScale, OffScreenScale, OffScreenScale);
        }

        #endregion

        #region Private Methods

        private void GetReferences()
        {
            Transform container = transform.SearchForNamedChild("Container");
            _fakeCloseButton = transform.SearchForNamedChild<CustomButton>("FakeCloseButton");
            _title = container.SearchForNamedChild<Text>("Title");
            _localizedTitle = _title.GetComponent<LocalizedText>();
            _subtitle = container.SearchForNamedChild<Text>("Subtitle");
            _localizedSubtitle = _subtitle.GetComponent<LocalizedText>();
            _description = container.SearchForNamedChild<Text>("Description");
            _localizedDescription = _description.GetComponent<LocalizedText>();
            _tokenImage = container.SearchForNamedChild<Image>("ImageHolder/CurrencyImage1");
            _fishImage = container.SearchForNamedChild<Image>("ImageHolder/CurrencyImage2");

            _fakeCloseButton.RegisterEvent(HandleCloseEventPanel);
        }
        public void CleanUpBeforeCloseUI()
        {
            // Removes the blocking layer that Start created, passing 0.2 to the removal call.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
        }
        
        #endregion

        #region - - - - - - - Data Updates - - - - - - -

        public void RefreshPanel()
        {
            // With no active event the panel keeps whatever texts and images it already had.
            if (!_igEventManager.EventIsActive)
            {
                return;
            }
            // Each event type sets all three text keys and decides which currency images show.
            // Other event types leave the panel unchanged.
            switch(_igEventManager.ActiveIGEvent.EventType)
            {
            case IGEventType.DoubleCurrencyEvent:
                _localizedTitle.SetKeyAndUpdate("EVENT_NAME_DOUBLE_CURRENCY");
                _localizedDescription.SetKeyAndUpdate("EVENT_DECS_DOUBLE_CURRENCY");
                _localizedSubtitle.SetKeyAndUpdate("EVENT_SUBTITLE_DOUBLE_CURRENCY");
                _tokenImage.gameObject.SetActive(true);
                _fishImage.gameObject.SetActive(true);
                break;
            case IGEventType.DoubleFishEvent:
                _localizedTitle.SetKeyAndUpdate("EVENT_NAME_DOUBLE_FISH");
                _localizedDescription.SetKeyAndUpdate("EVENT_DESC_DOUBLE_FISH");
                _localizedSubtitle.SetKeyAndUpdate("EVENT_SUBTITLE_DOUBLE_FISH");
                _tokenImage.gameObject.SetActive(false);
                _fishImage.gameObject.SetActive(true);
                break;
            case IGEventType.DoubleTokensEvent:
                _localizedTitle.SetKeyAndUpdate("EVENT_NAME_DOUBLE_TOKENS");
                _localizedDescription.SetKeyAndUpdate("EVENT_DESC_DOUBLE_TOKENS");
                _localizedSubtitle.SetKeyAndUpdate("EVENT_SUBTITLE_DOUBLE_TOKENS");
                _tokenImage.gameObject.SetActive(true);
                _fishImage.gameObject.SetActive(false);
                break;
            default:
                break;
            }
        }

        #endregion

        #region - - - - - - Event Handlers - - - - - -

        // Event handler called when an IG Event is finished
        public void HandleEventFinished(IGEventData igEvent)
        {
            // Close this panel when the event it is tied to finishes
            RequestCloseUI();
        }

        public void HandleCloseEventPanel()
        {
            RequestCloseUI();
        }

        private void InputBlockerHideHandler()
        {
            RequestCloseUI();
        }

        private void RequestCloseUI()
        {
            if (OnRequestClosePanel != null)
            {
                OnRequestClosePanel();
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// Plays the swoosh sound and scales to OnScreenScale over 0.3 s, finishing the coroutine
        /// only when the tween completes, so a UI controller can wait for it.
        /// </summary>
        public IEnumerator AnimateIn(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshIn);
            Tween tween = transform.DOScale(new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), 0.3f).SetEase(Ease.OutQuad);
            yield return tween.WaitForCompletion();
        }

        public IEnumerator AnimateOut(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshOut);
            // Mirrors AnimateIn with an InQuad ease back to OffScreenScale.
            Tween tween = transform.DOScale(new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), 0.3f).SetEase(Ease.InQuad);
            yield return tween.WaitForCompletion();
        }

        #endregion Animation

    }
}
