/*
 * Carries a goal type to a goal help modal. The first constructor stores the goal type, and the
 * second builds a titled text dialogue with the goal type left at its default value.
 */
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalGoalHelpBase : ModalDialogueBase
	{
		public GoalType GoalType;

		public ModalGoalHelpBase(GoalType goalType, ModalDialogueType modalType, OnDialogueDismissedHandler onDialogueDismissed) : base(false, modalType, onDialogueDismissed)
		{
			GoalType = goalType;
			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
		}

		public ModalGoalHelpBase(
			string title, string description, bool canDeny,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed
		) : base(title, description, canDeny, modalType, onDialogueDismissed)
		{

        }
		
	}
}
