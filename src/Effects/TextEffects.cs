/*
 * Pulses the alpha of every TextMesh and UI Text under this object in a sine wave when ColorEbb is
 * set. Start caches the components. RestartEffect first zeroes their alpha through Reset, then
 * starts a coroutine that sets alpha each frame and keeps RGB unchanged. The coroutine loops until
 * it is stopped or the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

namespace CatCafe.Effects
{
    public class TextEffects : MonoBehaviour
    {
        private float _amplitude = 0.4f;
        private float _frequency = 2f;
        private float _yOffset = 0.6f;

        public bool ColorEbb;
        public bool IsChild;

        private TextMesh[] _textMeshes;
        private Text[] _uiTexts;

        private DateTime _startTime;

        void Start()
        {
            _textMeshes = GetComponentsInChildren<TextMesh>();
            _uiTexts = GetComponentsInChildren<Text>();
        }

        public void RestartEffect()
        {
            // Before Start has run, the arrays are still null, so the effect has no texts to
            // change.
            if (ColorEbb && isActiveAndEnabled)
            {
                Reset();
                StartCoroutine(ColorEbbRoutine());
            }
        }



        private IEnumerator ColorEbbRoutine()
        {
            var elapsedTime = 0f;

            while (true)
            {
                // With amplitude 0.4 and offset 0.6, alpha swings between 0.2 and 1.0 and starts
                // at 0.6 when t is 0. A frequency of 2 gives a period of about 3.14 seconds.
                float alpha = _amplitude * Mathf.Sin(elapsedTime*_frequency) + _yOffset;

                if (_textMeshes != null)
                    foreach (TextMesh tm in _textMeshes)
                    {
                        UnityEngine.Color previousColour = tm.color;
                        tm.color = new UnityEngine.Color(previousColour.r, previousColour.g, previousColour.b, alpha);
                    }

                if (_uiTexts != null)
                    foreach (Text t in _uiTexts)
                    {
                        UnityEngine.Color previousColour = t.color;
                        t.color = new UnityEngine.Color(previousColour.r, previousColour.g, previousColour.b, alpha);
                    }

                // Time.deltaTime follows scaled game time, so the pulse freezes when timeScale is
                // 0.
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Sets alpha to zero on all cached texts and keeps their colour. With null arrays it does
        /// nothing, which also applies when Unity calls Reset in the editor.
        /// </summary>
        public void Reset()
        {
            if (_textMeshes != null)
                foreach (TextMesh tm in _textMeshes)
                {
                    UnityEngine.Color previousColour = tm.color;
                    tm.color  = new UnityEngine.Color(previousColour.r,previousColour.g,previousColour.b,0);
                }

            if (_uiTexts != null)
                foreach (Text t in _uiTexts)
                {
                    UnityEngine.Color previousColour = t.color;
                    t.color = new UnityEngine.Color(previousColour.r, previousColour.g, previousColour.b, 0);
                }
        }
    }
}
