/*
 * Base panel for modal dialogues: once Zenject injects services through Initialise, GetReferences
 * finds the title, description and button children by name, and SetModalDialogueFields later
 * copies a ModalDialogueBase's text onto them and lays out the confirm button. AnimateIn and
 * AnimateOut are coroutines that scale the panel between OffScreenScale and OnScreenScale, and
 * AnimateOut deactivates the GameObject when done. Closing, from the dismiss button or a back
 * action added by InitialiseBackButton, goes through ModalDialogueController. GetReferences must
 * run before SetModalDialogueFields, because the deny and confirm buttons are used there without
 * null checks.
 */
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using Runaway.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalDialoguePanel : MonoBehaviour 
	{
		public float OffScreenScale = 0f;
		public float OnScreenScale = 1f;
		/// <summary>
		/// Scale units per second for both animations; from 0 to 1 at 0.5 the panel takes about two
		/// seconds, while subclasses that set 7 take about 0.14 seconds.
		/// </summary>
		public float AnimationSpeed = 0.5f;

		public AudioEvent SoundEventIn = AudioEvent.SlideInShort;
		public AudioEvent SoundEventOut = AudioEvent.SlideOutShort;

		protected Text _titleText = null;
		protected LocalizedText _localizedTitleText = null;

		protected Text _genericDescriptionText = null;
		protected LocalizedText _localizedGenericDescriptionText = null;

		protected Text _genericDescription2Text = null;
		protected LocalizedText _localizedGenericDescription2 = null;

		protected GameObject _denyButton = null;
		protected RectTransform _confirmButton = null;
		protected CustomButton _dismissButton = null;
		protected AudioManager _audioManager = null;

		private ModalDialogueController _modalDialogueController = null;

		private BackButtonManager _backButtonManager = null;

		protected float _animationDuration;

		[Inject]
		public void Initialise( AudioManager audioManager, ModalDialogueController modalDialogueController, BackButtonManager backButtonManager)
		{
			_audioManager = audioManager;
			_modalDialogueController = modalDialogueController;
			// Child references are looked up as soon as services are injected.
			GetReferences();

		}

		protected void InitialiseBackButton(BackButtonManager backButtonManager, string menuName, int priority = 200)
		{
			_backButtonManager = backButtonManager;
			_backButtonManager.AddBackButtonAction(menuName, HandleOnBackButton, priority);
		}

		protected bool HandleOnBackButton()
		{
			// Only an active panel closes itself and reports true; an inactive one does nothing
			// and returns false.
			if (this.gameObject.activeSelf)
			{
				HandleCloseDialogue();
				return true;
			}

			return false;
		}

		protected virtual void GetReferences()
		{
			// Each text child is optional, and its LocalizedText is read only when the Text itself
			// was found.
			_titleText = transform.SearchForNamedChild<Text>("Title", true);
			if (_titleText != null)
			{
				_localizedTitleText = _titleText.GetComponent<LocalizedText>();
			}

			_genericDescriptionText = transform.SearchForNamedChild<Text>("Description", true);
			if (_genericDescriptionText != null)
			{
				_localizedGenericDescriptionText = _genericDescriptionText.GetComponent<LocalizedText>();
			}

			_genericDescription2Text = transform.SearchForNamedChild<Text>("Description2", true);
			if (_genericDescription2Text)
			{
				_localizedGenericDescription2 = _genericDescription2Text.GetComponent<LocalizedText>();
			}

			// The deny child's GameObject is taken directly with no null check, so panels using
			// this lookup are expected to contain a child named Deny.
			_denyButton = transform.SearchForNamedChild("Deny", true).gameObject;
			_confirmButton = transform.SearchForNamedChild<RectTransform>("Confirm", true);
			_dismissButton = transform.SearchForNamedChild<CustomButton>("FakeCloseButton", true);
		}

		public virtual void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			_animationDuration = modalDialogue.AnimationDuration;

			// Raw values are written first; a LocalizedText then replaces them only when the value
			// is a known key, so plain strings pass through unchanged.
			if (_titleText != null)
			{
				_titleText.text = modalDialogue.Title;
			}

			if (_localizedTitleText != null)
			{
				if(_localizedTitleText.DoesKeyExisit(modalDialogue.Title) == true)
					_localizedTitleText.SetKeyAndUpdate(modalDialogue.Title);
			}

			if (_genericDescriptionText != null)
			{
				_genericDescriptionText.text = modalDialogue.Description;
				_genericDescriptionText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
			}

			if (_localizedGenericDescriptionText != null)
			{
				// Empty descriptions are skipped before the key lookup, so an unused second
				// description stays blank.
				if(modalDialogue.Description != "" && _localizedGenericDescriptionText.DoesKeyExisit(modalDialogue.Description) == true)
					_localizedGenericDescriptionText.SetKeyAndUpdate(modalDialogue.Description);
			}

			if (_genericDescription2Text != null)
			{
				_genericDescription2Text.text = modalDialogue.Description2;
				_genericDescription2Text.color = ColourReference.GetColour(ColourEnum.BrownColourText);
			}

			if(_localizedGenericDescription2 != null)
			{
				if(modalDialogue.Description2 != "" && _localizedGenericDescription2.DoesKeyExisit(modalDialogue.Description2) == true)
					_localizedGenericDescription2.SetKeyAndUpdate(modalDialogue.Description2);
			}

			_denyButton.SetActive(modalDialogue.CanDeny);

			// With no deny button the confirm button is centred on the bottom edge, 60 units up;
			// with one, it is pinned to the right-middle edge, 40 units in, leaving room for deny.
			if(!_denyButton.gameObject.activeSelf)
			{
				_confirmButton.pivot = new Vector2(0.5f, 0.5f);
				_confirmButton.anchorMin = new Vector2(0.5f, 0f);
				_confirmButton.anchorMax = new Vector2(.5f, 0f);
				_confirmButton.anchoredPosition = new Vector2(0, 60);
			}
			else
			{
				_confirmButton.pivot = new Vector2(1f, 0.5f);
				_confirmButton.anchorMin = new Vector2(1, 0.5f);
				_confirmButton.anchorMax = new Vector2(1, 0.5f);
				_confirmButton.anchoredPosition = new Vector2(-40, 0);
			}


			if (_dismissButton != null)
			{
				_dismissButton.RegisterEvent(HandleCloseDialogue);
			}
		}

		public virtual IEnumerator AnimateIn()
		{
			_audioManager.PlaySFX(SoundEventIn);
			transform.localScale = new Vector3(OffScreenScale, OffScreenScale, OffScreenScale);
			// MoveTowards never overshoots and lands exactly on the target, so this check on the x
			// axis does end the loop.
			while (System.Math.Abs(transform.localScale.x - OnScreenScale) > float.Epsilon)
			{
				transform.localScale = Vector3.MoveTowards(transform.localScale, new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), AnimationSpeed * Time.deltaTime);
				yield return null;
			}
		}

		public virtual IEnumerator AnimateOut(ModalDialogueController modalDialogueController)
		{
			_audioManager.PlaySFX(SoundEventOut);
			// Shrinks from whatever scale the panel currently has, then hides the panel once it
			// reaches OffScreenScale.
			while (System.Math.Abs(transform.localScale.x - OffScreenScale) > float.Epsilon)
			{
				transform.localScale = Vector3.MoveTowards(transform.localScale, new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), AnimationSpeed * Time.deltaTime);
				yield return null;
			}

			gameObject.SetActive(false);
		}

		public virtual void HandleCloseDialogue()
		{
			_modalDialogueController.TriggerCloseOfCurrentDialogue();
		}
	}
}
