/*
 * Swaps a door sprite to its open image for a set time while playing an enter or exit sound, then
 * switches back to the closed image. Zenject injection stores the managers and reads the closed
 * sprite from the Door child. SetOpenDoorSprite supplies the open image, and StartOpenDoor runs
 * one open-and-close coroutine at a time.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Enums;
using Runaway.Extensions;
using DG.Tweening;
using UnityEngine;
using CatCafe.Managers;
using Zenject;

namespace CatCafe.Animators
{
    public class DoorAnimator : RendererBase
    {
        private Coroutine _doorOpenRoutine;
        private SpriteRenderer _doorRenderer;
        private Sprite _doorClosedSprite;
        private Sprite _doorOpenSprite;
        private AudioManager _audioManager;
        private ResourceManager _resourceManager;
        private StartableManager _startableManager;

        /// <summary>
        /// The closed sprite is whatever the Door child shows at injection time, so the door has to
        /// be showing its closed image then.
        /// </summary>
        [Inject]
        void Initialize(AudioManager audioManager, ResourceManager resourceManager, StartableManager startableManager)
        {
            _audioManager = audioManager;
            _resourceManager = resourceManager;
            _startableManager = startableManager;

            GetReferences();
        }

        private void GetReferences()
        {
            _doorRenderer = transform.SearchForNamedChild<SpriteRenderer>("Door");
            _doorClosedSprite = _doorRenderer.sprite;
        }

        public void StartOpenDoor(float duration, bool customerEntering)
        {
            // The running routine is stopped first, so a second call restarts the full duration
            // instead of letting the earlier routine close the door partway through.
            if (_doorOpenRoutine != null)
                StopCoroutine(_doorOpenRoutine);

            _doorOpenRoutine = StartCoroutine(OpenDoor(duration, customerEntering));
        }

        private IEnumerator OpenDoor(float duration, bool customerEntering)
        {
            if (customerEntering)
                _audioManager.PlaySFX(AudioEvent.CustomerEnter);
            else
                _audioManager.PlaySFX(AudioEvent.CustomerExit);

            // Shows whatever sprite SetOpenDoorSprite last stored.
            _doorRenderer.sprite = _doorOpenSprite;
            yield return new WaitForSeconds(duration);
            _doorRenderer.sprite = _doorClosedSprite;
        }

        public void SetOpenDoorSprite(Sprite sprite)
        {
            _doorOpenSprite = sprite;
        }

    }
}
