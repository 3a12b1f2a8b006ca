/*
 * Keeps a collectible pinned above a moving target, which is either a Transform or a named bone of
 * a Spine skeleton, by placing it again every frame from a coroutine. SetTarget and SetTargetBone
 * each stop any running follow before they start a new one, so only one follow loop runs at a
 * time. Taps are passed on to an optional AI delegate instead of being handled here.
 */
using UnityEngine;
using Zenject;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Linq;
using CatCafe.Animators;
using CatCafe.Interfaces;
using UnityEngine.EventSystems;
using CatCafe.AI;

namespace CatCafe.Behaviours
{
    public class GhostCollectibleBehaviour : CollectibleBehaviour, ITargetFollower
    {
        public AIBase TapDelegate;

		public Transform TargetTransform { get; set; }
		public AnimatorBase TargetAnimator { get; set; }
		public Vector2 BoneOffset;

        private Coroutine _moveRoutine;

		protected override void Awake()
		{
			base.Awake();
            // A fixed offset of 0.8 units up is added to every placed position, and it overwrites
            // any value set in the Inspector.
            this.BoneOffset = new Vector2(0, 0.8f);
		}

		// Generic target follow
		public void SetTarget(Transform target)
		{
            StopAllCoroutines();
            TargetTransform = target;
            _moveRoutine = StartCoroutine(FollowTarget());
		}

		// Spine animation bone target follow
		public void SetTargetBone(Transform targetTransform, AnimatorBase targetAnimator, string bone)
		{
            StopAllCoroutines();
            TargetTransform = targetTransform;
            TargetAnimator = targetAnimator;
            _moveRoutine = StartCoroutine(FollowTarget(bone));
		}

		IEnumerator FollowTarget()
		{
            while (TargetTransform != null)
            {
                Vector2 targetPosition = TargetTransform.position;
				JumpToPoint(targetPosition);
				// Lower targets get higher sorting orders, so objects nearer the bottom draw in
				// front. For example, y = 1.5 gives -1500 and y = -0.5 gives 500.
				_itemIcon.sortingOrder = -(int)(TargetTransform.transform.position.y * 1000);
				yield return 0;
			}
		}

		IEnumerator FollowTarget(string bone)
		{
            Bone targetBone = ((SkeletonRenderer)TargetAnimator.SkeletonAnimation).Skeleton.Bones.Where(i => i.Data.Name == bone).FirstOrDefault();

			while (TargetTransform != null)
			{
            // A bone's WorldX and WorldY are in the skeleton's own space, and TransformPoint
            // through the target's transform turns them into a world position.
            var targetPosition = (Vector2)TargetTransform.TransformPoint(new Vector2(targetBone.WorldX, targetBone.WorldY));
            
            this.transform.position = targetPosition + BoneOffset;
			_itemIcon.sortingOrder = -(int)(TargetTransform.transform.position.y * 1000);	
			yield return 0;
			}
		}

        public void JumpToPoint(Vector2 point)
        {
            this.transform.position = point + BoneOffset;
        }

        public override void OnTapStart(PointerEventData data)
        {
            if (TapDelegate != null)
            {
                TapDelegate.HandleCollectibleChildTapped();
            }
        }

        public void StopFollowing()
        {
            // Stops only the routine stored by the most recent SetTarget or SetTargetBone call.
            StopCoroutine(_moveRoutine);
        }

		public class GhostFactory : Factory<GhostCollectibleBehaviour>
		{
			public GhostFactory() { }
		}
	}
}
