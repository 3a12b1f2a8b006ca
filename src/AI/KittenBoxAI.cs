/*
 * Opens or closes a kitten box by forwarding to its animator, which swaps the box sprite.
 */
using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
namespace CatCafe.AI {
  public class KittenBoxAI : AIBase {

    /// <summary>
    /// Animator must be a KittenBoxAnimator, because the as-cast gives null for any other type and
    /// the call then throws.
    /// </summary>
    public void PlayOpenBoxAnimation()
    {
      (Animator as KittenBoxAnimator).PlayOpenBoxAnimation();
    }

    public void PlayCloseBoxAnimation()
    {
      (Animator as KittenBoxAnimator).PlayCloseBoxAnimation();
    }
  }
}
