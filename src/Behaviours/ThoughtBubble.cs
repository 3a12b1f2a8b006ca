/*
 * A thought bubble that trails a character with damped, velocity-based motion and shows a single
 * attention or trait icon on top of its main sprite. The Factory creates it for a given behaviour
 * and sets its movement parameters. The injected Initialize registers it with the
 * StartableManager, and GameStarted runs Awake and the base Start again before it applies the
 * chosen bubble sprite. Two follow coroutines, one for a Transform and one for a Spine bone, move
 * the bubble toward its target each frame and keep the icon layered above it. A separate coroutine
 * animates the trait-match icon in, or resets it when it is hidden.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using CatCafe.Enums;
using Runaway.Extensions;
using CatCafe.Managers;
using CatCafe.Animators;
using Spine;
using Spine.Unity;

namespace CatCafe.Behaviours
{
    public class ThoughtBubble : ThoughtBubbleBase, Interfaces.IGameStartable 
    {
        SpriteRenderer _attentionIcon;
        SpriteRenderer _traitMatchIcon;
        public Sprite Image { private get; set; }
        StartableManager _startableManager;

        [Inject]
        void Initialize(ResourceManager resourceManager, FurnitureManager furnitureManager, SnapshotModeUIController snapshotModeManager, HintsManager hintsManager, StartableManager startableManager)
        {
            base.Initialize(resourceManager, furnitureManager, snapshotModeManager, hintsManager);

            _startableManager = startableManager;
            _startableManager.RegisterForStartup(this);
        }

        protected override void Awake()
        {
            base.Awake();
            Transform defaultViewTransform = _renderer.transform.SearchForNamedChild("DefaultView");
            _attentionIcon = defaultViewTransform.SearchForNamedChild<SpriteRenderer>("AttentionIcon");
            _traitMatchIcon = defaultViewTransform.SearchForNamedChild<SpriteRenderer>("TraitMatchIcon");

            // These defaults are captured so that hiding the trait-match icon can restore the
            // scale and colour it had before any transition.
            _defaultTraitMatchScale = _traitMatchIcon.transform.localScale;
            _defaultTraitMatchColor = _traitMatchIcon.color;
        }

        public void GameStarted()
        {
            // Awake runs again so the icon lookups and the trait-match defaults are refreshed
            // before the base Start runs.
            Awake();
            base.Start();
            _renderer.sprite = _resourceManager.GetSpriteFromEnum(_chosenImage);
            // Only bubble sprites other than ThoughtBubble1 move the two trail renderers to their
            // stored offsets. ThoughtBubble1 leaves the trails where they are.
            if (_chosenImage != IconSpriteType.ThoughtBubble1)
            {
                _trail1.transform.localPosition = _trail1Offset;
                _trail2.transform.localPosition = _trail2Offset;
            }
        } 

        protected override IEnumerator FollowTarget() // Generic Target Follow
        {
                while (_targetTransform != null) 
                {
                    // We're going to pretend that most frames are valid, but if we hit a bogus one, just jump to the target.
                    if (Time.deltaTime > (1f/15f))
                    {
                        // A frame longer than 1/15 s (about 0.067 s, for example 0.1 s at 10 fps)
                        // takes this branch. The bubble snaps to the target plus BubbleOffset and
                        // velocity is zeroed, so the spring step never runs with a large
                        // deltaTime.
                        var targetPosition = (Vector2) _targetTransform.position + BubbleOffset;
                        this.transform.position = (Vector2) targetPosition;
                        _velocity = Vector2.zero;
                    }
                    else
                    {
                    var targetPosition = (Vector2) _targetTransform.position + BubbleOffset;
                    // Each frame adds the pull toward the target to the velocity, then scales the
                    // whole velocity by damping × speed × deltaTime. The step therefore shrinks on
                    // shorter frames, and the old velocity decays whenever that product is below
                    // 1.
                    var targetDelta = GetTargetDelta(targetPosition);
                    _velocity += targetDelta;
                    _velocity *= _damping * _speed * Time.deltaTime;
                    this.transform.position += (Vector3)_velocity;
                    // Sorting follows the target's y, not the bubble's: y = 2 gives -2000. Both
                    // trails share that order, and the attention icon sits one above so it draws
                    // over the bubble.
                    _renderer.sortingOrder = -(int)(_targetTransform.transform.position.y * 1000);
                    _trail1.sortingOrder = _renderer.sortingOrder;
                    _trail2.sortingOrder = _renderer.sortingOrder;
                    _attentionIcon.sortingOrder = _renderer.sortingOrder + 1;
                    }
                    yield return 0;
                }
        }

        protected override IEnumerator FollowTarget(string bone) // Spine Animation Bone Target Follow
        {            
            // The first bone whose data name matches is found once. The loop then reads that
            // bone's current world position on every frame.
            Bone targetBone = ((SkeletonRenderer)TargetAnimator.SkeletonAnimation).Skeleton.Bones.Where(i => i.Data.Name == bone).FirstOrDefault();

			while(_targetTransform != null)
			{
                // We're going to pretend that most frames are valid, but if we hit a bogus one, just jump to the target.
                if (Time.deltaTime > (1f / 15f))
                {
                    // Uses the same snap rule as the generic follow, but aims at the bone
                    // converted to world space through the target's transform, plus BoneOffset.
                    var targetPosition = (Vector2)_targetTransform.TransformPoint(new Vector2(targetBone.WorldX, targetBone.WorldY)) + BoneOffset;
                    this.transform.position = (Vector2)targetPosition;
                    _velocity = Vector2.zero;
                }
                else
                {
					var targetPosition = (Vector2)_targetTransform.TransformPoint(new Vector2(targetBone.WorldX, targetBone.WorldY)) + BoneOffset;
					var targetDelta = GetTargetDelta(targetPosition);

					_velocity += targetDelta;
					_velocity *= _damping * _speed * Time.deltaTime;
					this.transform.position += (Vector3)_velocity;

					_renderer.sortingOrder = -(int)(_targetTransform.transform.position.y * 1000);
                    _trail1.sortingOrder = _renderer.sortingOrder;
                    _trail2.sortingOrder = _renderer.sortingOrder;
                    _attentionIcon.sortingOrder = _renderer.sortingOrder + 1;
                }

				yield return 0;
			} 
        }

        public override float SetFocus(bool focus)
        {
            // The base decides the alpha for the focus state. Only the attention icon's alpha is
            // replaced, and its RGB tint is kept.
            var thinkingAlpha = base.SetFocus(focus);
            var attentionIconColor = _attentionIcon.color;
            attentionIconColor.a = thinkingAlpha;
            _attentionIcon.color = attentionIconColor;
            return thinkingAlpha;
        }

        public void SetIconActive(bool active)
        {
            _attentionIcon.gameObject.SetActive(active);
        }

        public void SetAttentionIcon(Sprite sprite)
        {
            SetAttentionIcon(sprite, Vector2.one, Vector2.zero);
        }

        public void SetAttentionIcon(Sprite sprite, Vector2 scale)
        {
            SetAttentionIcon(sprite, scale, Vector2.zero);
        }

        public void SetAttentionIcon(Sprite sprite, Vector2 scale, Vector2 shift)
        {
            // Every call resets the tint to white and activates the icon again, which clears any
            // earlier trait colour.
            SetAttentionIconTint(Color.white);
            SetIconActive(true);
            _attentionIcon.transform.localScale = scale;
            _attentionIcon.transform.localPosition = shift;
            _attentionIcon.sprite = sprite;
        }


        public override void SetAlert(bool alert)
        {
            // Passing false leaves the icon unchanged; hiding it goes through SetIconActive.
            if (alert)
            {
                SetAttentionIcon(_resourceManager.GetSpriteFromEnum(IconSpriteType.Attention));
            }
        }

        public void SetTraitIcon(Sprite sprite, Color colour)
        {
            // The sprite must be set before the tint, because SetAttentionIcon resets the colour
            // to white.
            SetAttentionIcon(sprite);
            SetAttentionIconTint(colour);
        }

        public void SetAttentionIconTint(Color color)
        {
            _attentionIcon.color = color;
        }

        public override void SetupTraits(CatTrait[] traits, Color colour)
        {
            // Only the first trait is shown, so traits must contain at least one element.
            SetTraitIcon(_resourceManager.GetSpriteFromCatTrait(traits[0]), colour);
        }

        public override void SetDisplayTraitMatchIcon(bool display)
        {
            // Stopping the previous transition keeps two coroutines from writing the icon's scale
            // and colour at the same time.
            if (_traitMatchIconRoutine != null)
            {
                StopCoroutine(_traitMatchIconRoutine);
            }

            _traitMatchIconRoutine = StartCoroutine(TransitionTraitMatchIcon(display));
        }

        protected override IEnumerator TransitionTraitMatchIcon(bool transitionIn)
        {
            if (transitionIn)
            {
                _traitMatchIcon.enabled = transitionIn;
                // The current scale and colour are the end state of the animation, and the icon
                // starts squashed to zero height.
                var iconScale = _traitMatchIcon.transform.localScale;
                var iconColor = _traitMatchIcon.color;
                var clearColor = iconColor;
                clearColor.a = 0f;
                _traitMatchIcon.transform.localScale = new Vector3(iconScale.x, 0, iconScale.z);
                _traitMatchIcon.color = iconColor;

                float elapsedTime = 0f;
                float stretchTargetTime = 2f; 
                float fadeTargetTime = 0.2f;
                // Elapsed time runs at double speed. The 2-unit stretch therefore takes about 1 s
                // of real time, and the 0.2 fade completes after about 0.1 s, because Color.Lerp
                // clamps its factor at 1.
                float timeMultiplier = 2f;

                while (elapsedTime < stretchTargetTime)
                {
                    elapsedTime += Time.deltaTime * timeMultiplier;
                    // The icon's height is eased by MathExtensions.Spring from 0 toward the stored
                    // y scale.
                    float iconScaleYPos = MathExtensions.Spring(0f, iconScale.y, elapsedTime);
                    _traitMatchIcon.color = Color.Lerp(clearColor, iconColor, elapsedTime/fadeTargetTime);
                    _traitMatchIcon.transform.localScale = new Vector3(iconScale.x, iconScaleYPos, iconScale.z);
                    yield return 0;
                }
            }
            else
            {
                // Hiding restores the defaults captured in Awake at once, with no animation.
                _traitMatchIcon.transform.localScale = _defaultTraitMatchScale;
                _traitMatchIcon.color = _defaultTraitMatchColor;
                _traitMatchIcon.enabled = transitionIn;
            }
        }
       
        public override void OnTapStart(PointerEventData data)
        {
            // Taps go to the owning behaviour that the factory set.
            _behaviour.OnTapStart(data);
        }

        public class Factory : Factory<ThoughtBubble>
        {
            ResourceManager _resourceManager;
            FurnitureManager _furnitureManager;
            SnapshotModeUIController _snapshotModeManager;
            HintsManager _hintsManager;

            [Inject]
            public void Initialise
            (
                ResourceManager resourceManager, 
                FurnitureManager furnitureManager, 
                SnapshotModeUIController snapshotModeManager,
                HintsManager hintsManager
            )
			{
                _resourceManager = resourceManager;
                _furnitureManager = furnitureManager;
                _snapshotModeManager = snapshotModeManager;
                _hintsManager = hintsManager;
			}

            public ThoughtBubble Create(BehaviourBase behaviour)
            {
                var thoughtBubble = Create();
                // This four-argument call is not this class's five-argument injected Initialize,
                // so no StartableManager registration happens here.
                thoughtBubble.Initialize(_resourceManager, _furnitureManager, _snapshotModeManager, _hintsManager);
                thoughtBubble._behaviour = behaviour;
                thoughtBubble.SetThoughtBubbleMovementParameters(0.1f, 0.6f, 2f, 1f);
                return thoughtBubble;
            }
        }
    }
}
