/*
 * Full-screen overlay that blocks input behind a canvas sorting layer and can show a dimming fade
 * that dismisses on tap. The nested Factory creates the blocker and sets its canvas sorting and
 * private flags before Start, which applies them through BlockAllBehind and FadePanel. Kill fades
 * the overlay out and destroys it after the given duration, and StopKillingBlocker can cancel that
 * while the fade is still running.
 */
using DG.Tweening;
using Runaway.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.InputBlocking
{
    public delegate void OnBlockerDismissedHandler();

    public class InputBlocker : MonoBehaviour
    {
        public OnBlockerDismissedHandler OnBlockerDismissed = null;

        private bool _blockAllBehindLayer = false;
        private bool _fadeStatus = false;
        private bool _tapToClose = false;
        public bool Visible = false;
        /// <summary>
        /// Set by Kill and checked by StopKillingBlocker to decide whether there is a fade-out to
        /// cancel.
        /// </summary>
        bool killing = false;

        public Canvas BlockerCanvas = null;

        #region Private Variables
        private GameObject _panel;
        private Image _fade;
        private const float visibleOpacity = 0.6f;
        
        float _fadeOutDuration = 0.2f;
        Coroutine _fadeOut;
        #endregion

        void Awake()
        {
            _panel = transform.SearchForNamedChild("Panel").gameObject;
            _fade = transform.SearchForNamedChild<Image>("Fade");
        }

        void Start()
        {
            BlockAllBehind(_blockAllBehindLayer);
            FadePanel(_fadeStatus);
        }


        public void BlockAllBehind(bool blockAllBehindLayer)
        {
            _panel.SetActive(blockAllBehindLayer);
        }

        public void FadePanel(bool fade)
        {
            _fade.gameObject.SetActive(fade);
            if (_tapToClose == true)
            {
                //clicking on the panel straight away after it spawns force closes it, so temporarily disable this function
                _tapToClose = false;
                StartCoroutine(SetTapToTrue());
            }
            else
            {
                StopCoroutine(SetTapToTrue());
            }

            // Visible chooses the target alpha, 0.6 when true and 0 when false, tweened over 0.2
            // seconds; an invisible blocker keeps its fade image active but fully transparent.
            float opacity = Visible ? visibleOpacity : 0;

            _fade.DOFade(opacity, 0.2f);
        }

        public IEnumerator SetTapToTrue()
        {
            yield return new WaitForSeconds(0.2f);
            _tapToClose = true;
        }

        public bool StopKillingBlocker()
        {
            if (killing)
            {
                if (_fadeOut != null)
                {
                    // Stops the pending Destroy and the running tween before fading the panel back
                    // in, so the blocker survives.
                    StopCoroutine(_fadeOut);
                    _fadeOut = null;
                }
                _fade.DOKill();

                FadePanel(true);
                return true;
            }
            else
            {
                return false;
            }
        }


        public void Kill(float duration = 0.2f)
        {
            killing = true;
            _fadeOutDuration = duration;
            // The coroutine handle is kept so StopKillingBlocker can cancel the destroy.
            _fadeOut = StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            _fade.DOFade(0, _fadeOutDuration);
            // Tap-to-close is turned off so a tap during the fade-out cannot raise
            // OnBlockerDismissed.
            _tapToClose = false;
            yield return new WaitForSeconds(_fadeOutDuration);
            UnityEngine.GameObject.Destroy(gameObject);
        }


        public void ClosePanelWithTap()
        {
            // Taps are ignored until tap-to-close is enabled and a handler is set.
            if (_tapToClose == true && OnBlockerDismissed != null)
            {
                OnBlockerDismissed();
            }
        }

        #region Nested Classes
        public class Factory : Factory<InputBlocker>
        {
            public InputBlocker Create(string sortingLayer, int sortOrder, bool blockAllBehindLayer = true, bool fade = false, bool tapToClose = false, OnBlockerDismissedHandler handle = null, bool visible = true)
            {
                var blocker = Create();
                blocker.BlockerCanvas = blocker.GetComponent<Canvas>();
                // The canvas renders against the main camera at the given sorting layer and order,
                // which decides what the blocker sits above.
                blocker.BlockerCanvas.worldCamera = Camera.main;
                blocker.BlockerCanvas.sortingLayerName = sortingLayer;
                blocker.BlockerCanvas.sortingOrder = sortOrder;
                blocker._blockAllBehindLayer = blockAllBehindLayer;
                blocker._fadeStatus = fade;
                blocker._tapToClose = tapToClose;
                blocker.OnBlockerDismissed = handle;
                blocker.Visible = visible;
                return blocker;
            }
        }
        #endregion
    }
}
