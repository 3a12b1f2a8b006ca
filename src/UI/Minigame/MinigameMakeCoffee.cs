/*
 * Runs a drink-ordering minigame built on ServeCustomerMinigame. Start waits one frame, finds the
 * customer skeleton, order card, render image and camera, then picks a random drink and lists its
 * ingredients on the order card. ProgressUpdated turns the count of correct ingredients into
 * progress, holding back one share, and changes the hint once every ingredient is in.
 * ServeCustomer plays a one-shot reaction and then idles. ExitMinigame sends a stats event and
 * frees the render texture before the base exit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using Spine;
using DG.Tweening;
using Runaway;
using CatCafe;
using CatCafe.Instances;
using CatCafe.Data;
using CatCafe.Managers;
using CatCafe.Enums;
using Runaway.Extensions;
using Zenject;
using System;
using System.Collections;

namespace CatCafe.UI.Minigame
{
    public class MinigameMakeCoffee : ServeCustomerMinigame
    {
        public class Factory : Factory<MinigameMakeCoffee> 
        {
            [Zenject.Inject]
            public void Initialise()
            {

            }

            public MinigameMakeCoffee Create(CustomerInstance instance)
            {
                MinigameMakeCoffee newMinigame = base.Create();
                return newMinigame;
            }
        }

        /// <summary>
        /// NUM_DRINKS is not a drink: it counts the eight values above it and serves as the
        /// exclusive upper bound for the random pick.
        /// </summary>
        public enum DrinkType
        {
            BlackCoffee,
            BlackCoffeeS,
            WhiteCoffee,
            WhiteCoffeeS,
            BlackTea,
            WhiteTea,
            BlackTeaS,
            WhiteTeaS,
            NUM_DRINKS,
        }

        public enum Ingredient
        {
            Coffee,
            Milk,
            Sugar,
            Tea,
        }

        [HideInInspector]
        public List<Ingredient> ingredientsNeeded = new List<Ingredient>();

        private DrinkType drinkWanted;

        [Zenject.Inject]
        public void Initialise()
        {
            TitleText = _localizationManager.GetString("MINIGAME_COFFEE_TITLE");
            // All paths are searched under this minigame's transform.
            _targetDragItem = transform.SearchForNamedChild<Image>("Window/Table/Drink");
            _guidanceArrow = transform.SearchForNamedChild<Image>("Window/MakeCoffeeMGArrow/Image");
            _incorrectFeedback = transform.SearchForNamedChild<Image>("Window/Table/WrongFeedback");
            _draggables = gameObject.GetComponentsInChildren<ServeCustomerMGDraggable>();
        }
        

        protected override IEnumerator Start()
        {
            SoftGuidenceText = "MINIGAME_COFFEE_EXPLANATION_1";
            // The lookups below run one frame later than the hint text set above.
            yield return null;
            _dummyCustomer = transform.SearchForNamedChild<SkeletonAnimation>("DummyCustomer");
            CustomerOrderCard = GetComponentInChildren<CoffeeMGOrder>();
            _rawImage = transform.SearchForNamedChild<RawImage>("RawImage");
            _cam = transform.SearchForNamedChild<Camera>("Cam");
            // MakeOrderDecision writes to CustomerOrderCard, so it has to come after the card
            // lookup above.
            MakeOrderDecision();
            AssignCustomersSkinToRenderTextureSkin();

            _dummyCustomer.AnimationState.SetAnimation(0, "Idle", true);
            // The customer is hidden here and shown again by WaitToShowCustomer.
            _dummyCustomer.gameObject.SetActive(false);
            StartCoroutine(WaitToShowCustomer());

            MinigameSuccessText.Add("MINIGAME_COFFEE_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_COFFEE_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_COFFEE_FEEDBACK_3");
            MinigameSuccessText.Add("MINIGAME_COFFEE_FEEDBACK_4");
            MinigameSuccessText.Add("MINIGAME_COFFEE_FEEDBACK_5");
        }

        public override void MakeOrderDecision()
        {
            base.MakeOrderDecision();
            // The list is cleared before refilling, so a repeated decision does not pile up
            // ingredients.
            ingredientsNeeded.Clear();
            // Random.Range with ints excludes the upper bound, giving 0 to 7, one of the eight
            // drinks.
            int randomDrinkType = UnityEngine.Random.Range(0, (int)DrinkType.NUM_DRINKS);
            drinkWanted = (DrinkType)randomDrinkType;
            SpecifyIngredientsNeeded();
            // One or two ingredients fit the 2x1 card; the three-ingredient drinks get the 2x2
            // card.
            if (ingredientsNeeded.Count <= 2)
            {
                CustomerOrderCard.Set2x1();
            }
            else
            {
                CustomerOrderCard.Set2x2();
            }
            for (int i = 0; i < ingredientsNeeded.Count; i++)
            {
                // The card receives each ingredient as its enum index: Coffee 0, Milk 1, Sugar 2,
                // Tea 3.
                CustomerOrderCard.AddIngredient((int)ingredientsNeeded[i]);
            }
        }

        public void ProgressUpdated(int completedCount)
        {
            _timeSinceLastProgress = _timeManager.GetTime();
            // The divisor is one more than the ingredient count. For example, a three-ingredient
            // drink with two done gives 2/4 = 0.5, and all three give 0.75, not 1.
            CurrentProgress = (float)completedCount / (float)(ingredientsNeeded.Count + 1);
            // Only an exact match with the ingredient count switches the hint to the second
            // explanation.
            if (completedCount == ingredientsNeeded.Count)
            {
                SoftGuidenceText = "MINIGAME_COFFEE_EXPLANATION_2";
            }
        }

        /*
            BlackCoffee, // Coffee
            BlackCoffeeS, // Coffee, Sugar
            WhiteCoffee, // Coffee, Milk
            WhiteCoffeeS, // Coffee, Sugar, Milk
            BlackTea, // Tea
            WhiteTea, // Tea, Milk
            BlackTeaS, // Tea, Sugar
            WhiteTeaS, // Tea, Sugar, Milk
        */
        protected override void SpecifyIngredientsNeeded()
        {
            // Each branch adds the base first, then sugar, then milk. The branches match by name,
            // even though the enum declares WhiteTea before BlackTeaS.
            if (drinkWanted == DrinkType.BlackCoffee)
            {
                ingredientsNeeded.Add(Ingredient.Coffee);
            }
            else if (drinkWanted == DrinkType.BlackCoffeeS)
            {
                ingredientsNeeded.Add(Ingredient.Coffee);
                ingredientsNeeded.Add(Ingredient.Sugar);
            }
            else if (drinkWanted == DrinkType.WhiteCoffee)
            {
                ingredientsNeeded.Add(Ingredient.Coffee);
                ingredientsNeeded.Add(Ingredient.Milk);
            }
            else if (drinkWanted == DrinkType.WhiteCoffeeS)
            {
                ingredientsNeeded.Add(Ingredient.Coffee);
                ingredientsNeeded.Add(Ingredient.Sugar);
                ingredientsNeeded.Add(Ingredient.Milk);
            }
            else if (drinkWanted == DrinkType.BlackTea)
            {
                ingredientsNeeded.Add(Ingredient.Tea);
            }
            else if (drinkWanted == DrinkType.BlackTeaS)
            {
                ingredientsNeeded.Add(Ingredient.Tea);
                ingredientsNeeded.Add(Ingredient.Sugar);
            }
            else if (drinkWanted == DrinkType.WhiteTea)
            {
                ingredientsNeeded.Add(Ingredient.Tea);
                ingredientsNeeded.Add(Ingredient.Milk);
            }
            else if (drinkWanted == DrinkType.WhiteTeaS)
            {
                ingredientsNeeded.Add(Ingredient.Tea);
                ingredientsNeeded.Add(Ingredient.Sugar);
                ingredientsNeeded.Add(Ingredient.Milk);
            }
        }

        public override void ServeCustomer()
        {
            base.ServeCustomer();
            _dummyCustomer.AnimationState.SetAnimation(0, "Minigame_Coffe_1", false);
            // Idle is queued with zero delay, so it starts when the one-shot ends and is not
            // looped.
            _dummyCustomer.AnimationState.AddAnimation(0, "Idle", false, 0);
        }

        public override void ExitMinigame(bool giveReward = true)
        {
            Dictionary<string, string> mgStats = new Dictionary<string, string>();
            mgStats.Add("MinigameType", MinigameType.Coffee.ToString());
            _statsManager.SendEvent(TrackedEvent.Minigame, mgStats);
            // Release frees the texture's GPU memory, and Destroy removes the asset itself before
            // the base exit runs.
            if (rt != null)
            {
                rt.Release();
                GameObject.Destroy(rt);
            }
            base.ExitMinigame(giveReward);
        }
    }
}
