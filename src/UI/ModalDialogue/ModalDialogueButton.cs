/*
 * Button handlers that forward taps to managers: CloseModal closes the current modal with the
 * given accept flag. GetError asks the error manager to display an error, then closes the current
 * modal as accepted.
 */
using CatCafe.Managers;
using Zenject;
using UnityEngine;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalDialogueButton : MonoBehaviour
	{
		private ModalDialogueManager _modalDialogueManager;
		private ErrorHandlerManager _errorManager;

		[Inject]private void Initialise(ModalDialogueManager modalDialogueManager, ErrorHandlerManager errorManager)
		{
			_modalDialogueManager = modalDialogueManager;
			_errorManager = errorManager;
		}

		public void CloseModal(bool accept)
		{
			_modalDialogueManager.CloseModalDialogue (accept);
		}

		public void GetError(bool next)
		{
			_errorManager.DisplayError (next);
			_modalDialogueManager.CloseModalDialogue(true);
		}
	}
}
