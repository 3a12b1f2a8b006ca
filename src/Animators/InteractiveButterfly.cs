/*
 * Butterfly furniture that uses the Gothic skin. When Unity calls Start it offsets the interaction
 * point. During a cat interaction the furniture loops Int_Butterfly2 while the cat, facing left,
 * plays Int_Butterfly. The furniture switches to Off once the interaction flag is cleared, and
 * again in StopCatInteraction.
 */
using System.Collections;
using CatCafe.Behaviours;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace CatCafe.Animators {
  public class InteractiveButterfly : InteractiveFurnitureAnimatorBase {
    private Vector2 _interactionPointOffset = new Vector2(0.63f, -0.11f);

    protected void Start ()
    {
      // base.Start finds FurnitureInteraction, so it has to run before the offset is applied.
      base.Start();
      //offset from base animator
      FurnitureInteraction.transform.localPosition = _interactionPointOffset;
    }

    protected override IEnumerator RunCatInteraction (CatInstance cat)
    {
      var catAnimator = cat.Behaviour.AI.Animator as CatAnimator;
      catAnimator.SetFaceLeft(true);
      _animationState.SetAnimation(0, "Int_Butterfly2", true);
      catAnimator.SetAnimation("Int_Butterfly");
      // Yields a frame at a time while IsInteractingWithCat stays true.
      while (IsInteractingWithCat) {
        yield return null;
      }
      _animationState.SetAnimation(0, "Off", false);
    }

    protected override string FindInitialSkinName ()
    {
      return "Gothic";
    }

    public override void StopCatInteraction ()
    {
      base.StopCatInteraction();
      _animationState.SetAnimation(0, "Off", true);
    }
  }
}
