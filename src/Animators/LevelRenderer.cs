/*
 * Shows a level number as text beside a star sprite, both taken from the first matching child
 * components in Awake.
 */
using UnityEngine;

namespace CatCafe.Animators
{
    public class LevelRenderer : BehaviourWidget
    {
        private SpriteRenderer _starSprite;
        private TextMesh _levelLabel;

        void Awake()
        {
            _starSprite = GetComponentInChildren<SpriteRenderer>();
            _levelLabel = GetComponentInChildren<TextMesh>();
        }

        public void SetLevel(int level)
        {
            _levelLabel.text = level.ToString();
        }

        /// <summary>
        /// Only the star is toggled, and the level text stays as it is.
        /// </summary>
        protected override void SetDisplayWidget(bool active)
        {
            if (_starSprite != null)
                _starSprite.gameObject.SetActive(active);
        }
    }
}
