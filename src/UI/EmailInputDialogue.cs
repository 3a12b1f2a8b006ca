/*
 * Pop-up that asks the player for an email address and sends it to
 * PlayerAccountManager.RegisterEmail. Show stores a success callback, adds a blocking layer over
 * the HUD and world with Close registered as its callback, and scales the dialogue in. Close
 * removes that layer and scales the dialogue out, deactivating it at the end. An empty field or a
 * failed registration shows an error notification and leaves the dialogue open. A successful
 * registration first invokes the stored callback and then shows a thank-you notification; once
 * that is dismissed, the dialogue closes and 10 of Currency.HC are added through InventoryManager.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.InputBlocking;
using DG.Tweening;
using Runaway.Extensions;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI
{

    

    /// <summary>
    /// The dialogue that lets the player subscribe with an email address.
    /// </summary>
    public class EmailInputDialogue : MonoBehaviour
    {
        /// <summary>
        /// Localization keys for the two notification pop-ups; each string is looked up at the
        /// moment the pop-up is shown.
        /// </summary>
        const string EMAIL_SUBSCRIBED_TITLE_LOCALIZATION_KEY = "SHOP_THANKS_TITLE";
        const string EMAIL_ERROR_TITLE_LOCALIZATION_KEY = "SHOP_ERROR_TITLE";
        const string EMAIL_SUBSCRIBED_DESCRIPTION_KEY = "EVENT_DIALOG_REWARD_TITLE";
        const string EMAIL_ERROR_DESCRIPTION_KEY = "ERROR_UNKNOWN_DESC";

        [Tooltip("The amount of time in seconds it takes for this dialogue to animate in and out.")]
        public float AnimateTime = 0.25f;

        private ModalDialogueManager _modalDialogueManager;
        private PlayerAccountManager _playerAccountManager;
        private InputBlockerManager _inputBlockerManager;
        private LocalizationManager _localizationManager;
        private InventoryManager _inventoryManager;
        private InputField _inputField;
        private Action _onSuccessCallback;
        private Coroutine _animatingInOrOut;

        [Inject]
        private void Initialize(ModalDialogueManager modalDialogueManager, PlayerAccountManager playerAccountManager, InputBlockerManager inputBlockerManager, LocalizationManager localizationManager, InventoryManager inventoryManager)
        {
            _modalDialogueManager = modalDialogueManager;
            _playerAccountManager = playerAccountManager;
            _inputBlockerManager = inputBlockerManager;
            _localizationManager = localizationManager;
            _inventoryManager = inventoryManager;
        }

        private void Awake()
        {
            _inputField = transform.SearchForNamedChild<InputField>("Container/InputField");
        }

        public void Show(Action onSuccessCallback)
        {
            _onSuccessCallback = onSuccessCallback;

            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, Close);
            gameObject.SetActive(true);
            // Stopping coroutines cancels a running DoAnimateOut, which would otherwise deactivate
            // the object after this new animate-in.
            StopAllCoroutines();

            StartCoroutine(DoAnimateIn());
        }

        public void Close()
        {
            // The layer is removed on every call, even when the dialogue is already hidden, while
            // the scale-out runs only when it is active.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
    
            if (gameObject.activeSelf == true)
            {
                StopAllCoroutines();
                StartCoroutine(DoAnimateOut());
            }
        }

        public void HandleEmailSubmitted()
        {
            string email = _inputField.text;

            // A null or empty address goes straight to the failure path without contacting
            // PlayerAccountManager.
            if (string.IsNullOrEmpty(email))
            {
                Debug.LogWarning("Email string is null or empty");
                OnEmailRegisterFailedHandler();
                return;
            }

            _playerAccountManager.RegisterEmail(email, OnEmailRegisterSuccessHandler, OnEmailRegisterFailedHandler);
        }

        private void OnEmailRegisterFailedHandler()
        {
            Debug.LogWarning("Email fail!!!");
            string title = _localizationManager.GetString(EMAIL_ERROR_TITLE_LOCALIZATION_KEY);
            string description = _localizationManager.GetString(EMAIL_ERROR_DESCRIPTION_KEY);
            // The notification's callback does nothing, so the email dialogue stays open and the
            // player can try again.
            _modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Notification, 
                (accetped) => { return; });
        }

        private void OnEmailRegisterSuccessHandler()
        {
            Debug.LogWarning("Email success");
            // The caller's callback runs before the thank-you pop-up is built; the
            // null-conditional call skips it if Show was given null.
            _onSuccessCallback?.Invoke();
            string title = _localizationManager.GetString(EMAIL_SUBSCRIBED_TITLE_LOCALIZATION_KEY);
            string description = _localizationManager.GetString(EMAIL_SUBSCRIBED_DESCRIPTION_KEY);
            _modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Notification, 
                (accepted) =>
                {
                    // Closing and the 10 HC reward happen only when the notification's callback
                    // fires, and the accepted value is ignored.
                    Close();
                    _inventoryManager.ModifyCurrency(Currency.HC, 10);
                });
        }

        private IEnumerator DoAnimateIn()
        {
            // The start scale is forced (0 here, 1 in DoAnimateOut), so an interrupted tween
            // restarts from a fixed point rather than from mid-way.
            transform.localScale = Vector3.zero;
            var t = transform.DOScale(1, AnimateTime);
            yield return t.WaitForCompletion();
        }

        private IEnumerator DoAnimateOut()
        {
            transform.localScale = Vector3.one;
            var t = transform.DOScale(0, AnimateTime);
            yield return t.WaitForCompletion();
            // Deactivation waits for the tween to complete; Show activates the object again before
            // animating in.
            gameObject.SetActive(false);
        }
    }
}
