using System.Collections.Generic;
using CatCafe.Enums;
using Spine.Unity;
using UnityEngine;

namespace CatCafe.Animators {
  /// <summary>
  /// Sets up a thought bubble's Spine animator. SetupAnimator maps the Forming, Idle and Unforming
  /// modes to animations of the same names, finds the child skeleton, its state and its mesh
  /// renderer, and then calls ReadyForStartup.
  /// </summary>
  public class ThoughtBubbleAnimator : AnimatorBase {

    public void SetupAnimator()
    {
      //setup modes to poses
      _modesToPoses = new Dictionary<AnimationMode, string[]>() {
        {AnimationMode.Forming, new string[] {"Forming"}},
        {AnimationMode.Idle, new string[] {"Idle"}},
        {AnimationMode.Unforming, new string[] {"Unforming"}}
      };

      SkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
      _animationState = SkeletonAnimation.AnimationState;
      BaseRenderer = GetComponentInChildren<MeshRenderer>();
      ReadyForStartup();
    }

    public override void SetMode(AnimationMode mode)
    {
      base.SetMode(mode);
    }
  }
}
