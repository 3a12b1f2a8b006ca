/*
 * Bee furniture that cats can play with. When Unity calls Start it moves the interaction point.
 * While a cat interacts, the furniture loops Int_Butterfly2 next to the cat's Int_Butterfly, and
 * it turns Off when the interaction ends. The skeleton uses the Bee skin instead of the item ID.
 */
using System.Collections;
using CatCafe.Behaviours;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace CatCafe.Animators {
  public class InteractiveBee : InteractiveFurnitureAnimatorBase {
    /// <summary>
    /// Local offset of the interaction point from the furniture animator.
    /// </summary>
    private Vector2 _interactionPointOffset = new Vector2(0.63f, -0.11f);

    protected void Start ()
    {
      // base.Start runs first so that FurnitureInteraction is found before it is moved.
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
      // Polls once per frame until StopCatInteraction clears the flag.
      while (IsInteractingWithCat) {
        yield return null;
      }
      _animationState.SetAnimation(0, "Off", false);
    }

    protected override string FindInitialSkinName ()
    {
      return "Bee";
    }

    public override void StopCatInteraction ()
    {
      base.StopCatInteraction();
      _animationState.SetAnimation(0, "Off", true);
    }
  }
}
