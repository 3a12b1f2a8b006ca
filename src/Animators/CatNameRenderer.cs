/*
 * Shows a cat's name as shadowed text that fades in and out, and can be revealed for a set time
 * before fading away again. Awake finds the text and puts it on the front sorting layer. The fade
 * and peek coroutines drive the alpha through SetWidgetAlpha, and SetText changes the words.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Runaway.Extensions;

namespace CatCafe.Animators
{
    public class CatNameRenderer : BehaviourWidget
    {
        public ShadowedTextMesh Text;
        private MeshRenderer _textMesh;

        void Awake()
        {
            // Awake needs a child named FrontText carrying a ShadowedTextMesh, and the later lines
            // use it without a null check.
            Text = transform.SearchForNamedChild<ShadowedTextMesh>("FrontText");
            _textMesh = Text.GetComponent<MeshRenderer>();
            _textMesh.sortingLayerName = "FrontEffects";
        }

        private void Start()
        {

        }

        /// <summary>
        /// Steps the alpha by frame time until it reaches or passes the end value. When fading out,
        /// the widget is switched off only after the alpha has dropped to zero or below.
        /// </summary>
        protected override IEnumerator FadeWidget(bool fadingIn)
        {
            if (fadingIn)
            {
                if (!_widgetIsActive)
                {
                    SetWidgetActive(true);
                    // A hidden widget is switched on at zero alpha first, so the fade starts from
                    // invisible instead of popping in.
                    SetWidgetAlpha(0.0f);
                }

                while (Text.BaseColor.a < 1.0f)
                {
                    float newAlpha = Text.BaseColor.a + (Time.deltaTime * WIDGET_FADE_IN_SPEED);
                    SetWidgetAlpha(newAlpha);
                    yield return null;
                }
            }
            else
            {
                while (Text.BaseColor.a > 0.0f)
                {
                    float newAlpha = Text.BaseColor.a - (Time.deltaTime * WIDGET_FADE_OUT_SPEED);
                    SetWidgetAlpha(newAlpha);
                    yield return null;
                }

                SetWidgetActive(false);
            }
        }

        protected override void SetDisplayWidget(bool active)
        {
            if (Text != null)
                Text.gameObject.SetActive(active);
        }

        protected override void SetWidgetAlpha(float alpha)
        {
            Color newBaseColor = Text.BaseColor;
            Color newShadowColor = Text.ShadowColor;
            // Base and shadow share one alpha, so the shadow never outlasts the letters during a
            // fade.
            newBaseColor.a = newShadowColor.a = alpha;
            Text.SetBaseColor(newBaseColor);
            Text.SetShadowColor(newShadowColor);
        }

        protected override IEnumerator PeekAtWidgetRoutine(float duration)
        {
            if (!_widgetIsActive || Text.BaseColor.a < 1.0f)
                BeginFadeWidget(true);

            // The cooldown only ever grows. With 0.5 s left, a 2 s peek sets it to 2 s, but a 0.3
            // s peek leaves it at 0.5 s.
            if (duration > _widgetDisplayCooldown)
                _widgetDisplayCooldown = duration;

            while (_widgetDisplayCooldown > 0.0f)
            {
                _widgetDisplayCooldown -= Time.deltaTime;
                yield return null;
            }

            BeginFadeWidget(false);
        }

        public void SetText(string textString)
        {
            Text.SetText(textString);
        }
    }
}
