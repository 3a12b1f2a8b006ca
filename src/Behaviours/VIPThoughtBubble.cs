/*
 * A thought bubble variant that shows several trait icons at once in place of a single attention
 * icon. Awake finds the bubble renderer, every SpriteRenderer under the VIPView child as a trait
 * slot, and the attention icon. Start fills each slot with a help placeholder and hides the
 * attention icon. SetupTraits then fills the slots in order, and SetAlert swaps between the trait
 * slots and the attention icon. Only the bone-following coroutine is overridden here.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Zenject;
using CatCafe.Enums;
using Runaway.Extensions;
using CatCafe.Managers;
using CatCafe.Animators;
using Spine;
using Spine.Unity;

namespace CatCafe.Behaviours
{
    public class VIPThoughtBubble : ThoughtBubbleBase
    {
        SpriteRenderer[] _traitIcons;
        SpriteRenderer _attentionIcon;

        protected override void Awake()
        {
            base.Awake();
            _renderer = transform.SearchForNamedChild<SpriteRenderer>("ThoughtBubbleRenderer");
            Transform defaultViewTransform = _renderer.transform.SearchForNamedChild("VIPView");
            // Slot order follows the order returned by GetComponentsInChildren under VIPView, and
            // SetupTraits assigns traits by that index.
            _traitIcons = defaultViewTransform.GetComponentsInChildren<SpriteRenderer>();
            _attentionIcon = _renderer.transform.SearchForNamedChild<SpriteRenderer>("AttentionIcon");
        }

        protected override void Start()
        {
            base.Start();
            foreach (var traitIcon in _traitIcons)
            {
                traitIcon.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.IconHelp);
            }
            _attentionIcon.enabled = false;
        }

        public override void SetupTraits(CatTrait[] desiredTraits, Color colour)
        {
            for (int i = 0; i < _traitIcons.Length; i++)
            {
                // Traits map to slots by index. With 3 slots and 2 traits, slots 0 and 1 show
                // traits and slot 2 shows the help icon. Traits beyond the slot count are ignored.
                if (i < desiredTraits.Length)
                {
                    _resourceManager.GetSpriteFromCatTraitIntoImage(desiredTraits[i], _traitIcons[i]);
                }
                else
                {
                    _traitIcons[i].sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.IconHelp);
                }
            }
        }

        protected override IEnumerator FollowTarget(string bone) // Spine Animation Bone Target Follow
        {
            Bone targetBone = ((SkeletonRenderer)TargetAnimator.SkeletonAnimation).Skeleton.Bones.Where(i => i.Data.Name == bone).FirstOrDefault();
            while (_targetTransform != null)
            {
                // Unlike ThoughtBubble, this follow has no slow-frame snap: every frame, however
                // long, uses the spring step.
                var targetPosition = (Vector2)_targetTransform.TransformPoint(new Vector2(targetBone.WorldX, targetBone.WorldY)) + BoneOffset;
                var targetDelta = GetTargetDelta(targetPosition);

                _velocity += targetDelta;
                _velocity *= _damping * _speed * Time.deltaTime;
                this.transform.position += (Vector3)_velocity;

                _renderer.sortingOrder = -(int)(_targetTransform.transform.position.y * 1000);
                _trail1.sortingOrder = _renderer.sortingOrder;
                _trail2.sortingOrder = _renderer.sortingOrder;
                // Every trait slot and the attention icon draw one order above the bubble so they
                // stay on top of it.
                for (int i = 0; i < _traitIcons.Length; i++)
                {
                    _traitIcons[i].sortingOrder = _renderer.sortingOrder + 1;
                }
                _attentionIcon.sortingOrder = _renderer.sortingOrder + 1;
                yield return 0;
            }
        }

        public override float SetFocus(bool focus)
        {
            // Only the trait slots take the focus alpha; the attention icon keeps its own colour.
            var thinkingAlpha = base.SetFocus(focus);

            for (int i = 0; i < _traitIcons.Length; i++)
            {
                var color = _traitIcons[i].color;
                color.a = thinkingAlpha;
                _traitIcons[i].color = color;
            }

            return thinkingAlpha;
        }

        public override void SetAlert(bool alert)
        {
            foreach (var traitIcon in _traitIcons)
            {
                // Alert and trait display are mutually exclusive: true shows only the attention
                // icon, and false shows only the trait slots.
                traitIcon.enabled = !alert;
            }
            _attentionIcon.enabled = alert;
        }

        public class Factory : Factory<VIPThoughtBubble>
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

            public VIPThoughtBubble Create(BehaviourBase behaviour)
            {
                var thoughtBubble = Create();
                // Here _behaviour is set before Initialize, which is the reverse of the order in
                // ThoughtBubble's factory.
                thoughtBubble._behaviour = behaviour;
                thoughtBubble.Initialize(_resourceManager, _furnitureManager, _snapshotModeManager, _hintsManager);
                thoughtBubble.SetThoughtBubbleMovementParameters(0.1f, 0.6f, 2f, 1f);
                return thoughtBubble;
            }
        }
    }
}
