/*
 * Runs the paw-print scrubbing minigame and is the parent of the spill variant. The factory fills
 * CatName from the cat database for the title. AddCleanPoints adds up the reported points, with 1
 * as the full total, and publishes the sum as CurrentProgress. The win check then fires once: it
 * fades the leftover mess through the child paw-print component, sends a stats event and exits
 * with a reward.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameCleanPawPrints : MinigameBase
    {
        public class Factory : Zenject.Factory<MinigameCleanPawPrints>
        {
            private DataManager _dataManager;

            [Inject]
            public void Initialise(DataManager dataManager)
            {
                _dataManager = dataManager;
            }

            public MinigameCleanPawPrints Create(CatInstance ReferenceCat)
            {
                MinigameCleanPawPrints thisMinigame = base.Create();
                CatItemData cat = _dataManager.CatsDB.GetByID(ReferenceCat.ItemID);
                if (cat != null)
                {
                    thisMinigame.CatName = cat.Name;
                }
                return thisMinigame;
            }
        }

        private PawPrintsMGPaws _pawPrints;
        public string CatName;

        private float _cleanRatio = 0f;
        private float _totalPoints = 0;
        
        /// <summary>
        /// Protected so the spill variant's Start can reset it; it blocks a second win once set.
        /// </summary>
        protected bool _gameOver = false;
        
        [Zenject.Inject]
        public void Initialise()
        {
            // Takes the first PawPrintsMGPaws among the active children; checkForWin uses it to
            // fade the mess.
            _pawPrints = GetComponentInChildren<PawPrintsMGPaws>();
            _totalPoints = 0;
        }
        
        private void Start()
        {
            _gameOver = false;
            SoftGuidenceText = "MINIGAME_SCRUB_EXPLANATION";
            TitleText = "Oh Dear!";
            if (CatName != null)
            {
                string s1 = _localizationManager.GetString("MINIGAME_SCRUB_TITLE");
                string s2 = _localizationManager.GetString(CatName);
                TitleText = string.Format(s1, s2);
            }

            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_3");
        }

        public virtual void AddCleanPoints(float points)
        {
            _timeSinceLastProgress = _timeManager.GetTime();
            _totalPoints += points;
            // Dividing by 1 leaves the ratio equal to the running total, so points are shares of
            // the whole mess. For example, four calls of 0.25 reach 1.0. The total is not clamped.
            _cleanRatio = _totalPoints / 1f;
            CurrentProgress = _cleanRatio;
            checkForWin();
        }

        public virtual void checkForWin()
        {
            // Passes when the ratio is 1 or more, or within float.Epsilon below 1; a total of 1.2
            // also wins.
            if (!_gameOver && 1f - _cleanRatio < float.Epsilon)
            {
                // Set before the side effects, so any later call is ignored.
                _gameOver = true;
                _pawPrints.FadeOutRemainingMess(0.5f);

                Dictionary<string, string> mgStats = new Dictionary<string, string>();
                mgStats.Add("MinigameType", MinigameType.CleanPawPrints.ToString());
                _statsManager.SendEvent(TrackedEvent.Minigame, mgStats);
                ExitMinigame(true);
            }
        }

        public float getCleanRatio()
        {
            return _cleanRatio;
        }
        
    }
}
