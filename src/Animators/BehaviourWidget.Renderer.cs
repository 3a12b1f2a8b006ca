using System.Collections;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Animators
{
    /// <summary>
    /// The renderer side of a widget: it has no animation of its own, so the animation members do
    /// nothing, and the fade and peek routines only toggle the widget. Subclasses with text or
    /// sprites override the fade, the alpha and the peek.
    /// </summary>
    public partial class BehaviourWidget
    {
        public AnimationMode GetCurrentMode()
        {
            return AnimationMode.Idle;
        }

        public void SetMode(AnimationMode mode)
        {
        }

        public void SetAnimation(string animation)
        {
        }

        public void SetAnimationSpeedModifier(float modifier)
        {
        }

        public void SetFaceLeft(bool faceLeft)
        {
        }

        /// <summary>
        /// Size of the box around every renderer under the widget; zero when it has none.
        /// </summary>
        public Vector2 GetRendererSize()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return Vector2.zero;
            }

            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds.min);
                bounds.Encapsulate(renderers[i].bounds.max);
            }
            return bounds.size;
        }

        public void SetAnimatorOffset(Vector2 offset)
        {
            transform.localPosition = offset;
        }

        public void SetSortingLayer(string sortingLayer)
        {
            foreach (Renderer widgetRenderer in GetComponentsInChildren<Renderer>(true))
            {
                widgetRenderer.sortingLayerName = sortingLayer;
            }
        }

        /// <summary>
        /// Without an alpha to fade, the widget is shown or hidden at once.
        /// </summary>
        protected virtual IEnumerator FadeWidget(bool fadingIn)
        {
            SetWidgetActive(fadingIn);
            yield break;
        }

        protected virtual void SetWidgetAlpha(float alpha)
        {
        }

        /// <summary>
        /// Shows the widget for at least duration seconds, then hides it; a longer pending
        /// cooldown is kept.
        /// </summary>
        protected virtual IEnumerator PeekAtWidgetRoutine(float duration)
        {
            if (!_widgetIsActive)
                BeginFadeWidget(true);

            if (duration > _widgetDisplayCooldown)
                _widgetDisplayCooldown = duration;

            while (_widgetDisplayCooldown > 0.0f)
            {
                _widgetDisplayCooldown -= Time.deltaTime;
                yield return null;
            }

            BeginFadeWidget(false);
        }
    }
}
