/*
 * Shows a tap hint whose text meshes follow the widget's visibility, while its arrow sprite
 * appears and starts a looping side-to-side slide only while the cat-assignment tutorial goal is
 * active. ResetParent puts the hint back under the injected HintsRoot transform.
 */
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace CatCafe.Animators
{
    public class TapHint:HintBase
    {
        MeshRenderer[] _textRenderers;
        SpriteRenderer _spriteRenderer;
        Transform _hintsRootTransform;
        const float arrowAnimationEndPoint = 1f;
        const float arrowAnimationLoopTime = 0.5f;
        /// <summary>
        /// Set once the looping tween starts and never cleared, so each instance creates the arrow
        /// tween at most once.
        /// </summary>
        bool _arrowIsAnimating;
        private GoalManager _goalManager;
        private const string assignCatTutorialStepGoalID = "t_assign1";


        [Inject]
        void Initialize(HintsRoot hintsRoot, GoalManager goalManager)
        {
            _hintsRootTransform = hintsRoot.transform;
            _goalManager = goalManager;
        }

        /// <summary>
        /// Caches every child MeshRenderer and the first child SpriteRenderer, then hides them all;
        /// with false the goal check short-circuits, so _goalManager is not read here.
        /// </summary>
        void Awake ()
        {
            _textRenderers = GetComponentsInChildren<MeshRenderer>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            SetDisplayWidget(false);
        }

        protected override void SetDisplayWidget(bool active)
        {
            base.SetDisplayWidget(active);

            foreach(var text in _textRenderers)
                text.enabled = active;

            // The arrow is shown only when the hint is shown and the tutorial goal is active;
            // otherwise the sprite is hidden, but a tween that is already running is not stopped.
            if( active && _goalManager.IsGoalActive(assignCatTutorialStepGoalID))
            {
                _spriteRenderer.enabled = true;
                StartArrowAnimation();
            }
            else
            {
                _spriteRenderer.enabled = false;
            }
        }

        private void StartArrowAnimation()
        {
            if(_spriteRenderer.enabled && !_arrowIsAnimating)
            {
                _arrowIsAnimating = true;
                // Loops forever (-1) as a yoyo: the arrow slides to local x 1 over 0.5 s, slides
                // back over 0.5 s, and repeats.
                _spriteRenderer.transform.DOLocalMoveX( arrowAnimationEndPoint, arrowAnimationLoopTime ).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InSine);
            }
        }

        public void ResetParent()
        {
            transform.SetParent(_hintsRootTransform);
        }
    }
}
