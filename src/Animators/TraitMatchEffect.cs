/*
 * Plays a one-shot normal or perfect match effect. SetupAnimator maps the two modes to their
 * animations, turns off ticks, and hides the renderer at a fixed low sort order.
 * PlayAnimationOneShot shows the renderer just before playing.
 */
namespace CatCafe.Animators {
	using System.Collections.Generic;
	using UnityEngine;
	using CatCafe.Enums;

	public class TraitMatchEffect : AnimatorBase {

		MeshRenderer _renderer;

		public void SetupAnimator() {
			_modesToPoses = new Dictionary<AnimationMode, string[]> {
				{ AnimationMode.NormalMatch, new string[] { "Normal" } },
				{ AnimationMode.PerfectMatch, new string[] { "Perfect" } },
			};

			_modesToPres = new Dictionary<AnimationMode, string[]>();

			SkeletonAnimation = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
			_animationState = SkeletonAnimation.AnimationState;
			BaseRenderer = GetComponentInChildren<MeshRenderer>();
			DisableAnimatorTicks();
			_renderer = GetComponent<MeshRenderer>();
			_renderer.enabled = false;
			_renderer.sortingOrder = -1000;
			// Clearing this flag leaves the -1000 order in place; CatAnimator.Tick shows the flag
			// gating sort-order updates.
			ShouldUpdateRendererSortingOrder = false;
		}

		public override void PlayAnimationOneShot(string animation) {
			_renderer.enabled = true;
			base.PlayAnimationOneShot(animation);
		}
	}
}
