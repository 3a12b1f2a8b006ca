/*
 * Wraps a child ShadowRenderer so owners can set the shadow's opacity, visibility and padded size.
 */
using CatCafe.Animators;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
    public class ShadowBehaviour : MonoBehaviour
    {
        const float _shadowPadding = 0.2f;
        ShadowRenderer _shadowRenderer;

        private void Awake()
        {
            // All setters use this renderer, so they only work after Awake.
            _shadowRenderer = GetComponentInChildren<ShadowRenderer>();
        }

        public void SetOpacity(float opacity)
        {
            _shadowRenderer.SetOpacity(opacity);
        }

        /// <summary>
        /// Sets the world size of the shadow sprite
        /// </summary>
        public void SetSize(Vector2 size)
        {
            // Padding adds 0.2 to each axis, so a size of (1, 0.5) gives (1.2, 0.7).
            _shadowRenderer.SetSize(size + Vector2.one * _shadowPadding);
        }

        public void SetShadowVisible(bool visible)
        {
            _shadowRenderer.SetShadowVisible(visible);
        }

        public class Factory : Factory<ShadowBehaviour>
        {
            [Inject]
            public void Initialise()
            {

            }
        }
    }
}
