using CatCafe.Animators;
using UnityEngine;

namespace CatCafe.Interfaces
{
    /// <summary>
    /// Something that follows a transform, or a named Spine bone of an animator.
    /// </summary>
    public interface ITargetFollower
    {
        void SetTarget(Transform target);

        void SetTargetBone(Transform targetTransform, AnimatorBase targetAnimator, string bone);
    }
}
