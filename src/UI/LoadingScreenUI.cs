/*
 * Shows a full-screen loading overlay whose graphics under FadableParent fade together through a
 * DOTween sequence. It also shows the account ID and can swap the logo for a localized sprite.
 * Show and Hide start or cancel one tracked fade coroutine, which runs a completion callback after
 * FadeDuration. While ForceLoadingScreen is set, Hide does nothing, so the overlay stays up.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Managers;
using Runaway.Extensions;
using DG.Tweening;
using System.Collections;
using System;

namespace CatCafe.UI
{
    public class LoadingScreenUI : MonoBehaviour
    {
        PlayerAccountManager _playerAccountManager;
        LocalizationManager _localizationManager;

        [Tooltip("Whether the loading screen should be shown at the start of the scene")]
        public bool ShowOnStart = true;
        [Tooltip("The amount of time it takes for the loading screen to fade out")]
        public float FadeDuration = 1f;
        /// <summary>
        /// Defaults to true, which makes every Hide call return early.
        /// </summary>
        public bool ForceLoadingScreen = true;

        // The graphics that will be shown at the start of the scene
        Graphic[] _fadableElements;

        Text _userIDText;
        Image _logo;
        LoadingPaws _loadingPaws;

        Coroutine _fading;

        #region Zenject - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        [Inject]
        void Initialize(PlayerAccountManager playerAccountManager, LocalizationManager localizationManager)
        {
            _playerAccountManager = playerAccountManager;
            _localizationManager = localizationManager;
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Unity Methods - - - - - - - - - - - - - - - - - - - - - - - - - -

        void Awake()
        {
            Transform fadableElementsParent = transform.SearchForNamedChild("FadableParent");
            // Gathered once in Awake, so graphics added under FadableParent later are not faded.
            _fadableElements = fadableElementsParent.GetComponentsInChildren<Graphic>();

            _loadingPaws = transform.SearchForNamedChild<LoadingPaws>("LoadingPaws");

            _userIDText = transform.SearchForNamedChild<Text>("FadableParent/UserID");
            _logo = transform.SearchForNamedChild<Image>("FadableParent/Title");
        }

        void Start()
        {
            if (ShowOnStart)
            {
                // Starts fully opaque with no fade and shows the paws.
                Show(false, true);
            }

            _userIDText.text = "ID: " + _playerAccountManager.AccountID;

            // this happens after language manager load
            if (_localizationManager.DoesKeyExisit("SPRITE_LOGO"))
            {
                // The localized string is used as a Resources path to a sprite, and the logo
                // changes only when that key exists.
                _logo.sprite = Resources.Load<Sprite>(_localizationManager.GetString("SPRITE_LOGO"));
            }
        }
        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Public Methods - - - - - - - - - - - - - - - - - - - - - - - - -

        public void Show(bool fade, bool showLoadingPaws)
        {
            gameObject.SetActive(true);

            if (fade)
            {
                // A running fade is stopped before a new one starts, so an earlier fade's callback
                // cannot fire after this call.
                if (_fading != null)
                {
                    StopCoroutine(_fading);
                }
                // Fades from 0 to 1, and the paws appear only after the fade ends.
                _fading = StartCoroutine(DoFade(0f, 1f, () =>
                {
                    if (showLoadingPaws)
                    {
                        _loadingPaws.Show();
                    }
                }));
            }
            else
            {
                if (_fading != null)
                {
                    StopCoroutine(_fading);
                    _fading = null;
                }
                // Kills any tween still targeted at this component, then forces full opacity
                // immediately.
                this.DOKill();
                SetAlphas(1f);
                if (showLoadingPaws)
                {
                    _loadingPaws.Show();
                }
            }

        }

        public void Hide(bool fade)
        {
            if (ForceLoadingScreen)
            {
                return;
            }

            // An inactive screen is left alone, so a hidden overlay is not hidden twice.
            if (gameObject.activeSelf)
            {

                // The paws hide at once, before any fade starts.
                _loadingPaws.Hide();
                if (fade)
                {
                    if (_fading != null)
                    {
                        StopCoroutine(_fading);
                    }
                    // The object is deactivated only after the fade out has finished.
                    _fading = StartCoroutine(DoFade(1f, 0f, () =>
                    {
                        gameObject.SetActive(false);
                    }));
                }
                else
                {
                    SetAlphas(0f);
                    gameObject.SetActive(false);
                }
            }
        }

        private void SetAlphas(float alpha)
        {
            foreach (Graphic element in _fadableElements)
            {
                element.SetAlpha(alpha);
            }
        }

        /// <summary>
        /// Sets every element to the start alpha, then joins one fade per element so they all run
        /// in parallel over FadeDuration. Targeting the sequence at this lets DOKill cancel it. The
        /// wait equals the tween length, so the callback runs about when the fade ends.
        /// </summary>
        private IEnumerator DoFade(float start, float end, Action onCompleteCallback = null)
        {
            // A fade still running is killed, so two fades cannot fight over the same alphas.
            this.DOKill();
            Sequence fadeSequence = DOTween.Sequence().SetTarget(this);
            foreach (Graphic element in _fadableElements)
            {
                element.SetAlpha(start);
                fadeSequence.Join(element.DOFade(end, FadeDuration));
            }
            yield return new WaitForSeconds(FadeDuration);
            if (onCompleteCallback != null)
            {
                onCompleteCallback();
            }
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
    }
}
