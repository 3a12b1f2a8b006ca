/*
 * Shows a customer's name as shadowed text, with an info icon placed just right of it, and fades
 * both together. Awake finds the text and the icon. SetText rewrites the name and moves the icon
 * to follow the new text width, and SetToVIPTag tints the text and icon alike. The fade and peek
 * coroutines change only alpha, through SetWidgetAlpha, which updates both pieces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Runaway.Extensions;
using CatCafe.Managers;
using CatCafe.Enums;

namespace CatCafe.Animators
{
    public class CustomerNameRenderer : BehaviourWidget
    {
        public ShadowedTextMesh Text;
        public Vector2 Offset;
        private MeshRenderer _textMesh;
        private SpriteRenderer _infoIcon;

        void Awake()
        {
            Text = transform.SearchForNamedChild<ShadowedTextMesh>("FrontText");
            _textMesh = Text.GetComponent<MeshRenderer>();
            _textMesh.sortingLayerName = "FrontEffects";

            // A child named InfoIcon with a SpriteRenderer must exist, because SetText and
            // SetToVIPTag use it without a null check.
            _infoIcon = transform.SearchForNamedChild<SpriteRenderer>("InfoIcon");
            var rend = _infoIcon.bounds;

            // This is assigned in Awake, so it replaces whatever value was set on the component in
            // the Inspector.
            Offset = new Vector2(-0.15f, -0.2f);
        }

        private void Start()
        {

        }

        /// <summary>
        /// Uses the same stepping as the cat name fade. The info icon fades with the text because
        /// SetWidgetAlpha updates both.
        /// </summary>
        protected override IEnumerator FadeWidget(bool fadingIn)
        {
            if (fadingIn)
            {
                if (!_widgetIsActive)
                {
                    SetWidgetActive(true);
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
            // Alpha is forced to full or zero before toggling, so a widget shown this way is never
            // left half-faded by an interrupted fade.
            float newAlpha = active ? 1 : 0;

            SetWidgetAlpha(newAlpha);

            if (Text != null)
                Text.gameObject.SetActive(active);
            if (_infoIcon != null)
                _infoIcon.gameObject.SetActive(active);
        }

        protected override void SetWidgetAlpha(float alpha)
        {
            if (Text != null)
            {
                Color newBaseColor = Text.BaseColor;
                Color newShadowColor = Text.ShadowColor;
                newBaseColor.a = newShadowColor.a = alpha;
                Text.SetBaseColor(newBaseColor);
                Text.SetShadowColor(newShadowColor);
            }
            // The icon keeps its own colour and takes only the new alpha.
            if (_infoIcon != null)
            {
                Color newInfoIconI = _infoIcon.color;
                newInfoIconI.a = alpha;
                _infoIcon.color = newInfoIconI;
            }

        }

        protected override IEnumerator PeekAtWidgetRoutine(float duration)
        {
            if (!_widgetIsActive || Text.BaseColor.a < 1.0f)
                BeginFadeWidget(true);

            // A peek can only lengthen the remaining time, so a shorter peek during a longer one
            // does not cut it short.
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

            // The icon sits 0.2 units right of the text's right edge, centred on the text's
            // height. A text right edge at x 1.3 with centre y 0.5 puts the icon at (1.5, 0.5).
            Bounds textBounds = _textMesh.bounds;
            float infoIconOffset = 0.2f;
            _infoIcon.transform.position = new Vector2(textBounds.max.x + infoIconOffset, textBounds.center.y );

        }

        /// <summary>
        /// Here VIP and regular customers differ only in colour, and the text and icon always get
        /// the same palette colour.
        /// </summary>
        public void SetToVIPTag(bool isVIP)
        {
            if(isVIP)
            {
                Color pinkColour = ColourReference.GetColour(ColourEnum.PinkColourText);
                Text.BaseColor = pinkColour;
                _infoIcon.color = pinkColour;
            }
            else
            {
                Color lightColour = ColourReference.GetColour(ColourEnum.LightColourText);
                Text.BaseColor = lightColour;
                _infoIcon.color = lightColour;
            }
        }
    }
}
