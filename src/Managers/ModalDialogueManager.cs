/*
 * Builds each kind of modal dialogue as a data object and hands it to ModalDialogueController,
 * which owns the queue and the on-screen display. Callers ask for dialogues by purpose, such as
 * alert, customer bio, level-up, goal help, rate prompt, snapshot share or currency prompt; the
 * generic wrappers fix a ModalDialogueType and pass everything else to one shared constructor.
 * Customer bio requests are dropped while another bio is showing or queued. Level-up dialogues
 * also clear the menu bar and item windows. Closing goes back to the controller through
 * CloseModalDialogue.
 */
using UnityEngine;
using CatCafe.Instances;
using CatCafe.UIControllers;
using Zenject;
using CatCafe.UI;
using CatCafe.Enums;
using CatCafe.UI.ModalDialogue;
using CatCafe.UI.RatePrompt;
using CatCafe.UI.CustomerBio;

namespace CatCafe.Managers
{
    public class ModalDialogueManager
    {
        /// <summary>
        /// Callback signature for code that wants to know when a customer bio panel opens.
        /// </summary>
        public delegate void OnCustomerBioPanelOpenedHandler(CustomerBioPanel bioPanel);

        /// <summary>
        /// Public field, so other code can both invoke and reassign it; Initialise adds an empty
        /// handler, so once injection has run the field is not null.
        /// </summary>
        public OnCustomerBioPanelOpenedHandler OnCustomerBioPanelOpened;

        ModalDialogueController _modalDialogueController;
        ItemSelectionScrollViewManager _scrollViewManager;
        MenuManager _menuManager;

        #region Initialise
        /// <summary>
        /// Zenject calls this through method injection; a second call would subscribe the empty
        /// handler a second time.
        /// </summary>
        [Inject]
        public void Initialise(ModalDialogueController modalDialogueController, ItemSelectionScrollViewManager scrollViewManager, MenuManager menuManager)
        {
            _modalDialogueController = modalDialogueController;
            _scrollViewManager = scrollViewManager;
            _menuManager = menuManager;
            OnCustomerBioPanelOpened += HandleCustomerBioPanelOpened;
        }
        #endregion

        #region Create Dialogue and Close Dialogue
        #region Private/Protected Methods
        /// <summary>
        /// Empty subscriber that only keeps the delegate non-null.
        /// </summary>
        void HandleCustomerBioPanelOpened(CustomerBioPanel bioPanel)
        {
        }
        #endregion
        #region Public/Internal Methods
        /// <summary>
        /// Shared builder for title/description dialogues. The constructor takes animationDuration
        /// before description2, the reverse of this method's parameter order.
        /// </summary>
        public void CreateModalDialogueWithTitleAndDescriptionAndDeniability(string title, string description, bool canDeny, ModalDialogueType type, OnDialogueDismissedHandler onDialogueDismissedHandler = null, string description2 = "", float animationDuration = 0.2f)
        {
            ModalDialogueBase dialogueBase = new ModalDialogueBase(title, description, canDeny, type, onDialogueDismissedHandler, animationDuration, description2);
            _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
        }

        /// <summary>
        /// A request made while any CustomerBioBase dialogue is showing or queued is discarded, and
        /// its dismiss handler is then never attached to anything.
        /// </summary>
        public void CreateCustomerBioDialogue(CustomerInstance customer, string name, string ethnicity, string age, string occupation, ModalDialogueType type, OnDialogueDismissedHandler onDialogueDismissedHandler, float animationDuration = 0.2f)
        {
            _modalDialogueController.ContainsOrIsShowingDialogueOfType<CustomerBioBase>();

            // We don't want to create this dialogue if there's a customer bio that is currently opened or in the queue.
            if (!_modalDialogueController.ContainsOrIsShowingDialogueOfType<CustomerBioBase>())
            {
                CustomerBioBase dialogueBase = new CustomerBioBase(customer, name, ethnicity, age, occupation, type, onDialogueDismissedHandler, animationDuration);
                _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
            }
        }

        /// <summary>
        /// Same as CreateCustomerBioDialogue but passes the extra descriptions array. Both methods
        /// check the same CustomerBioBase type, so a normal bio blocks a VIP bio and the reverse.
        /// </summary>
        public void CreateVIPCustomerBioDialogue(CustomerInstance customer, string name, string ethnicity, string age, string occupation, string[] descriptions, ModalDialogueType type, OnDialogueDismissedHandler onDialogueDismissedHandler, float animationDuration = 0.2f)
        {
            _modalDialogueController.ContainsOrIsShowingDialogueOfType<CustomerBioBase>();

            // We don't want to create this dialogue if there's a customer bio that is currently opened or in the queue.
            if (!_modalDialogueController.ContainsOrIsShowingDialogueOfType<CustomerBioBase>())
            {
                CustomerBioBase dialogueBase = new CustomerBioBase(customer, name, ethnicity, age, occupation, descriptions, type, onDialogueDismissedHandler, animationDuration);
                _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
            }
        }

        /// <summary>
        /// Queues the level-up dialogue, then deselects every menu bar button and hides all item
        /// selection windows so that no menu stays open behind it.
        /// </summary>
        public void CreateLevelUpDialogue(string level, string description, Sprite cashSprite, string cashAmountAndDescription, Sprite itemEarnedSprite, string itemEarnedName, Sprite extraTypeUnlocked, string extraTypeName, ModalDialogueType modalType, OnDialogueDismissedHandler onDialogueDismissed = null)
        {
            LevelUpModalBase dialogue = new LevelUpModalBase(level, description, cashSprite, cashAmountAndDescription, 
                                                            itemEarnedSprite, itemEarnedName, extraTypeUnlocked, 
                                                            extraTypeName, modalType, onDialogueDismissed);
            _modalDialogueController.AddModalDialogueToQueue(dialogue);

            _menuManager.DeselectAllButtons(true);
            _scrollViewManager.HideAllWindows();
        }

        /// <summary>
        /// Goal help always uses the GoalHelp dialogue type; GoalHelpButton passes null for the
        /// handler.
        /// </summary>
        public void CreateGoalHelpModalDialogue(GoalType _type, OnDialogueDismissedHandler onDialogueDismissedHandler)
        {
            ModalGoalHelpBase dialogueBase = new ModalGoalHelpBase(_type, ModalDialogueType.GoalHelp, onDialogueDismissedHandler);
            _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
        }

        /// <summary>
        /// Alerts use the Error type, cannot be denied and keep the default 0.2 second animation.
        /// </summary>
        public void CreateAlertDialogue(string title, string description, OnDialogueDismissedHandler onDialogueDismissedHandler = null)
        {
            CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Error, onDialogueDismissedHandler);
        }

        /// <summary>
        /// Same builder with the Notification type; description2 is passed through for a second
        /// text block.
        /// </summary>
        public void CreateNotificationDialogue(string title, string description, bool canDeny = false, OnDialogueDismissedHandler onDialogueDismissedHandler = null, string description2 = "")
        {
            CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, canDeny, ModalDialogueType.Notification, onDialogueDismissedHandler, description2);
        }

        /// <summary>
        /// Same builder with the ErrorViewer type; the caller chooses whether the dialogue can be
        /// denied.
        /// </summary>
        public void CreateErrorViewerDialogue(string title, string description, bool canDeny, OnDialogueDismissedHandler onDialogueDismissedHandler = null)
        {
            CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, canDeny, ModalDialogueType.ErrorViewer, onDialogueDismissedHandler);
        }

        /// <summary>
        /// The stage value chooses which step of the rating flow the dialogue shows.
        /// </summary>
        public void CreateRatePromptDialogue(RatePromptDialogStage stage, OnDialogueDismissedHandler onDialogueDismissedHandler)
        {
            RatePromptDialogBase dialogueBase = new RatePromptDialogBase(stage, onDialogueDismissedHandler);
            _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
        }

        /// <summary>
        /// Takes no dismiss handler; the photo path and size go into the dialogue object.
        /// </summary>
        public void CreateSnapshotSharePrompt(string photoSaveLocation, SnapshotCameraSize size)
        {
            SnapshotShareBase dialogueBase = new SnapshotShareBase(photoSaveLocation, size);
            _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
        }

        /// <summary>
        /// Title and description are passed as string keys rather than finished text. The dialogue
        /// can be denied and has no dismiss handler.
        /// </summary>
        public void CreatePurchaseMoreCurrencyPrompt(Currency currency)
        {
            PurchaseMoreCurrencyBase dialogueBase = new PurchaseMoreCurrencyBase("NOT_ENOUGH_CURRENCY_TITLE", "NOT_ENOUGH_CURRENCY_DESCRIPTION", true, ModalDialogueType.PurchaseMoreCurrencyPrompt, null, currency);
            _modalDialogueController.AddModalDialogueToQueue(dialogueBase);
        }

        /// <summary>
        /// Acts only on the dialogue currently shown; queued dialogues are left alone.
        /// </summary>
        public void CloseModalDialogue(bool accepted)
        {
            _modalDialogueController.TriggerCloseOfCurrentDialogue(accepted);
        }
        #endregion
        #endregion
    }
}
