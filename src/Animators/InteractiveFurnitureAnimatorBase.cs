/*
 * Base for animated furniture that cats can interact with. Setup must be called first. It stores
 * the instance and the managers, builds the Spine skeleton from the item's data asset using the
 * skin from FindInitialSkinName, puts the furniture sprite on the child FurnitureAnimator and then
 * runs Start. Start positions that animator from the item data and subscribes to furniture mode
 * changes. StartCatInteraction sets IsInteractingWithCat and runs the RunCatInteraction coroutine,
 * which subclasses override, until StopCatInteraction clears the flag.
 */
using System;
using System.Collections;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;
namespace CatCafe.Animators {
  public class InteractiveFurnitureAnimatorBase : RendererBase {
    public SkeletonAnimation            SkeletonAnimation;
    public FurnitureInteraction         FurnitureInteraction;
    public FurnitureInstance            Instance;
    public FurnitureAnimator            BasicFurnitureAnimator;
    /// <summary>
    /// Shared loop condition between the interaction coroutine and StopCatInteraction.
    /// </summary>
    public bool                         IsInteractingWithCat;
    /// <summary>
    /// Reads Instance, so it is valid only after Setup.
    /// </summary>
    public FurnitureBehaviour           FurnitureBehaviour { get { return Instance.Behaviour as FurnitureBehaviour; } }

    protected AnimationState            _animationState;
    protected ResourceManager           _resourceManager;
    protected FurnitureManager          _furnitureManager;
    protected MeshRenderer              _animationRenderer;

    protected void Start()
    {
      //get behaviour
      FurnitureInteraction = GetComponentInChildren<FurnitureInteraction>();

      // Instance.Data must be a FurnitureItemData, because the as-cast gives null otherwise and
      // the next line throws.
      var data = Instance.Data as FurnitureItemData;
      BasicFurnitureAnimator.transform.localPosition = new Vector2(data.RendererOffsetX, data.RendererOffsetY);
      _furnitureManager.OnFurnitureModeSet += HandleFurnitureModeSet;

      // The foreground sprite is switched off unless the furniture is being carried.
      if(!FurnitureBehaviour.PickedUp) {
        BasicFurnitureAnimator.ForegroundRenderer.enabled = false;
      }
    }

    void Update()
    {
      //update sorting order
      if(_animationRenderer != null) {
        // Re-sorts the skeleton mesh every frame so that it layers by position, using the same
        // formula as the sprite renderers.
        _animationRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(transform.position);
      }
    }

    public void Setup(FurnitureInstance instance, ResourceManager resourceManager, FurnitureManager furnitureManager)
    {
      Instance = instance;
      _resourceManager = resourceManager;
      _furnitureManager = furnitureManager;

      SkeletonSetup();
      BasicFurnitureAnimator = GetComponentInChildren<FurnitureAnimator>();
      BasicFurnitureAnimator.Renderer.sprite = _resourceManager.GetSpriteFromFurnitureID(instance.Data.ID);
      // Called directly because Instance and the managers exist only after Setup. This call
      // resolves to the base Start, while a subclass's hiding Start, which applies its interaction
      // offset, runs when Unity calls Start.
      Start();
    }

    private void SkeletonSetup()
    {
      SkeletonAnimation = transform.SearchForNamedChild<SkeletonAnimation>("FurnitureRenderer/FurnitureSkeleton");
      SkeletonAnimation.skeletonDataAsset = _resourceManager
        .GetInteractiveFurnitureSkeletonDataAsset(Instance.ItemID);
      // Loads the skeleton data before Initialize builds the skeleton from it.
      SkeletonAnimation.skeletonDataAsset.GetSkeletonData(false);
      SkeletonAnimation.initialSkinName = FindInitialSkinName();
      SkeletonAnimation.Initialize(true);

      _animationState = SkeletonAnimation.AnimationState;
      // Takes the first MeshRenderer among the children, which is expected to be the skeleton's.
      _animationRenderer = GetComponentInChildren<MeshRenderer>();
    }

    public void StartCatInteraction (CatInstance cat)
    {
      IsInteractingWithCat = true;
      StartCoroutine(RunCatInteraction(cat));
    }

    public virtual void StopCatInteraction ()
    {
      IsInteractingWithCat = false;
    }

    protected virtual IEnumerator RunCatInteraction(CatInstance cat)
    {
      while (IsInteractingWithCat) {
        yield return null;
      }
    }

    public int CalculateSortingOrderFromCoordinate(Vector2 position)
    {
      // Lower positions sort in front. For example, (2.5, 1.2) gives -1200 - 250 = -1450. Each
      // term is truncated toward zero, so x shifts order by less than a tenth of a y step.
      return -(int)(position.y*1000f) - (int)(position.x*100f);
    }

    protected virtual string FindInitialSkinName ()
    {
      // By default the skin name is the item ID, and subclasses override this with a fixed skin.
      return Instance.ItemID;
    }

    protected virtual void ReserveCellsForCat ()
    {
      throw new NotImplementedException();
    }

    public void HandleFurnitureModeSet (bool set)
    {
    }

    public virtual void HandlePlayerInput ()
    {
    }
  }
}
