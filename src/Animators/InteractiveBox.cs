/*
 * Box furniture whose skeleton is split into a base renderer and a front-panel renderer, so that a
 * cat can appear inside. Start launches SetupRendererSeparators, which adds the split one frame
 * later. After that, Update keeps the front panel frontPanelOffset sorting orders ahead of the
 * base. During an interaction the cat is drawn one order higher and its shadow is hidden, and both
 * the cat and the box play Int_Box_Pre and then loop Int_Box_Idle.
 */
using System.Collections;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Instances;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;
namespace CatCafe.Animators {
  public class InteractiveBox : InteractiveFurnitureAnimatorBase {
    private Vector2 _interactionPointOffset = new Vector2(-0.1f, -0.5f);
    private MeshRenderer _baseRenderer;
    private MeshRenderer _frontSideRenderer;
    /// <summary>
    /// Sorting gap between the base and the front panel. For example, a base order of -2000 puts
    /// the front at -1995. The same value is passed as the separator's order increment.
    /// </summary>
    private int frontPanelOffset = 5;

    protected void Start ()
    {
      base.Start();
      //offset from base animator
      FurnitureInteraction.transform.localPosition = _interactionPointOffset;

      StartCoroutine(SetupRendererSeparators());
    }

    private void Update()
    {
      // Sorting follows the furniture behaviour's position rather than this transform. Both
      // renderers stay null until the separator coroutine has run, which is why each one is
      // checked.
      int sortingOrder = CalculateSortingOrderFromCoordinate(FurnitureBehaviour.transform.position);
      if(_baseRenderer != null) _baseRenderer.sortingOrder = sortingOrder;
      if(_frontSideRenderer != null) _frontSideRenderer.sortingOrder = sortingOrder + frontPanelOffset;
    }

    protected override IEnumerator RunCatInteraction (CatInstance cat)
    {
      var catAnimator = cat.Behaviour.AI.Animator as CatAnimator;
      catAnimator.SetAnimation("Int_Box_Pre");
      catAnimator.QueueAnimation("Int_Box_Idle");
      catAnimator.ReferenceBehaviour = Instance.Behaviour as FurnitureBehaviour;
      catAnimator.OffsetSortingOrder(1);
      catAnimator.SetFaceLeft(true);
      // The cat's shadow stays hidden while it sits inside the box.
      cat.Behaviour.SetShadowVisible(false);
      _animationState.SetAnimation(0, "Int_Box_Pre", false);
      _animationState.AddAnimation(0, "Int_Box_Idle", true, 0);
      while (IsInteractingWithCat) {
        yield return 0;
      }
      // The shadow is restored only when furniture mode is off.
      cat.Behaviour.SetShadowVisible(!_furnitureManager.IsFurnitureModeActive());
      _animationState.SetAnimation(0, "Int_Box_Pre", false);
    }

    public IEnumerator SetupRendererSeparators()
    {
      // Yields once, so the separator is added a frame after Start.
      yield return 0;
      var slot = SkeletonAnimation.Skeleton.FindSlot("Parts_Furniture/Box_B");
      SkeletonAnimation.separatorSlots.Clear();
      // A single separator slot splits the skeleton at Box_B into two parts renderers, read below
      // as indexes 0 and 1.
      SkeletonAnimation.separatorSlots.Add(slot);
      var renderer = SkeletonAnimation.GetComponent<MeshRenderer>();
      var thing = SkeletonRenderSeparator.AddToSkeletonRenderer(SkeletonAnimation, 0, 0, frontPanelOffset, renderer.sortingOrder, true);
      thing.enabled = true;
      _baseRenderer = thing.partsRenderers[0].MeshRenderer;
      _frontSideRenderer = thing.partsRenderers[1].MeshRenderer;
      // The skeleton object is toggled only if it was already active, so an inactive box stays
      // inactive.
      if(SkeletonAnimation.gameObject.activeSelf) {
        SkeletonAnimation.gameObject.SetActive(false);
        SkeletonAnimation.gameObject.SetActive(true);
      }
    }

    public override void StopCatInteraction ()
    {
      base.StopCatInteraction();
      _animationState.SetAnimation(0, "Int_Box_Idle", true);
    }
  }
}
