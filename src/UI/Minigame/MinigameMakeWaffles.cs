/*
 * Runs the waffle-topping serve minigame with the same lifecycle as its smoothie and sundae
 * siblings. Zenject calls Initialise to cache the plate drop target, the guidance arrow, the
 * wrong-answer image and the draggables. The Start coroutine then finds the order card, builds an
 * order and hides the dummy customer until WaitToShowCustomer runs. MakeOrderDecision draws a
 * random WaffleType from every enum member, expands it into toppings, and lays them out on the
 * card. ProgressUpdated turns a count of placed toppings into progress, and ExitMinigame logs a
 * stats event and releases the render texture.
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

    public class MinigameMakeWaffles : ServeCustomerMinigame
    {
        #region Public Fields

        /// <summary>
        /// Refilled from scratch by each MakeOrderDecision. Its Count drives the card layout and
        /// the progress fraction.
        /// </summary>
        public List<Ingredient> IngredientsNeeded = new List<Ingredient>();

        #endregion

        #region Fields

        /// <summary>
        /// Set in MakeOrderDecision and read by the switch in SpecifyIngredientsNeeded.
        /// </summary>
        private WaffleType _waffleWanted;

        #endregion

        #region Public Enums

        /// <summary>
        /// The int value of each member goes to AddIngredient: Syrup is 0, Banana 1, Berry 2 and
        /// Cream 3.
        /// </summary>
        public enum Ingredient
        {
            Syrup,

            Banana,

            Berry,

            Cream
        }

        /// <summary>
        /// There is no count member, so Enum.GetNames returns exactly these 11 names, and every
        /// value maps to a case in SpecifyIngredientsNeeded.
        /// </summary>
        public enum WaffleType
        {
            SBa, //Syrup, Banana

            SBe, //Syrup, Berry

            SC, //Syrup, Cream

            SBaBe, //Syrup, Banana, Berry

            SBaC, //Syrup, Banana, Cream

            SBeC, //Syrup, Berry, Cream

            SBaBeC, //Syrup, Banana, Berry, Cream

            BaBe, //Banana, Berry

            BaC, //Banana, Cream

            BaBeC, //Banana, Berry, Cream

            BeC        //Berry, Cream
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Zenject calls this during injection. It finds the plate drop target, the arrow and the
        /// wrong-answer image by path and collects the active draggables.
        /// </summary>
        [Inject]
        public void Initialise()
        {
            this.TitleText = this._localizationManager.GetString("MINIGAME_WAFFLE_TITLE");
            this._targetDragItem =
                this.transform.SearchForNamedChild<Image>("Window/Table/Plate");
            this._guidanceArrow =
                this.transform.SearchForNamedChild<Image>(
                    "Window/MakeWafflesMGArrow/Image");
            this._incorrectFeedback =
                this.transform.SearchForNamedChild<Image>(
                    "Window/Table/WrongFeedback");
            this._draggables = this.gameObject.GetComponentsInChildren<ServeCustomerMGDraggable>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the first guidance key, then yields one frame before the child lookups.
        /// </summary>
        protected override IEnumerator Start()
        {
            this.SoftGuidenceText = "MINIGAME_WAFFLE_EXPLANATION_1";
            yield return null;
            this._dummyCustomer =
                this.transform.SearchForNamedChild<Spine.Unity.SkeletonAnimation>("DummyCustomer");
            this.CustomerOrderCard = this.GetComponentInChildren<WaffleMGOrder>();
            this._rawImage = this.transform.SearchForNamedChild<RawImage>("RawImage");
            this._cam = this.transform.SearchForNamedChild<Camera>("Cam");

            // Depends on CustomerOrderCard being found on the line above, because the order is
            // written straight onto that card.
            MakeOrderDecision();
            AssignCustomersSkinToRenderTextureSkin();

            this._dummyCustomer.AnimationState.SetAnimation(0, "Idle", true);
            // Idle is set before the customer object is deactivated, and WaitToShowCustomer then
            // runs as a coroutine.
            this._dummyCustomer.gameObject.SetActive(false);
            StartCoroutine(WaitToShowCustomer());

            // Four feedback keys are appended here, and they are added again if Start runs again.
            this.MinigameSuccessText.Add("MINIGAME_WAFFLE_FEEDBACK_1");
            this.MinigameSuccessText.Add("MINIGAME_WAFFLE_FEEDBACK_2");
            this.MinigameSuccessText.Add("MINIGAME_WAFFLE_FEEDBACK_3");
            this.MinigameSuccessText.Add("MINIGAME_WAFFLE_FEEDBACK_4");
        }

        public override void MakeOrderDecision()
        {
            base.MakeOrderDecision();

            // Cleared after the base call because SpecifyIngredientsNeeded only appends.
            this.IngredientsNeeded.Clear();

            // Holds the number of WaffleType names, 11, not an index.
            int _waffleWantedIndex = Enum.GetNames(typeof(WaffleType)).Length;

            // Range(0, 11) excludes 11, so any member from SBa (0) to BeC (10) can be drawn.
            this._waffleWanted = (WaffleType)UnityEngine.Random.Range(0, _waffleWantedIndex);

            SpecifyIngredientsNeeded();

            //Set card size based on length of List
            //Because card is pivoted top-left we need to differentiate
            if (this.IngredientsNeeded.Count <= 2)
            {
                // Two toppings give the 2x1 card, and three or four give 2x2. For example, SBaC
                // has 3, so it uses Set2x2.
                this.CustomerOrderCard.Set2x1();
            }
            else
            {
                this.CustomerOrderCard.Set2x2();
            }

            //Spawn ingredients needed
            for (int ingredient = 0; ingredient < this.IngredientsNeeded.Count; ingredient++)
            {
                // For SBaC the card receives AddIngredient(0), AddIngredient(1) and then
                // AddIngredient(3).
                this.CustomerOrderCard.AddIngredient((int)this.IngredientsNeeded[ingredient]);
            }
        }

        public void ProgressUpdated(int completedCount)
        {
            // Records when the latest topping progress happened, using _timeManager.
            this._timeSinceLastProgress = this._timeManager.GetTime();

            // Progress runs out of Count + 1 steps. With 4 toppings all placed, 4 / 5 gives 0.8.
            this.CurrentProgress = (float)completedCount / (float)(this.IngredientsNeeded.Count + 1);

            // The hint switches to the second explanation only when the completed count equals the
            // number of toppings.
            if (completedCount == this.IngredientsNeeded.Count) { this.SoftGuidenceText = "MINIGAME_WAFFLE_EXPLANATION_2"; }
        }

        protected override void SpecifyIngredientsNeeded()
        {
            // Every WaffleType has a case, and each case adds its toppings in Ingredient order.
            switch (this._waffleWanted)
            {
                case WaffleType.BaBe:
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    break;
                case WaffleType.BaBeC:
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.BaC:
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.BeC:
                    IngredientsNeeded.Add(Ingredient.Berry);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.SBa:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Banana);
                    break;
                case WaffleType.SBaBe:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    break;
                case WaffleType.SBaBeC:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.SBaC:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Banana);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.SBe:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    break;
                case WaffleType.SBeC:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Berry);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
                case WaffleType.SC:
                    IngredientsNeeded.Add(Ingredient.Syrup);
                    IngredientsNeeded.Add(Ingredient.Cream);
                    break;
            }
        }

        public override void ServeCustomer()
        {
            base.ServeCustomer();

            // Level_Up plays once on track 0, then Spine's queued looping Idle takes over with no
            // delay.
            this._dummyCustomer.AnimationState.SetAnimation(0, "Level_Up", false);
            this._dummyCustomer.AnimationState.AddAnimation(0, "Idle", true, 0);
        }

        public override void ExitMinigame(bool giveReward = true)
        {
            // Sends a Minigame event tagged MakeWaffles before cleanup and the base exit.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("MinigameType", CatCafe.Enums.MinigameType.MakeWaffles.ToString());
            this._statsManager.SendEvent(CatCafe.Enums.TrackedEvent.Minigame, dict);

            // rt is released and destroyed only if it exists, and this happens ahead of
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

        public class Factory : Factory<MinigameMakeWaffles>
        {
            /// <summary>
            /// Hides the base Create with new so callers get a MinigameMakeWaffles from the base
            /// factory.
            /// </summary>
            public new MinigameMakeWaffles Create()
            {
                return base.Create();
            }
        }

        #endregion
    }
}
