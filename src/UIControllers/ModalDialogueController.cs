/*
 * Shows modal dialogues one at a time from a first-in, first-out queue. Adding a dialogue enqueues
 * it and tries to show it. Showing dequeues the next dialogue, creates a full-screen input blocker
 * whose callback closes it, unblocks the panel's buttons by name, fills the panel chosen by
 * ModalType and animates it in. A close from a button, the blocker or the back button runs a
 * coroutine on the panel that fires the callback, removes the blocking, animates the panel out and
 * then shows the next queued dialogue. currentlyShowing gates both showing and closing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.ModalDialogue;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
	public class ModalDialogueController : UIMenuController
	{
		private ModalDialogueContainer _modalDialogueContainer = null;

		private Queue<ModalDialogueBase> _modalDialogueQueue = new Queue<ModalDialogueBase>();
		private ModalDialogueBase _currentModalBase = null;
		private ModalDialoguePanel _currentModalPanel = null;

		private InputBlockerManager _inputBlockerManager = null;
		/// <summary>
		/// While true, ShowNextModalDialogue returns without dequeuing; close requests only act
		/// while it is true.
		/// </summary>
		private bool currentlyShowing;

		[Inject]
		public void Initialise(ModalDialogueContainer modalDialogueContainer, InputBlockerManager inputBlockerManager, ModalDialogueManager modalDialogueManager, BackButtonManager backButtonManager)
		{
			_modalDialogueContainer = modalDialogueContainer;
			_inputBlockerManager = inputBlockerManager;

			// Register input handler
			backButtonManager.AddBackButtonAction("ModalDialog", HandleBackButton, 300);
		}

		private bool HandleBackButton()
		{
			// Returns true, meaning the back press was handled, only while a dialogue is showing.
			if(currentlyShowing)
			{
				TriggerCloseOfCurrentDialogue();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Has this type of modal dialogue
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public bool ContainsOrIsShowingDialogueOfType<T>() where T : ModalDialogueBase
		{
			// Check if our currently showing dialogue is of this type
			if(_currentModalBase != null && currentlyShowing && _currentModalBase is T)
				return true;

			// Check our queue
			return _modalDialogueQueue.OfType<T>().Any();
			
		}
		

		#region Queue Methods

		/// <summary>
		/// Adds the modal dialogue onto the queue and will automatically attempt to show it
		/// </summary>
		/// <param name="modalDialogue"></param>
		public void AddModalDialogueToQueue(ModalDialogueBase modalDialogue)
		{
			_modalDialogueQueue.Enqueue(modalDialogue);
			ShowNextModalDialogue();
		}

		/// <summary>
		/// Dequeues and then attempts to show the next modal dialogue in the queue
		/// </summary>
		private void ShowNextModalDialogue()
		{
			// Without a container, the queue is emptied, so dialogues added then are dropped.
			if (_modalDialogueContainer == null)
			{
				_modalDialogueQueue.Clear();
				return;
			}
			if (_modalDialogueQueue.Count == 0 || currentlyShowing)
				return;

			_currentModalBase = _modalDialogueQueue.Dequeue();
			// The only difference for LevelUp is the third argument passed to CreateBlockingLayer.
			if(_currentModalBase.ModalType == ModalDialogueType.LevelUp)
			{
				_inputBlockerManager.CreateBlockingLayer(BlockerLayer.All, true, false, TriggerCloseOfCurrentDialogue, true);
			}
			else
			{
                _inputBlockerManager.CreateBlockingLayer(BlockerLayer.All, true, true, TriggerCloseOfCurrentDialogue, true);
            }

			switch (_currentModalBase.ModalType)
			{
                case ModalDialogueType.Notification:
					_currentModalPanel = _modalDialogueContainer.ModalNotificationDialoguePanel;
					break;
				case ModalDialogueType.Error:
					_currentModalPanel = _modalDialogueContainer.ModalErrorDialoguePanel;
					break;
				case ModalDialogueType.LevelUp:
					_currentModalPanel = _modalDialogueContainer.ModalLevelUpDialoguePanel;
					break;
				case ModalDialogueType.CustomerBio:
					_currentModalPanel = _modalDialogueContainer.CustomerBioPanel;
					break;
				case ModalDialogueType.VIPCustomerBio:
					_currentModalPanel = _modalDialogueContainer.VIPCustomerBioPanel;
					break;
				case ModalDialogueType.ErrorViewer:
					_currentModalPanel = _modalDialogueContainer.ModalErrorViewerDialoguePanel;
					break;
				case ModalDialogueType.GoalHelp:
					_currentModalPanel = _modalDialogueContainer.ModalGoalHelperDialoguePanel;
					break;
				case ModalDialogueType.FirstTimeNotification:
					_currentModalPanel = _modalDialogueContainer.FirstTimePlayingDialoguePanel;
					break;
				case ModalDialogueType.RatePrompt:
					{
						// A RatePrompt dialogue must be a RatePromptDialogBase. The Start stage
						// uses the first panel, and any other stage uses the stage-2 panel.
						var _stage = ((_currentModalBase as UI.RatePrompt.RatePromptDialogBase).Stage);
						if (_stage == RatePromptDialogStage.Start)
						{
							_currentModalPanel = _modalDialogueContainer.RatePromptDialoguePanel;
						}
						else
						{
							_currentModalPanel = _modalDialogueContainer.RatePromptDialoguePanelStage2;
						}
						break;
					} 
				case ModalDialogueType.SnapshotShare:
					_currentModalPanel = _modalDialogueContainer.SnapshotShareDialogue;
					break;
				case ModalDialogueType.PurchaseMoreCurrencyPrompt:
					_currentModalPanel = _modalDialogueContainer.PurchaseMoreCurrencyDialogue;
					break;
				// Unlisted types fall back to the notification panel.
				default:
					_currentModalPanel = _modalDialogueContainer.ModalNotificationDialoguePanel;
					break;
			}
			// Button names are unblocked so the buttons work through the blocker; the same names
			// are removed again on close.
			UI.UIButton.CustomButton[] buttons = _currentModalPanel.GetComponentsInChildren<UI.UIButton.CustomButton>();
			foreach (var button in buttons)
			{
				_inputBlockerManager.AddGameObjectToUnblockedList(button.name);
			}
			_currentModalPanel.SetModalDialogueFields(_currentModalBase);

			// Stops any AnimateOut or close coroutine still running on a reused panel before
			// animating it in.
			_currentModalPanel.StopAllCoroutines();
			_currentModalPanel.gameObject.SetActive(true);
			_currentModalPanel.StartCoroutine(_currentModalPanel.AnimateIn());
			currentlyShowing = true;
		}

		/// <summary>
		///	This is typically called via button (event) on the modal dialogue prefab
		/// </summary>
		public void TriggerCloseOfCurrentDialogue(bool accepted)
		{
			if (_currentModalPanel == null || !currentlyShowing)
				return;

			// If the panel object is inactive, the call does nothing and currentlyShowing stays
			// true.
			if (_currentModalPanel.isActiveAndEnabled)
			{
				_currentModalPanel.StopAllCoroutines();
				// The close coroutine runs on the panel, so the panel's StopAllCoroutines can
				// cancel it.
				_currentModalPanel.StartCoroutine(CloseCurrentlyShownModalDialogue(accepted));
			}
		}

        /// <summary>
        ///	Just assumes not accepted
        /// </summary>
        public void TriggerCloseOfCurrentDialogue()
        {
            if (_currentModalPanel == null || !currentlyShowing)
                return;

            if (_currentModalPanel.isActiveAndEnabled)
            {
                _currentModalPanel.StopAllCoroutines();
                _currentModalPanel.StartCoroutine(CloseCurrentlyShownModalDialogue(false));
            }
        }

        /// <summary>
        /// Closes the current showing dialogue. Fires the callback with the accepted parameter and then automatically shows the next dialogue
        /// </summary> 
        private IEnumerator CloseCurrentlyShownModalDialogue(bool accepted)
		{
			// The callback runs while currentlyShowing is still true, so a dialogue added inside
			// it is queued rather than shown, and then appears through the queue check below.
			if (_currentModalBase.OnDialogueDismissed != null)
			{
				_currentModalBase.OnDialogueDismissed(accepted);
			}

			UI.UIButton.CustomButton[] buttons = _currentModalPanel.GetComponentsInChildren<UI.UIButton.CustomButton>();
			foreach (var button in buttons) 
			{
				_inputBlockerManager.RemoveObjectFromUnblockedList(button.name);
			}
			_inputBlockerManager.RemoveBlockingLayer(BlockerLayer.All, _currentModalBase.AnimationDuration);
			_currentModalPanel.StartCoroutine(_currentModalPanel.AnimateOut(this));
			// Cleared before the next dialogue is shown, because ShowNextModalDialogue returns
			// early while it is set.
			currentlyShowing = false;

            // The next dialogue opens while the previous panel animates out; if it uses the same
            // panel, StopAllCoroutines in ShowNextModalDialogue stops that animation.
            if (_modalDialogueQueue.Count > 0)
            {
                ShowNextModalDialogue();
                yield return 0;
            }
        }
		#endregion
	}
}
