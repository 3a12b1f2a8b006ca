/*
 * Gathers one serialized reference per modal panel in a single component so other code can reach
 * each panel through it; it has no behaviour of its own, and Start is empty.
 */
using CatCafe.UI;
using CatCafe.UI.ModalDialogue;
using CatCafe.UI.RatePrompt;
using UnityEngine;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalDialogueContainer : MonoBehaviour 
	{
		public ModalDialoguePanel ModalNotificationDialoguePanel;
		public ModalDialoguePanel ModalErrorDialoguePanel;
		public ModalDialoguePanel ModalLevelUpDialoguePanel;

		public ModalDialoguePanel CustomerBioPanel;
		public ModalDialoguePanel VIPCustomerBioPanel;

		public ModalDialoguePanel ModalErrorViewerDialoguePanel;

		public ModalDialoguePanel ModalGoalHelperDialoguePanel;

		public ModalDialoguePanel FirstTimePlayingDialoguePanel;

		/// <summary>
		/// Both rate-prompt fields hold the same panel type; which of the two is shown is left to
		/// the caller.
		/// </summary>
		public RatePromptDialog RatePromptDialoguePanel;
		public RatePromptDialog RatePromptDialoguePanelStage2;

		public SnapshotShareDialogue SnapshotShareDialogue;

		public PurchaseMoreCurrencyPrompt PurchaseMoreCurrencyDialogue;

		private void Start()
		{

		}
	}
}
