/*
 * Debug helper that queues the requested number of notification dialogues, numbered from 0 in
 * title and description, with each one logging its accept result through HandleTest.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalDevButton : MonoBehaviour
	{
		[Inject] private ModalDialogueManager _modalDialogueManager;

		void HandleTest(bool accepted)
		{
			Debug.Log (accepted);
		}

	    public void MakeMultipleModalDialogues(int amountOfModalDialogues)
	    {
	        for (int i = 0; i < amountOfModalDialogues; i++)
	        {
	            _modalDialogueManager.CreateNotificationDialogue("Title: " + i, "Description: " + i, false, HandleTest, "");
	        }
	    }
	}
}
