using System;
using System.Collections.Generic;
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameBase : MonoBehaviour
    {
        protected MinigameManager _minigameManager = null;
        private DataManager _dataManager;
        protected TimeManager _timeManager;
        protected StatisticsManager _statsManager;
        protected LocalizationManager _localizationManager;
        protected MinigameContainer _minigameContainer = null;

        public CustomerAI Customer;
        public CatAI Cat;
        public MinigameInitiator MinigameInitiator;

        protected Camera MainCamera = null;

        public int MinigameReward;
        public  List<string> MinigameSuccessText;

        //How much progress can be made in the minigame
        public float CurrentProgress;

        //What is displayed to the player in terms of how they are progressing through the minigame
        public string SoftGuidenceText;

        public string TitleText;
        public Transform Window;

        //If the player is unable to progress within a certain time limit, give them a hint
        protected DateTime _timeSinceLastProgress;

        [Inject]
        public void Initialise(MinigameManager minigameManager, DataManager dataManager, TimeManager timeManager, StatisticsManager statsManager, LocalizationManager localizationManager, MinigameContainer minigameContainer)
        {
            _minigameManager = minigameManager;
            _dataManager = dataManager;
            _timeManager = timeManager;
            _statsManager = statsManager;
            _localizationManager = localizationManager;
            _minigameContainer = minigameContainer;

            // Looked up once at injection so subclasses can animate the window without searching
            // again.
            Window = transform.SearchForNamedChild<Transform>("Window", true);

            MinigameSuccessText = new List<string> { "MINIGAME_GENERIC_FEEDBACK_1",
                                                     "MINIGAME_GENERIC_FEEDBACK_2",
                                                     "MINIGAME_GENERIC_FEEDBACK_3",
                                                     "MINIGAME_GENERIC_FEEDBACK_4",
                                                     "MINIGAME_GENERIC_FEEDBACK_5",
                                                     "MINIGAME_GENERIC_FEEDBACK_6" };

            // The hint clock starts at injection, so time spent before the minigame begins counts
            // towards the first hint.
            _timeSinceLastProgress = _timeManager.GetTime();

            SoftGuidenceText = "";
            TitleText = "";

            MainCamera = Camera.main;
        }

        /// <summary>
        /// Silently end the minigame.
        /// </summary>
        public virtual void ExitMinigame(bool giveReward = true)
        {
            // Guards against a second exit, for example a serve and a close in the same frame,
            // destroying the minigame twice.
            if (!_minigameManager.IsMinigameActive)
            {
                return;
            }

            _minigameManager.DestroyMinigame(giveReward);
        }

        /// <summary>
        /// Minigame has begun to render on screen.
        /// </summary>
        public virtual void BeginMinigame()
        {
            _minigameContainer.SetTitleTextActive(true);
            // Reads the first config row only, so the reward is the same for every minigame.
            MinigameReward = _dataManager.MiscConfigDB.Items[0].KittenCurrencyRewardMinigame;
        }

        //MARK: Update etc.

        /// <summary>
        /// How long since the player has progressed in the minigame. i.e. Clicked somewhere important, interacted with something important, etc.
        /// </summary>
        /// <returns>Seconds sice the player has progressed.</returns>
        public virtual double GetSecondsSinceLastProgress()
        {
            // TotalSeconds includes the fractional part, so 1.5 seconds returns 1.5 rather than 1.
            return (_timeManager.GetTime() - _timeSinceLastProgress).TotalSeconds;
        }
    }
}
