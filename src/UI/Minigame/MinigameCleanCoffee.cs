/*
 * Variant of the paw-print scrubbing minigame for a spill. It inherits the parent's point
 * counting, progress and one-time win check, and replaces only the factory and the opening text.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameCleanCoffee : MinigameCleanPawPrints
    {
        /// <summary>
        /// new hides the parent's Factory, so binding this type produces a MinigameCleanCoffee.
        /// </summary>
        public new class Factory : Zenject.Factory<MinigameCleanCoffee>
        {
            private DataManager _dataManager;

            [Inject]
            public void Initialise(DataManager dataManager)
            {
                _dataManager = dataManager;
            }

            public MinigameCleanCoffee Create(CatInstance ReferenceCat)
            {
                MinigameCleanCoffee thisMinigame = base.Create();
                CatItemData cat = _dataManager.CatsDB.GetByID(ReferenceCat.ItemID);
                // When the cat is not found, CatName stays null and Start keeps the fixed English
                // title.
                if (cat != null)
                {
                    thisMinigame.CatName = cat.Name;
                }
                return thisMinigame;
            }
        }

        /// <summary>
        /// This Start sets the game state and the feedback texts for this class, since the parent's
        /// Start is private.
        /// </summary>
        private void Start()
        {
            _gameOver = false;
            SoftGuidenceText = "MINIGAME_SCRUB_EXPLANATION";
            TitleText = "Oh Dear!";
            if (CatName != null)
            {
                string s1 = _localizationManager.GetString("MINIGAME_SCRUB_TITLE_SPILL");
                // The spill title is formatted with an empty argument list, so the title text
                // takes no value from the cat name. CatName only decides whether the localized
                // title replaces the fixed one.
                TitleText = string.Format(s1, new string[]{});
            }

            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_SCRUB_FEEDBACK_3");
        }
    }
}
