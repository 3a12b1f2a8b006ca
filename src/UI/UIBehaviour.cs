/*
 * Base class for UI panels. It shows and hides its GameObject while tracking IsActive, raises a
 * close request event, fades sections in, and slides RectTransforms to a target anchored position
 * along an ease-in-out curve. Both movement overloads share one coroutine slot, so starting any
 * movement stops the one already running. AnimateIn and AnimateOut only wait a frame here;
 * subclasses such as HubUIBehaviour override them.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.UIControllers;
using Zenject;

namespace CatCafe.UI {
    public class UIBehaviour : MonoBehaviour {
        public delegate void OnRequestCloseUIHandler();

        private Coroutine _moveCoroutine;

        public RectTransform RectTransform {
            get { return transform as RectTransform; }
        }

        /// <summary>
        /// The as cast gives null on a plain Transform, so this property only works on objects with
        /// a RectTransform.
        /// </summary>
        public Vector2 AnchoredPosition {
            get { return (transform as RectTransform).anchoredPosition; }
            set { (transform as RectTransform).anchoredPosition = value; }
        }

        /// <summary>
        /// Changes only through HideMenu and ShowMenu, so ToggleMenu follows those calls rather
        /// than the GameObject's actual active state.
        /// </summary>
        public bool IsActive { get; protected set; }

        public event OnRequestCloseUIHandler OnRequestCloseUI;

        public virtual void CleanUpBeforeCloseUI() { }

        public virtual void HideMenu() {
            IsActive = false;
            gameObject.SetActive(false);
        }

        public virtual void ShowMenu() {
            IsActive = true;
            gameObject.SetActive(true);
        }

        public virtual void ToggleMenu() {
            if (IsActive) {
                HideMenu();
            } else {
                ShowMenu();
            }
        }

        public virtual void TriggerOnRequestCloseUI() {
            OnRequestCloseUI?.Invoke();
        }

        public virtual void FadeInSection(Transform sectionRoot, float fadeDuration) {
	        // Every active Text and Image under the root, including the root itself, is set to
	        // alpha 0 and then tweened back to 1 over fadeDuration.
	        foreach (Text text in sectionRoot.GetComponentsInChildren<Text>()) {
		        var col = text.color;
		        col.a = 0;
		        text.color = col;
		        text.DOFade(1, fadeDuration);
	        }
	        foreach (Image image in sectionRoot.GetComponentsInChildren<Image>()) {
		        var col = image.color;
		        col.a = 0;
		        image.color = col;
		        image.DOFade(1, fadeDuration);
	        }
        }
        
        public void AnimateMovement (Vector2 endPosition, float travelTime) {
            // Stops any movement in progress, from either overload, so two slides never fight over
            // positions.
            if (_moveCoroutine != null) {
                StopCoroutine(_moveCoroutine);
            }

            _moveCoroutine = StartCoroutine(LerpObject(endPosition, travelTime));
        }

        protected IEnumerator LerpObject (Vector2 endPosition, float travelTime) {
            Vector2 startPosition = AnchoredPosition;
            float currentTime = 0;
            // Time grows by one frame's delta per step, so the last step can pass 1. The
            // assignment after the loop then snaps exactly to endPosition.
            while (currentTime <= travelTime) {
                currentTime += Time.deltaTime;
                float normalizedValue = currentTime / travelTime;
                float blend = ParametricBlend(normalizedValue);
                AnchoredPosition = Vector2.Lerp(startPosition, endPosition, blend);
                yield return null;
            }

            AnchoredPosition = endPosition;
        }
        
        public void AnimateMovement (Transform subject, Vector2 endPosition, float travelTime) {
            if (_moveCoroutine != null) {
                StopCoroutine(_moveCoroutine);
            }

            _moveCoroutine = StartCoroutine(LerpObject(subject, endPosition, travelTime));
        }

        protected IEnumerator LerpObject (Transform subject, Vector2 endPosition, float travelTime) {
            // Reads the subject's own anchored position, so the subject must have a RectTransform;
            // this object's position is untouched.
            Vector2 startPosition = (subject.transform as RectTransform).anchoredPosition;
            float currentTime = 0;
            while (currentTime <= travelTime) {
                currentTime += Time.deltaTime;
                float normalizedValue = currentTime / travelTime;
                float blend = ParametricBlend(normalizedValue);
                (subject.transform as RectTransform).anchoredPosition = Vector2.Lerp(startPosition, endPosition, blend);
                yield return null;
            }

            (subject.transform as RectTransform).anchoredPosition = endPosition;
        }
        
        /// <summary>
        /// Gives t squared over 2(t squared minus t) plus 1. This maps 0 to 0, 0.5 to 0.5 and 1 to
        /// 1, and 0.25 to 0.1, so motion starts and ends slowly.
        /// </summary>
        protected float ParametricBlend(float t) {
            float sqr = t * t;
            return sqr / (2.0f * (sqr - t) + 1.0f);
        }

        /// <summary>
        /// The default in and out animations just wait one frame, so callers waiting on them
        /// continue on the next frame.
        /// </summary>
        public virtual IEnumerator AnimateOut (UIMenuController controller = null) {
            yield return null;
        }

        public virtual IEnumerator AnimateIn (UIMenuController controller = null) {
            yield return null;
        }

        public virtual void RefreshPanel() {}
    }
}
