/*
 * Runs the smoothie-making serve minigame: it picks a random smoothie order, turns it into a list
 * of ingredients, and shows that list on the customer's order card. Zenject calls Initialise when
 * it injects this object, and that method caches the UI pieces. The Start coroutine then looks up
 * the order card, builds the order and sets up the dummy customer. ProgressUpdated turns the count
 * of added ingredients into a progress fraction. ServeCustomer and ExitMinigame add an animation,
 * a stats event and render-texture cleanup around the base minigame flow.
 */
namespace CatCafe.UI.Minigame
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Instances;

    using Runaway.Extensions;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    using DG.Tweening;

    public class MinigameMakeSmoothie : ServeCustomerMinigame
    {
        #region Public Enums

        /// <summary>
        /// Member order matters: MakeOrderDecision casts each value to int for AddIngredient, so
        /// SpinachAvo is 0, PineMango 1, KiwiApple 2 and BananaBerry 3.
        /// </summary>
        public enum Ingredient
        {
            SpinachAvo,

            PineMango,

            KiwiApple,

            BananaBerry
        }

        /// <summary>
        /// Values 0 to 3 are the single-fruit drinks, in the same order as Ingredient.
        /// NUM_SMOOTHIES (15) is a count, not a drink, and SpecifyIngredientsNeeded adds nothing
        /// for it.
        /// </summary>
        public enum SmoothieType
        {
            Sa = 0,

            Pm = 1,

            Ka = 2,

            Bb = 3,

            //less than 3 ingredients
            SaPm = 4,

            SaKa = 5,

            SaBb = 6,

            PmKa = 7,

            PmBb = 8,

            KaBb = 9,

            //3 ingredients
            SaPmKa = 10,

            SaPmBb = 11,

            SaKaBb = 12,

            PmKaBb = 13,

            //4 ingredients
            SaPmKaBb = 14,

            NUM_SMOOTHIES
        }

        #endregion

        #region Fields

        /// <summary>
        /// Rebuilt on each MakeOrderDecision. Its Count picks the card layout and sets the
        /// denominator in ProgressUpdated.
        /// </summary>
        [HideInInspector]
        public List<Ingredient> ingredientsNeeded = new List<Ingredient>();

        /// <summary>
        /// Written only by MakeOrderDecision and read by SpecifyIngredientsNeeded, so it always
        /// describes the current order.
        /// </summary>
        private SmoothieType drinkWanted;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Zenject calls this method during injection. It finds the blender drop target, the
        /// guidance arrow and the wrong-answer image by child path. It also caches the draggables
        /// that GetComponentsInChildren finds, which by default leaves out inactive children.
        /// </summary>
        [Inject]
        public void Initialise()
        {
            this.TitleText = this._localizationManager.GetString("MINIGAME_SMOOTHIE_TITLE");
            this._targetDragItem =
                this.transform.SearchForNamedChild<Image>("Window/Table/Blender");
            this._guidanceArrow =
                this.transform.SearchForNamedChild<Image>(
                    "Window/MakeSmoothieMGArrow/Image");
            this._incorrectFeedback =
                this.transform.SearchForNamedChild<Image>(
                    "Window/Table/WrongFeedback");
            this._draggables = this.gameObject.GetComponentsInChildren<ServeCustomerMGDraggable>();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The guidance key is set at once, and the rest waits one frame behind the yield.
        /// </summary>
        protected override IEnumerator Start()
        {
            this.SoftGuidenceText = "MINIGAME_SMOOTHIE_EXPLANATION_1";
            yield return null;
            this._dummyCustomer =
                this.transform.SearchForNamedChild<Spine.Unity.SkeletonAnimation>("DummyCustomer");
            this.CustomerOrderCard = this.GetComponentInChildren<SmoothieMGOrder>();
            this._rawImage = this.transform.SearchForNamedChild<RawImage>("RawImage");
            this._cam = this.transform.SearchForNamedChild<Camera>("Cam");
            
            // Needs to run after CustomerOrderCard is assigned above, because MakeOrderDecision
            // resizes the card and fills it.
            MakeOrderDecision();
            AssignCustomersSkinToRenderTextureSkin();

            this._dummyCustomer.AnimationState.SetAnimation(0, "Idle", true);
            // Idle is queued while the customer is still active; the object is then hidden and
            // WaitToShowCustomer runs as a coroutine on this component.
            this._dummyCustomer.gameObject.SetActive(false);
            StartCoroutine(WaitToShowCustomer());

            // Appends to MinigameSuccessText, so each run of Start adds these five keys again.
            this.MinigameSuccessText.Add("MINIGAME_SMOOTHIE_FEEDBACK_1");
            this.MinigameSuccessText.Add("MINIGAME_SMOOTHIE_FEEDBACK_2");
            this.MinigameSuccessText.Add("MINIGAME_SMOOTHIE_FEEDBACK_3");
            this.MinigameSuccessText.Add("MINIGAME_SMOOTHIE_FEEDBACK_4");
            this.MinigameSuccessText.Add("MINIGAME_SMOOTHIE_FEEDBACK_5");
        }

        //Generate an order
        public override void MakeOrderDecision()
        {
            // The base runs first, and then the ingredient list is cleared, because
            // SpecifyIngredientsNeeded only appends to it.
            base.MakeOrderDecision();

            this.ingredientsNeeded.Clear();

            //Pick the type of smoothie the customer wants
            int _drinkWantIndex = UnityEngine.Random.Range(0, 14);

            // Unity's integer Random.Range leaves out its upper bound, so the index is 0 to 13.
            // The enum values are explicit, so the cast maps, for example, 7 straight to PmKa.
            this.drinkWanted = (SmoothieType)_drinkWantIndex;

            SpecifyIngredientsNeeded();

            //Set card size based on length of List
            //Because card is pivoted top-left we need to differentiate
            if (this.ingredientsNeeded.Count <= 2)
            {
                // One or two ingredients use the 2x1 card and three or more use 2x2. For example,
                // PmKa gives Count 2, so Set2x1.
                this.CustomerOrderCard.Set2x1();
            }
            else
            {
                this.CustomerOrderCard.Set2x2();
            }

            //Spawn ingredients needed
            for (int ingredient = 0; ingredient < this.ingredientsNeeded.Count; ingredient++)
            {
                // For PmKa this calls AddIngredient(1) and then AddIngredient(2), in list order.
                this.CustomerOrderCard.AddIngredient((int)this.ingredientsNeeded[ingredient]);
            }
        }

        /// <summary>
        /// Receives the number of ingredients added so far. It stamps the time of this progress
        /// from _timeManager into _timeSinceLastProgress.
        /// </summary>
        public void ProgressUpdated(int completedCount)
        {
            this._timeSinceLastProgress = this._timeManager.GetTime();

            // The denominator keeps one step beyond the ingredients. With 3 ingredients and all 3
            // added, progress is 3 / 4 = 0.75, not 1.
            this.CurrentProgress = (float)completedCount / (float)(this.ingredientsNeeded.Count + 1);

            // Only an exact match with Count switches the hint to the second explanation key.
            if (completedCount == this.ingredientsNeeded.Count) { this.SoftGuidenceText = "MINIGAME_SMOOTHIE_EXPLANATION_2"; }
        }

        /// <summary>
        /// At most one of these independent ifs matches drinkWanted. Each adds its fruits in
        /// Ingredient order, and the list is not cleared here.
        /// </summary>
        protected override void SpecifyIngredientsNeeded()
        {
            //Choose the fruits needed based on the drink chosen
            if (this.drinkWanted == SmoothieType.Bb)
            {
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.Ka)
            {
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
            }

            if (this.drinkWanted == SmoothieType.KaBb)
            {
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.Pm)
            {
                this.ingredientsNeeded.Add(Ingredient.PineMango);
            }

            if (this.drinkWanted == SmoothieType.PmBb)
            {
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.PmKa)
            {
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
            }

            if (this.drinkWanted == SmoothieType.PmKaBb)
            {
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.Sa)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
            }

            if (this.drinkWanted == SmoothieType.SaBb)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.SaKa)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
            }

            if (this.drinkWanted == SmoothieType.SaKaBb)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.SaPm)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.PineMango);
            }

            if (this.drinkWanted == SmoothieType.SaPmBb)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }

            if (this.drinkWanted == SmoothieType.SaPmKa)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
            }

            if (this.drinkWanted == SmoothieType.SaPmKaBb)
            {
                this.ingredientsNeeded.Add(Ingredient.SpinachAvo);
                this.ingredientsNeeded.Add(Ingredient.PineMango);
                this.ingredientsNeeded.Add(Ingredient.KiwiApple);
                this.ingredientsNeeded.Add(Ingredient.BananaBerry);
            }
        }

        /// <summary>
        /// After the base serve, track 0 plays Level_Up once, and Spine's AddAnimation queues
        /// looping Idle behind it with no delay.
        /// </summary>
        public override void ServeCustomer()
        {
            base.ServeCustomer();

            this._dummyCustomer.AnimationState.SetAnimation(0, "Level_Up", false);
            this._dummyCustomer.AnimationState.AddAnimation(0, "Idle", true, 0);
        }

        /// <summary>
        /// Sends a Minigame stats event tagged MakeSmoothie before the base exit runs.
        /// </summary>
        public override void ExitMinigame(bool giveReward = true)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("MinigameType", CatCafe.Enums.MinigameType.MakeSmoothie.ToString());
            this._statsManager.SendEvent(CatCafe.Enums.TrackedEvent.Minigame, dict);

            // rt is released and then destroyed only when it is set. Both steps come before
            // base.ExitMinigame.
            if(this.rt != null)
            {
                rt.Release();
                Destroy(rt);
            }

            base.ExitMinigame(giveReward);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// The Zenject factory for this minigame.
        /// </summary>
        public class Factory : Factory<MinigameMakeSmoothie>
        {
            #region Public Methods and Operators

            [Inject]
            public void Initialise()
            {
            }

            /// <summary>
            /// Returns the result of the parameterless base Create. The instance argument is not
            /// used in this body.
            /// </summary>
            public MinigameMakeSmoothie Create(CustomerInstance instance)
            {
                return base.Create();
            }

            #endregion
        }

        #endregion
    }
}
