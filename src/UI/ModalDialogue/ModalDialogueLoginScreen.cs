using System;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.ModalDialogue
{
	/// <summary>
	/// Accept/cancel dialog whose backdrop switches between an error and a normal look; callbacks
	/// are held until one button closes it.
	/// </summary>
	public class ModalDialogueLoginScreen : MonoBehaviour
	{
		#region References
		private Image _errorBackground;
		private Image _modalBackground;
		private Text _titleText;
		private Text _descriptionText;
		private Button _acceptButton;
		private Button _cancelButton;
		#endregion

		#region Private Variables
		private Action _onAcceptAction;
		private Action _onCancelAction;
		#endregion

		//caching components
		private void Awake()
		{
			_errorBackground = transform.SearchForNamedChild<Image>("ErrorBackground");
			_modalBackground = transform.SearchForNamedChild<Image>("ModalBackground");

			_titleText = transform.SearchForNamedChild<Text>("Title");
			_descriptionText = transform.SearchForNamedChild<Text>("Description");
			_acceptButton = transform.SearchForNamedChild<Button>("AcceptButton");
			_cancelButton = transform.SearchForNamedChild<Button>("CancelButton");

			// Awake runs before the first OnEnable, which removes these listeners before adding its
			// own, so each button calls once.
			_acceptButton.onClick.AddListener(AcceptModalDialogue);
			_cancelButton.onClick.AddListener(CancelModalDialogue);
		}

		/// <summary>
		/// Shows the modal dialogue.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="description">Description.</param>
		/// <param name="onAcceptAction">On accept action.</param>
		/// <param name="showCancelButton">If set to <c>true</c> show cancel button.</param>
		/// <param name="isError">If set to <c>true</c> use error background.</param>
		public void Show(string title, string description, Action onAcceptAction, bool showCancelButton, bool isError)
		{
			// No cancel callback here, so the cancel button only closes the dialog.
			Show(title, description, onAcceptAction, null, showCancelButton, isError);
		}

		/// <summary>
		/// Shows the modal dialogue.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="description">Description.</param>
		/// <param name="onAcceptAction">On accept action.</param>
		/// <param name="onCancelAction">On cancel action.</param>
		/// <param name="showCancelButton">If set to <c>true</c> show cancel button.</param>
		/// <param name="isError">If set to <c>true</c> use error background.</param>
		public void Show (string title, string description, Action onAcceptAction, Action onCancelAction, bool showCancelButton, bool isError)
		{
			// Activating first runs OnEnable, which re-adds the button listeners before the
			// callbacks are stored.
			gameObject.SetActive (true);
			// Exactly one of the two backgrounds is visible at a time.
			_errorBackground.gameObject.SetActive(isError);
			_modalBackground.gameObject.SetActive(!isError);

			if (_titleText != null)
			{
				_titleText.text = title;
			}

			if (_descriptionText != null)
			{
				_descriptionText.text = description;
			}

			// A second Show before closing replaces the earlier callbacks; those are never
			// invoked.
			_onAcceptAction = onAcceptAction;
			_onCancelAction = onCancelAction;
			_cancelButton.gameObject.SetActive (showCancelButton);
		}

		/// <summary>
		/// Accepts the modal dialogue.
		/// </summary>
		public void AcceptModalDialogue()
		{
			// Hidden before the callback runs, so a callback that calls Show again reopens the
			// dialog with its own callbacks.
			gameObject.SetActive(false);

			// Cleared before the callback, so a Show made from inside the callback keeps its new
			// callbacks.
			Action onAcceptAction = _onAcceptAction;
			_onAcceptAction = null;
			_onCancelAction = null;

			if (onAcceptAction != null)
			{
				onAcceptAction();
			}
		}

		/// <summary>
		/// Cancels the modal dialogue.
		/// </summary>
		public void CancelModalDialogue()
		{
			gameObject.SetActive(false);

			Action onCancelAction = _onCancelAction;
			_onAcceptAction = null;
			_onCancelAction = null;

			if (onCancelAction != null)
			{
				onCancelAction();
			}
		}

		// Anytime modal dialogue window is closed it becomes deactivated, which is when we want to clean up our listeners
		// We also know we need eventlisteners to be re-added when we close and re-open a modal window
		// Turns out OnEnable is invoked immediately after Awake, causing errors in _acceptButton and _cancelButton being null at runtime,
		// but we do not need to worry, because we will start it up event listeners at minimum of once.
		private void OnEnable()
		{
			// Fallback lookup for the case where OnEnable fires before Awake has cached the
			// buttons.
			if(_acceptButton == null)
			{
				_acceptButton = transform.SearchForNamedChild<Button>("AcceptButton");
				_cancelButton = transform.SearchForNamedChild<Button>("CancelButton");
			}

			_acceptButton.onClick.RemoveListener(AcceptModalDialogue);
			_cancelButton.onClick.RemoveListener(CancelModalDialogue);
			_acceptButton.onClick.AddListener(AcceptModalDialogue);
			_cancelButton.onClick.AddListener(CancelModalDialogue);
		}

		private void OnDisable()
		{
			// Null checks cover a disable that happens before any lookup has run.
			if(_acceptButton != null)
			{
				_acceptButton.onClick.RemoveListener(AcceptModalDialogue);
			}

			if(_cancelButton != null)
			{
				_cancelButton.onClick.RemoveListener(CancelModalDialogue);
			}
		}
	}
}
