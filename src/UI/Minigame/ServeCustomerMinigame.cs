using System.Collections;
using System.Collections.Generic;
using CatCafe.Animators;
using DG.Tweening;
using Runaway.Extensions;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Minigame
{
  //this is the root class used for any minigame that follows the serve customer archetype (ex. serve drink, serve food, etc.)
  //key feature is the ingredients that need to be delivered to the customer, and how you deliver those ingredients to the customer
  //to use this class, you must:
  //1. Add sprites of the ingredients you will need to the list in the inspector
  //2. Attach ServeCustomerMGDraggable.cs to the ingredient(sprites) that we need to deliver
  //3. In ServeCustomerMGDraggable.cs, make sure the myIngredient value corresponds to the location of the ingredient in the array that holds all the sprites
  public abstract class ServeCustomerMinigame : MinigameBase
  {
    public MGOrder CustomerOrderCard;
    protected SkeletonAnimation _dummyCustomer;
    protected RawImage _rawImage;
    protected Camera _cam;
    protected RenderTexture rt;

    protected Image _targetDragItem;
    protected Image _guidanceArrow;
    protected Image _incorrectFeedback;
    
    protected ServeCustomerMGDraggable[] _draggables;

    public List<Sprite> IngredientSprites;

    /// <summary>
    /// Short delay so the preview appears only after its skin and idle animation are set.
    /// </summary>
    protected IEnumerator WaitToShowCustomer()
    {
      yield return new WaitForSeconds(0.2f);
      _dummyCustomer.gameObject.SetActive(true);
    }

    public virtual void OrderReadyToDeliver()
    {
      _guidanceArrow.gameObject.SetActive(true);
      _minigameContainer.SetTitleTextActive(false);
      CustomerOrderCard.AnimateOut();
    }

    public virtual void ServeCustomer()
    {
      _targetDragItem.gameObject.SetActive(false);
      
      float fadevalue = _guidanceArrow.color.a;

      // Tweens a local copy and writes only the alpha each update, keeping the arrow's colour.
      DOTween.To(() => fadevalue, x => fadevalue = x, 0.0f, 0.5f)
        .OnUpdate(() =>
        {
          _guidanceArrow.color = new Color(_guidanceArrow.color.r, _guidanceArrow.color.g, _guidanceArrow.color.b,
            fadevalue);
        });
    }

    protected void AssignRenderTextureToCameraAndRawImage()
    {
      // 512 by 512 with a 16-bit depth buffer; whoever calls this owns rt and must release it on
      // exit.
      rt = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);
      rt.Create();
      _cam.targetTexture = rt;
      _rawImage.texture = rt;
    }

    protected void AssignCustomersSkinToRenderTextureSkin()
    {
      // Clones the real customer's skin so the preview looks the same without changing the
      // original.
      var skinCopy = (Customer.Animator as CustomerAnimator).SkeletonAnimation.skeleton.GetClonedSkin("customersSkin");
      _dummyCustomer.skeleton.SetSkin(skinCopy);

      // Resetting slots and updating with zero time applies the new skin at once, before the first
      // frame.
      _dummyCustomer.skeleton.SetSlotsToSetupPose();
      _dummyCustomer.Update(0f);
    }

    public void FireIncorrectIngredientFeedback()
    {
      Sequence s = DOTween.Sequence();

      _incorrectFeedback.gameObject.SetActive(true);
      // Killing earlier tweens stops an overlapping fade from hiding the image mid-feedback.
      _incorrectFeedback.DOKill();

      s.Append(_incorrectFeedback.DOFade(1f, 0.2f));
      s.AppendInterval(0.5f);
      s.Append(_incorrectFeedback.DOFade(0f, 0.2f));
      s.OnComplete(() => { _incorrectFeedback.gameObject.SetActive(false); });
    }
    
    public override void BeginMinigame()
    {
      base.BeginMinigame();

      foreach (var draggable in _draggables)
      {
        draggable.BeginMinigame();
      }

      // Exactly one drop target under the minigame is expected; none would throw here.
      gameObject.GetComponentInChildren<IServeCustomerDropTarget>().BeginMinigame();

      CustomerOrderCard.AnimateIn();
    }
    
    public virtual void MakeOrderDecision()
    {
    }

    protected virtual IEnumerator Start()
    {
      yield break;
    }

    protected virtual void SpecifyIngredientsNeeded()
    {
    }
  }
}
