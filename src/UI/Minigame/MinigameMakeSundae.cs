/*
 * Runs the sundae-making serve minigame, following the same flow as the other serve minigames.
 * Initialise caches the drop target, the arrow, the wrong-answer image and the draggables when
 * Zenject injects the object. The Start coroutine finds the order card and then calls
 * MakeOrderDecision. That method picks a random SundaeType, expands it into toppings with a
 * switch, and sizes and fills the card. ProgressUpdated reports the fraction of toppings added,
 * and ExitMinigame logs a stats event and frees the render texture before deferring to the base.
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

    public class MinigameMakeSundae : ServeCustomerMinigame
    {
        #region Public Fields

        /// <summary>
        /// Cleared and refilled by each MakeOrderDecision. Its Count decides the card size and the
        /// progress denominator.
        /// </summary>
        public List<Ingredient> IngredientsNeeded = new List<Ingredient>();

        #endregion

        #region Fields

        /// <summary>
        /// The current order, set in MakeOrderDecision before SpecifyIngredientsNeeded reads it.
        /// </summary>
        private SundaeType _sundaeWanted;

        #endregion

        #region Public Enums

        /// <summary>
        /// MakeOrderDecision passes the int value of each member to AddIngredient: ChocSauce is 0,
        /// Wafers 1, Cherries 2 and Candy 3.
        /// </summary>
        public enum Ingredient
        {
            ChocSauce,

            Wafers,

            Cherries,

            Candy
        }

        /// <summary>
        /// The values are implicit, from CW = 0 to ChCa = 10. NUM_SUNDAES is 11 and matches no case
        /// in SpecifyIngredientsNeeded.
        /// </summary>
        public enum SundaeType
        {
            CW, //Chocsauce, Wafers

            CCh, //Chocsauce, Cherries

            CCa, //Chocsauce, Candy

            CWCh, //Chocsauce, Wafers, Cherries

            CWCa, //Chocsauce, Wafers, Candy

            CWChCa, //Chocsauce, Wafers, Cherries, Candy

            CChCa, //Chocsauce, Cherries, Candy

            WCh, //Wafers, Cherries

            WCa, //Wafers, Candy

            WChCa, //Wafers, Cherries, Candy

            ChCa, //Cherries, Candy

            NUM_SUNDAES
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Zenject calls this during injection. It finds the sundae drop target and the feedback
        /// images by child path and caches the draggables that are active under this object.
        /// </summary>
        [Inject]
        public void Initialise()
        {
            this.TitleText = this._localizationManager.GetString("MINIGAME_SUNDAE_TITLE");
            this._targetDragItem =
                this.transform.SearchForNamedChild<Image>("Window/Table/Sundae");
            this._guidanceArrow =
                this.transform.SearchForNamedChild<Image>(
                    "Window/MakeSundaeMGArrow/Image");
            this._incorrectFeedback =
                this.transform.SearchForNamedChild<Image>(
                    "Window/Table/WrongFeedback");
            this._draggables = this.gameObject.GetComponentsInChildren<ServeCustomerMGDraggable>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the first guidance key at once and does the component lookups one frame later.
        /// </summary>
        protected override IEnumerator Start()
        {
            this.SoftGuidenceText = "MINIGAME_SUNDAE_EXPLANATION_1";
            yield return null;
            this._dummyCustomer =
                this.transform.SearchForNamedChild<Spine.Unity.SkeletonAnimation>("DummyCustomer");
            this.CustomerOrderCard = this.GetComponentInChildren<SundaeMGOrder>();
            this._rawImage = this.transform.SearchForNamedChild<RawImage>("RawImage");
            this._cam = this.transform.SearchForNamedChild<Camera>("Cam");

            // CustomerOrderCard is assigned just above, and that must happen first because
            // MakeOrderDecision calls Set2x1 or Set2x2 and AddIngredient on it.
            MakeOrderDecision();
            AssignCustomersSkinToRenderTextureSkin();

            this._dummyCustomer.AnimationState.SetAnimation(0, "Idle", true);
            // The customer is hidden after Idle is set, and WaitToShowCustomer is started as a
            // coroutine.
            this._dummyCustomer.gameObject.SetActive(false);
            StartCoroutine(WaitToShowCustomer());

            // These five keys are appended each time Start runs.
            this.MinigameSuccessText.Add("MINIGAME_SUNDAE_FEEDBACK_1");
            this.MinigameSuccessText.Add("MINIGAME_SUNDAE_FEEDBACK_2");
            this.MinigameSuccessText.Add("MINIGAME_SUNDAE_FEEDBACK_3");
            this.MinigameSuccessText.Add("MINIGAME_SUNDAE_FEEDBACK_4");
            this.MinigameSuccessText.Add("MINIGAME_SUNDAE_FEEDBACK_5");
        }

        public override void MakeOrderDecision()
        {
            // The base runs first, and the list is cleared so the new order does not stack on the
            // previous toppings.
            base.MakeOrderDecision();

            this.IngredientsNeeded.Clear();

            int _sundaeWantedIndex = UnityEngine.Random.Range(0, 10);

            // Random.Range(0, 10) gives 0 to 9, so the cast yields one of CW through WChCa. For
            // example, 3 gives CWCh.
            _sundaeWanted = (SundaeType)_sundaeWantedIndex;

            SpecifyIngredientsNeeded();

            //Set card size based on length of List
            //Because card is pivoted top-left we need to differentiate
            if (this.IngredientsNeeded.Count <= 2)
            {
                // Two toppings use the 2x1 layout. CWCh has three, so it takes Set2x2 instead.
                this.CustomerOrderCard.Set2x1();
            }
            else
            {
                this.CustomerOrderCard.Set2x2();
            }

            //Spawn ingredients needed
            for (int ingredient = 0; ingredient < this.IngredientsNeeded.Count; ingredient++)
            {
                // For CWCh the calls are AddIngredient(0), AddIngredient(1) and AddIngredient(2).
                this.CustomerOrderCard.AddIngredient((int)this.IngredientsNeeded[ingredient]);
            }

        }

        /// <summary>
        /// Stores the time from _timeManager as the moment of the latest progress.
        /// </summary>
        public void ProgressUpdated(int completedCount)
        {
            this._timeSinceLastProgress = this._timeManager.GetTime();

            // The extra 1 in the denominator means that all toppings added gives Count / (Count +
            // 1). For example, 2 of 2 gives about 0.67.
            this.CurrentProgress = (float)completedCount / (float)(this.IngredientsNeeded.Count + 1);

            // The second explanation key appears only when every topping is added.
            if (completedCount == this.IngredientsNeeded.Count) { this.SoftGuidenceText = "MINIGAME_SUNDAE_EXPLANATION_2"; }
        }

        /// <summary>
        /// The switch has no default, so NUM_SUNDAES leaves the list empty. Each case appends its
        /// toppings in Ingredient order.
        /// </summary>
        protected override void SpecifyIngredientsNeeded()
        {
            switch (_sundaeWanted)
            {
                case SundaeType.CCa:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.CCh:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    break;
                case SundaeType.CChCa:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.ChCa:
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.CW:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    break;
                case SundaeType.CWCa:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.CWCh:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    break;
                case SundaeType.CWChCa:
                    IngredientsNeeded.Add(Ingredient.ChocSauce);
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.WCa:
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
                case SundaeType.WCh:
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    break;
                case SundaeType.WChCa:
                    IngredientsNeeded.Add(Ingredient.Wafers);
                    IngredientsNeeded.Add(Ingredient.Cherries);
                    IngredientsNeeded.Add(Ingredient.Candy);
                    break;
            }
        }

        /// <summary>
        /// Plays Level_Up once on track 0 and queues looping Idle to follow it with zero delay.
        /// </summary>
        public override void ServeCustomer()
        {
            base.ServeCustomer();

            this._dummyCustomer.AnimationState.SetAnimation(0, "Level_Up", false);
            this._dummyCustomer.AnimationState.AddAnimation(0, "Idle", true, 0);
        }

        /// <summary>
        /// Reports a Minigame event with MinigameType MakeSundae to the stats manager.
        /// </summary>
        public override void ExitMinigame(bool giveReward = true)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("MinigameType", CatCafe.Enums.MinigameType.MakeSundae.ToString());
            this._statsManager.SendEvent(CatCafe.Enums.TrackedEvent.Minigame, dict);

            // The render texture is released and destroyed only when it is non-null, and before
            // the base exit runs.
            if(this.rt != null)
            {
                rt.Release();
                Destroy(rt);
            }

            base.ExitMinigame(giveReward);
        }
        #endregion

        #region Nested Types

        public class Factory : Factory<MinigameMakeSundae>
        {
            /// <summary>
            /// Hides the base Create with new and returns a MinigameMakeSundae from the base
            /// factory.
            /// </summary>
            public new MinigameMakeSundae Create()
            {
                return base.Create();
            }
        }

        #endregion
    }
}
