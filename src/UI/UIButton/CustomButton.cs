/*
 * Button behaviour driven by pointer events: a click plays a sound and invokes a UnityEvent, a
 * press darkens the first Image found, and a release restores its colour. Clicks and presses are
 * ignored while InputBlockerManager reports the UI as blocked, unless this object's name is in its
 * unblocked list. Release is not checked, so a tint applied before blocking began is still undone.
 * Code can replace the click handlers with RegisterEvent and change the sound with SetAudioEvent.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.UIButton
{
    [RequireComponent(typeof(Button))]
    public class CustomButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent _event;

        // Custom Variables

        // Colour change on press
        public bool changeColourTint = true;

        private Color _startingColor;
        private Image _buttonImage;

        AudioEvent soundEventDown = AudioEvent.BasicButtonClick;
        public bool PlayButtonSound = true;

        private InputBlockerManager _inputBlockerManager;
        AudioManager _audioManager;

        void Awake()
        {
            // GetComponentInChildren also searches this object itself, so the button's own Image
            // is used if it has one.
            _buttonImage = GetComponentInChildren<Image>();
            // Store original colour so it is maintained after updating Children
            if (_buttonImage != null)
                _startingColor = _buttonImage.color;
        }

        [Inject]
        public void Initialise(InputBlockerManager inputBlockerManager, AudioManager audioManager)
        {
            _inputBlockerManager = inputBlockerManager;
            _audioManager = audioManager;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The unblocked-list check passes this GameObject's name string, not the object
            // itself.
            if (_inputBlockerManager.UIBlocked && !_inputBlockerManager.CheckGameObjectInUnblockedList(name))
            {
                return;
            }

            if (PlayButtonSound)
            {
                _audioManager.PlaySFX(soundEventDown);
            }

            _event.Invoke();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_inputBlockerManager.UIBlocked && !_inputBlockerManager.CheckGameObjectInUnblockedList(name))
            {
                return;
            }

            if (_buttonImage != null && changeColourTint)
            {
                // Each RGB channel is divided by 1.5 and alpha is kept; for example, white (1,1,1)
                // becomes about (0.67,0.67,0.67).
                _buttonImage.color = new Color(_buttonImage.color.r / 1.5f, _buttonImage.color.g / 1.5f, _buttonImage.color.b / 1.5f, _buttonImage.color.a);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_buttonImage != null && changeColourTint)
            {
                // Restores the colour captured in Awake, so any tint set on the image after Awake
                // is lost on release.
                _buttonImage.color = _startingColor;
            }
        }

        public delegate void HandleButton();
        /// <summary>
        /// Replaces the UnityEvent, dropping listeners set in the Inspector or by earlier calls;
        /// only handleButton remains.
        /// </summary>
        public void RegisterEvent(HandleButton handleButton)
        {
            // Override events
            _event = new UnityEvent();
            _event.AddListener(handleButton.Invoke);
        }

        public void SetAudioEvent(AudioEvent audioEvent)
        {
            // While PlayButtonSound is false the new sound is ignored, so switching sound on later
            // plays the earlier event.
            if (PlayButtonSound)
            {
                soundEventDown = audioEvent;
            }
        }
    }
}
