/*
 * TV furniture. While a cat interacts, the cat plays Int_Tv and the screen loops Commercial, and
 * the screen returns to Off when the interaction stops. ToggleCommercial separately flips
 * ShowIsPlaying between the Commercial and Off screen animations. ReserveCellsForCat is overridden
 * to do nothing.
 */
using System.Collections;
using CatCafe.Behaviours;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
namespace CatCafe.Animators {
  public class InteractiveTV : InteractiveFurnitureAnimatorBase {
    private Vector2 _interactionPointOffset = new Vector2(0f, -0.91f);

    /// <summary>
    /// Only ToggleCommercial reads or writes this value. Cat interactions change the screen
    /// animation without updating it, so it can disagree with what is showing.
    /// </summary>
    public bool                         ShowIsPlaying = false;

    protected void Start ()
    {
      // base.Start has to run first so that FurnitureInteraction exists before it is moved.
      base.Start();
      //offset from base animator
      FurnitureInteraction.transform.localPosition = _interactionPointOffset;
    }

    protected override IEnumerator RunCatInteraction (CatInstance cat)
    {
      (cat.Behaviour.AI.Animator as CatAnimator).SetAnimation("Int_Tv");
      _animationState.SetAnimation(0, "Commercial", true);
      while (IsInteractingWithCat) {
        yield return 0;
      }
      _animationState.SetAnimation(0, "Off", true);
    }

    private void OnPointerDownDelegate(PointerEventData data)
    {
      ToggleCommercial();
    }

    public void ToggleCommercial()
    {
      ShowIsPlaying = !ShowIsPlaying;
      // For example, starting from false, one toggle shows Commercial and a second toggle shows
      // Off.
      if(ShowIsPlaying) {
        _animationState.SetAnimation(0, "Commercial", true);
      } else {
        _animationState.SetAnimation(0, "Off", true);
      }
    }

    protected override void ReserveCellsForCat()
    {
    }

    public override void StopCatInteraction ()
    {
      base.StopCatInteraction();
      _animationState.SetAnimation(0, "Off", true);
    }
  }
}
