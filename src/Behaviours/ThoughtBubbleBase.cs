using System.Collections;
using UnityEngine;
using CatCafe.Enums;
using Runaway.Extensions;
using CatCafe.Managers;
using CatCafe.Animators;

namespace CatCafe.Behaviours
{
    /// <summary>
    /// Bubble that floats after a character on a damped spring, either after its transform or
    /// after a bone of its skeleton, and hides while furniture or photo mode is on. Taps on it go
    /// to the character it belongs to.
    /// </summary>
    public abstract class ThoughtBubbleBase : InteractableBehaviour
    {
        public const float FocusedAlpha = 1f;
        public const float UnfocusedAlpha = 0.6f;

        /// <summary>
        /// Offset from the target's position, used when following a transform.
        /// </summary>
        public Vector2 BubbleOffset;
        /// <summary>
        /// Offset from the bone, used when following a bone.
        /// </summary>
        public Vector2 BoneOffset;
        /// <summary>
        /// Intent to be visible, kept so the bubble can come back once furniture mode ends.
        /// </summary>
        public bool WantsToShow;

        public AnimatorBase TargetAnimator { get; private set; }

        protected ResourceManager _resourceManager;
        protected FurnitureManager _furnitureManager;
        protected SnapshotModeUIController _snapshotModeUIController;
        protected HintsManager _hintsManager;
        protected BehaviourBase _behaviour;

        protected SpriteRenderer _renderer;
        protected SpriteRenderer _trail1;
        protected SpriteRenderer _trail2;
        /// <summary>
        /// Trail positions for the bubble shapes other than the first, set on the prefab.
        /// </summary>
        [SerializeField] protected Vector2 _trail1Offset;
        [SerializeField] protected Vector2 _trail2Offset;
        protected IconSpriteType _chosenImage = IconSpriteType.ThoughtBubble1;

        protected Transform _targetTransform;
        protected Vector2 _velocity;
        protected float _minDistance;
        protected float _damping;
        protected float _speed;
        protected float _stiffness;

        protected Coroutine _traitMatchIconRoutine;
        protected Vector3 _defaultTraitMatchScale;
        protected Color _defaultTraitMatchColor;

        private string _targetBone;
        private Coroutine _followCoroutine;
        private bool _started;

        public void Initialize(ResourceManager resourceManager, FurnitureManager furnitureManager, SnapshotModeUIController snapshotModeManager, HintsManager hintsManager)
        {
            _resourceManager = resourceManager;
            _furnitureManager = furnitureManager;
            _snapshotModeUIController = snapshotModeManager;
            _hintsManager = hintsManager;
        }

        protected virtual void Awake()
        {
            _renderer = GetComponentInChildren<SpriteRenderer>(true);
            _trail1 = transform.SearchForNamedChild<SpriteRenderer>("Trail1");
            _trail2 = transform.SearchForNamedChild<SpriteRenderer>("Trail2");
        }

        /// <summary>
        /// Picks one of the three bubble shapes at random. Runs once: at the engine's Start, or
        /// first from GameStarted for a bubble the startable manager starts.
        /// </summary>
        protected override void Start()
        {
            if (_started)
                return;
            _started = true;
            base.Start();
            _chosenImage = (IconSpriteType)Random.Range((int)IconSpriteType.ThoughtBubble1, (int)IconSpriteType.ThoughtBubble3 + 1);
        }

        /// <summary>
        /// Disabling stops the follow coroutine, so it starts again each time the bubble shows.
        /// </summary>
        private void OnEnable()
        {
            BeginFollow();
        }

        /// <summary>
        /// The values are the dead zone, the damping, the speed and the spring stiffness.
        /// </summary>
        public void SetThoughtBubbleMovementParameters(float minDistance, float damping, float speed, float stiffness)
        {
            _minDistance = minDistance;
            _damping = damping;
            _speed = speed;
            _stiffness = stiffness;
        }

        public void SetTarget(Transform target)
        {
            _targetTransform = target;
            _targetBone = null;
            BeginFollow();
        }

        public void SetTargetBone(Transform target, AnimatorBase animator, string bone)
        {
            _targetTransform = target;
            TargetAnimator = animator;
            _targetBone = bone;
            BeginFollow();
        }

        private void BeginFollow()
        {
            if (_followCoroutine != null)
            {
                StopCoroutine(_followCoroutine);
                _followCoroutine = null;
            }

            if (_targetTransform == null || !isActiveAndEnabled)
                return;

            _followCoroutine = StartCoroutine(_targetBone == null ? FollowTarget() : FollowTarget(_targetBone));
        }

        public void JumpToPoint(Vector2 point)
        {
            transform.position = point + BubbleOffset;
            _velocity = Vector2.zero;
        }

        /// <summary>
        /// The spring's pull towards the target point, nothing inside the dead zone.
        /// </summary>
        protected Vector2 GetTargetDelta(Vector2 targetPosition)
        {
            Vector2 delta = targetPosition - (Vector2)transform.position;
            if (delta.magnitude < _minDistance)
            {
                return Vector2.zero;
            }
            return delta * _stiffness;
        }

        protected virtual IEnumerator FollowTarget()
        {
            while (_targetTransform != null)
            {
                var targetPosition = (Vector2)_targetTransform.position + BubbleOffset;
                _velocity += GetTargetDelta(targetPosition);
                _velocity *= _damping * _speed * Time.deltaTime;
                transform.position += (Vector3)_velocity;

                _renderer.sortingOrder = -(int)(_targetTransform.position.y * 1000);
                _trail1.sortingOrder = _renderer.sortingOrder;
                _trail2.sortingOrder = _renderer.sortingOrder;
                yield return 0;
            }
        }

        protected abstract IEnumerator FollowTarget(string bone);

        public void TryShow()
        {
            WantsToShow = true;
            if (_furnitureManager.IsFurnitureModeActive() || _snapshotModeUIController.IsShowing)
            {
                return;
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            WantsToShow = false;
            gameObject.SetActive(false);
        }

        public void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            gameObject.SetActive(!furnitureModeSet && WantsToShow);
        }

        /// <summary>
        /// A focused bubble is fully opaque, an unfocused one faded; returns the alpha used.
        /// </summary>
        public virtual float SetFocus(bool focus)
        {
            float alpha = focus ? FocusedAlpha : UnfocusedAlpha;
            foreach (SpriteRenderer bubbleRenderer in new[] { _renderer, _trail1, _trail2 })
            {
                Color color = bubbleRenderer.color;
                color.a = alpha;
                bubbleRenderer.color = color;
            }
            return alpha;
        }

        public abstract void SetAlert(bool alert);

        public abstract void SetupTraits(CatTrait[] traits, Color colour);

        /// <summary>
        /// Bubbles without a trait match icon ignore this.
        /// </summary>
        public virtual void SetDisplayTraitMatchIcon(bool display)
        {
        }

        protected virtual IEnumerator TransitionTraitMatchIcon(bool transitionIn)
        {
            yield break;
        }
    }
}
