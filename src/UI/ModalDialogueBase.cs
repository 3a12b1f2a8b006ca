/*
 * Holds the data for one modal dialogue: its texts, whether it can be denied, which panel type
 * shows it, its animation duration and its dismissal callback. ModalDialogueController queues
 * these objects and reads ModalType, AnimationDuration and OnDialogueDismissed from them.
 */
using CatCafe.Enums;
using Newtonsoft.Json;

namespace CatCafe.UI
{
	/// <summary>
	/// Base class for all the modal dialogue used in game. 
	/// Any extra data for each modal dialogue can be handled by the inheriting subclasses
	/// </summary>
	public class ModalDialogueBase
	{
		public string Title;
		public string Description;
		public string Description2;
		public bool CanDeny = false;
		public ModalDialogueType ModalType;
		public float AnimationDuration;
		public OnDialogueDismissedHandler OnDialogueDismissed;

		public ModalDialogueBase() { }

		/// <summary>
		/// The animation duration defaults to 0.2 s.
		/// </summary>
		public ModalDialogueBase(bool canDeny, ModalDialogueType modalType, OnDialogueDismissedHandler onDialogueDismissed, float animationDuration = 0.2f)
		{
			CanDeny = canDeny;
			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
			AnimationDuration = animationDuration;
		}

		public ModalDialogueBase(string title, string description, bool canDeny, ModalDialogueType modalType, OnDialogueDismissedHandler onDialogueDismissed, float animationDuration = 0.2f, string description2 = "")
		{
			Title = title;
			Description = description;
			Description2 = description2;
			CanDeny = canDeny;
			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
			AnimationDuration = animationDuration;

			// The object is still built with a null handler; the controller then skips the
			// callback on close.
			if (onDialogueDismissed == null)
			{
				UnityEngine.Debug.LogWarning("Lost the handler in ModalDialogueBase");
			}
		}

		/// <summary>
		/// AnimationDuration stays 0 here, so the controller passes 0 to RemoveBlockingLayer on
		/// close.
		/// </summary>
		public ModalDialogueBase(ModalDialogueType modalType, OnDialogueDismissedHandler onDialogueDismissed)
		{
			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
		}
	}
}
