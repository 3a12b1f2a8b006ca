/*
 * Runs the salad-making serve-customer minigame: a random salad type becomes a list of required
 * ingredients, which is handed to the order card as integer ids that also index IngredientSprites.
 * Start waits one frame, looks up scene parts, makes the order, copies the real customer's skin
 * onto a dummy Spine character and reveals it after a short delay. ProgressUpdated turns the count
 * of placed ingredients into a progress fraction. ExitMinigame sends a stats event and frees the
 * render texture before handing over to the base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace CatCafe.UI.Minigame
{
  public class MinigameMakeSalad : ServeCustomerMinigame
  {
    //essentially a list of all the ingredients we would need for a given order
    public List<Ingredient> IngredientsNeeded = new List<Ingredient>();

    //what kind of saladType we need to make. This is randomised.
    private SaladType _saladWanted = SaladType.VC;

    [Inject]
    public new void Initialize()
    {
      TitleText = _localizationManager.GetString("MINIGAME_SALAD_TITLE");

      _targetDragItem = transform.SearchForNamedChild<Image>("Window/Table/SaladBowl");
      _guidanceArrow = transform.SearchForNamedChild<Image>("Window/MakeSaladMGArrow/Image");
      _incorrectFeedback = transform.SearchForNamedChild<Image>("Window/Table/WrongFeedback");
      _draggables = gameObject.GetComponentsInChildren<ServeCustomerMGDraggable>();
    }

    protected override IEnumerator Start()
    {
      SoftGuidenceText = "MINIGAME_SALAD_EXPLANATION_1";

      // Everything below runs one frame after Start begins.
      yield return null;

      _dummyCustomer = transform.SearchForNamedChild<SkeletonAnimation>("DummyCustomer");
      CustomerOrderCard = GetComponentInChildren<SaladMGOrder>();
      _rawImage = transform.SearchForNamedChild<RawImage>("RawImage");
      _cam = transform.SearchForNamedChild<Camera>("Cam");

      MakeOrderDecision();

      AssignCustomersSkinToRenderTextureSkin();

      // The dummy is set to idle but hidden; WaitToShowCustomer activates it after 0.2 seconds.
      _dummyCustomer.AnimationState.SetAnimation(0, "Idle", true);
      _dummyCustomer.gameObject.SetActive(false);
      StartCoroutine(WaitToShowCustomer());

      MinigameSuccessText.Add("MINIGAME_SALAD_FEEDBACK_1");
      MinigameSuccessText.Add("MINIGAME_SALAD_FEEDBACK_2");
      MinigameSuccessText.Add("MINIGAME_SALAD_FEEDBACK_3");
      MinigameSuccessText.Add("MINIGAME_SALAD_FEEDBACK_4");
      MinigameSuccessText.Add("MINIGAME_SALAD_FEEDBACK_5");
    }

    public override void MakeOrderDecision()
    {
      base.MakeOrderDecision();

      IngredientsNeeded.Clear();

      // The int overload excludes its upper bound, so values 0 to 9 map to VC through CET; ET (10)
      // and NUM_SALADS are never rolled.
      int saladInt = Random.Range(0, 10);
      _saladWanted = (SaladType)saladInt;

      SpecifyIngredientsNeeded();

      // Two ingredients fit the 2x1 card and three or four need 2x2. For example, CT gives
      // Capsicum and Tomatoes, a count of 2, so Set2x1 runs. The layout is set before ingredients
      // are added because setting it clears the card.
      if (IngredientsNeeded.Count <= 2)
      {
        CustomerOrderCard.Set2x1();
      }
      else
      {
        CustomerOrderCard.Set2x2();
      }

      for (int i = 0; i < IngredientsNeeded.Count; i++)
      {
        // The enum value is the id, Vinaigrette 0 through Tomatoes 3, and the card uses it to
        // index IngredientSprites, so the enum order must match the sprite list.
        CustomerOrderCard.AddIngredient((int)IngredientsNeeded[i]);
      }
    }

    public void ProgressUpdated(int completedCount)
    {
      _timeSinceLastProgress = _timeManager.GetTime();
      // The divisor has one extra step: with 3 ingredients all placed, progress is 3 / 4 = 0.75,
      // so this method never reports 1.
      CurrentProgress = (float)completedCount / (IngredientsNeeded.Count + 1);
      // Once every ingredient is in, the hint switches to the second explanation key.
      if (completedCount == IngredientsNeeded.Count)
      {
        SoftGuidenceText = "MINIGAME_SALAD_EXPLANATION_2";
      }
    }

    protected override void SpecifyIngredientsNeeded()
    {
      switch (_saladWanted)
      {
        case SaladType.VC:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Capsicum);
          break;
        case SaladType.VE:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Egg);
          break;
        case SaladType.VT:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.VCE:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Egg);
          break;
        case SaladType.VCT:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.VET:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Egg);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.VCET:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Egg);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.CE:
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Egg);
          break;
        case SaladType.CT:
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.ET:
          IngredientsNeeded.Add(Ingredient.Egg);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        case SaladType.CET:
          IngredientsNeeded.Add(Ingredient.Capsicum);
          IngredientsNeeded.Add(Ingredient.Egg);
          IngredientsNeeded.Add(Ingredient.Tomatoes);
          break;
        // Reached only for values with no case, which the roll above never produces; it gives a
        // one-ingredient order.
        default:
          IngredientsNeeded.Add(Ingredient.Vinaigrette);
          break;
      }
    }

    public override void ServeCustomer()
    {
      base.ServeCustomer();
      // After the base hides the bowl and fades the arrow, the dummy plays Level_Up once and then
      // loops Idle with no delay.
      _dummyCustomer.AnimationState.SetAnimation(0, "Level_Up", false);
      _dummyCustomer.AnimationState.AddAnimation(0, "Idle", true, 0.0f);
    }

    #region Pooling

    public class Factory : Factory<MinigameMakeSalad>
    {
      public MinigameMakeSalad Create(CustomerInstance customer)
      {
        return Create();
      }
    }

    #endregion

    public override void ExitMinigame(bool giveReward = true)
    {
      Dictionary<string, string> eventData = new Dictionary<string, string>();
      eventData.Add("MinigameType", MinigameType.MakeSalad.ToString());
      _statsManager.SendEvent(TrackedEvent.Minigame, eventData);

      // rt stays null unless a render texture was created, so it is checked; when present it is
      // released and destroyed before the base exit.
      if (rt != null)
      {
        rt.Release();
        Destroy(rt);
      }

      // The reward flag is passed on to the base.
      base.ExitMinigame(giveReward);
    }

    public enum Ingredient
    {
      Vinaigrette,
      Capsicum,
      Egg,
      Tomatoes
    }

    /// <summary>
    /// MakeOrderDecision rolls values 0 to 9; the letters in each name match the ingredients
    /// SpecifyIngredientsNeeded adds for it.
    /// </summary>
    public enum SaladType
    {
      //2 Ingredients
      VC,
      VE,
      VT,
      //3 Ingredients
      VCE,
      VCT,
      VET,
      //4 Ingredients
      VCET,
      //No vinaigrette
      CE,
      CT,
      CET,
      ET,

      NUM_SALADS
    }
  }
}
