/*
 * Decides when to ask the player to rate the game and then runs a three-stage rating dialogue.
 * Each new adoption checks the adopted-cat count against fixed milestones (4, 10 and 20). A prompt
 * is due only if the player has not already accepted one, the global setting does not disable it,
 * and the stored progress is not already that count. A due prompt is not shown straight away: the
 * count is saved and a flag is set, and the dialogue opens on the next all-menus-closed event. The
 * start stage leads to a like or dislike stage, and accepting either records acceptance, which
 * makes later checks return false.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Injection;
using CatCafe.UI;
using Zenject;
using UnityEngine;

namespace CatCafe.Managers
{
	public class RatePromptManager
	{
        InventoryManager _inventoryManager;
        ModalDialogueManager _modalDialogueManager;
        CatManager _catManager;
        SupportManager _supportManager;
        GlobalSettings _globalSettings;
        MenuManager _menuManager;

        // FYI might be more cats next update, that would need to be added here!!
        int[] _catMilestones = new int[] { 4, 10, 20 };
        /// <summary>
        /// Set when a milestone prompt is due and cleared once the dialogue is created. Several
        /// milestones reached before menus close still give only one deferred prompt.
        /// </summary>
        bool shouldShowPromptWhenMenusClosed = false;

        [Inject]
		void Initialise(InventoryManager inventoryManager, ModalDialogueManager modalDialogueManager, CatManager catManager, SupportManager supportManager, GlobalSettings globalSettings, MenuManager menuManager)
		{
            _inventoryManager = inventoryManager;
            _modalDialogueManager = modalDialogueManager;
            _catManager = catManager;
            _supportManager = supportManager;
            _globalSettings = globalSettings;
            _menuManager = menuManager;
            // Both subscriptions are made only here, so no check or deferred prompt can happen
            // until injection has run.
            _menuManager.AllMenusClosed += OnAllMenusClosedHandler;
            _catManager.OnNewCatAdoptedHandler += OnNewCatAdoptedHandler;
		}

        void OnNewCatAdoptedHandler()
        {
            CheckToShowRatePrompt();
        }

        /// <summary>
        /// Opens the start stage directly, skipping every check and the menu-closed deferral, and
        /// writes no progress.
        /// </summary>
        public void DebugForceShowRatePrompt()
        {
            _modalDialogueManager.CreateRatePromptDialogue(RatePromptDialogStage.Start, HandleStartDialogueCallback);
        }

        public void CheckToShowRatePrompt()
        {
            // NOTE: This could instead track the number of times the cat cafe is entered
            var catCount = _catManager.GetAllAdoptedCats().Count;
            if (ShouldShowRatePrompt(catCount))
            {
                // The cat count itself is what gets stored as progress, so the same count cannot
                // prompt twice in a row.
                ShowRatePrompt(catCount);
            }
        }


        void ShowRatePrompt(int milestone)
        {
            // Progress is saved when the prompt is queued, not when it is shown or answered.
            _inventoryManager.SetRatePromptProgress(milestone);
            shouldShowPromptWhenMenusClosed = true;
        }

        /// <summary>
        /// Each check is an early exit. Example: with 10 cats, no acceptance and stored progress 4,
        /// all checks pass; with stored progress 10 the last check returns false. Only equality is
        /// tested, so if the count later drops back to 4 while progress is 10, the prompt is due
        /// again.
        /// </summary>
        bool ShouldShowRatePrompt(int numberOfCats)
        {
            // If player has accepted the rate prompt, don't ask again!
            if (_inventoryManager.HasAcceptedRatePrompt())
            {
                return false;
            }
            if (_globalSettings.DisableRateGamePopup)
            {
                return false;
            }

            if (!IsCatAmountMiletone(numberOfCats))
            {
                return false;
            }

            // Check to see if we've already seen this prompt for this cat amount, if we have, ditch the whole thing
            var seenForCatCount = _inventoryManager.GetRatePromptProgress();
            if (numberOfCats == seenForCatCount)
            {
                return false;
            }

            return true;
        }

        private void OnAllMenusClosedHandler()
        {
            if(shouldShowPromptWhenMenusClosed)
            { 
                _modalDialogueManager.CreateRatePromptDialogue(RatePromptDialogStage.Start, HandleStartDialogueCallback);
                // Cleared after the dialogue is created, so later menu closes do not reopen it.
                shouldShowPromptWhenMenusClosed = false;
            }
        }

        /// <summary>
        /// Exact match only. Going from 3 to 5 cats skips the 4 milestone entirely, and 5 cats is
        /// not a milestone.
        /// </summary>
        bool IsCatAmountMiletone(int catAmount)
		{
            foreach(int milestone in _catMilestones)
            {
                if(catAmount == milestone)
                {
                    return true;
                }
            }
            return false;
		}

        /// <summary>
        /// The answer to the start stage chooses the next stage: accept leads to the like stage,
        /// decline to the dislike stage.
        /// </summary>
        void HandleStartDialogueCallback(bool accepted)
		{
            if(accepted)
            {
                _modalDialogueManager.CreateRatePromptDialogue(RatePromptDialogStage.Like, HandleLikeDialogueCallback);
            } else
            {
                _modalDialogueManager.CreateRatePromptDialogue(RatePromptDialogStage.Dislike, HandleDislikeDialogueCallback);
            }
		}

        void HandleLikeDialogueCallback(bool accepted)
        {
            // Declining here records nothing, so a later milestone can prompt again.
            if (accepted)
            {
                // Acceptance is stored before the store page for Application.identifier is opened.
                _inventoryManager.SetHasAcceptedRatePrompt();
                string marketLocation = string.Format("http://market.android.com/details?id={0}", Application.identifier);
                Application.OpenURL(marketLocation);
            }
        }

        void HandleDislikeDialogueCallback(bool accepted)
        {
            if (accepted)
            {
                // The dislike path also counts as accepted, so going to the FAQ stops further
                // prompts just like rating does.
                _inventoryManager.SetHasAcceptedRatePrompt();
                _supportManager.OpenFAQ();
            }
        }
	}
}
