/*
 * Shows a privacy consent window with a privacy-policy button and a submit button. Awake caches
 * the child controls by name, and Start sets text colours. OnEnable wires the button listeners and
 * fills localized texts, while OnDisable removes the listeners and drops the completion callback.
 * ShowGDPRWindow activates the object and stores the callback. Submitting runs the callback, hides
 * the window and logs an analytics event.
 */
using System;
using CatCafe.Enums;
using CatCafe.Managers;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using Runaway.Extensions;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalDialogueGDPR : MonoBehaviour
	{
		/// <summary>
		/// Set by ShowGDPRWindow and cleared in OnDisable, so each showing needs its own callback.
		/// </summary>
		private Action _onCompleteAction;
		private Button _submitButton;
		private Text _submitText;
		private Button _privacyButton;
		private Text _privacyButtonText;
		private Text _titleText;
		private Text _descriptionText;
		private Text _acceptText;

		[Inject] private LocalizationManager _localizationManager;
		[Inject] private AnalyticsManager _analyticsManager;

		//caching base components
		private void Awake()
		{
			_submitButton = transform.SearchForNamedChild<Button>("Submit");
			_submitText = transform.SearchForNamedChild<Text>("Submit/Text");
			_privacyButton = transform.SearchForNamedChild<Button>("Privacy");
			_privacyButtonText = transform.SearchForNamedChild<Text>("Privacy/Text");
			_titleText = transform.SearchForNamedChild<Text>("Title");
			_descriptionText = transform.SearchForNamedChild<Text>("Description");
			_acceptText = transform.SearchForNamedChild<Text>("Toggle/Label");
		}

		private void Start ()
		{
			SetColours();
		}

		private void SetColours()
		{
			Color _brownColour = ColourReference.GetColour (ColourEnum.BrownColourText);

			// The chained assignment gives all three texts the same brown; the title and privacy
			// text keep their prefab colours.
			_acceptText.color = _submitText.color = _descriptionText.color = _brownColour;
		}

		private void ShowPrivacyPage ()
		{
			Application.OpenURL ("http://www.studio.example/privacypolicy/");
		}

		/// <summary>
		/// The callback runs before deactivation, because SetActive(false) triggers OnDisable,
		/// which clears _onCompleteAction.
		/// </summary>
		private void SubmitGDPRInfo()
		{
			if (_onCompleteAction != null)
			{
				_onCompleteAction();
			}

			gameObject.SetActive (false);
			_analyticsManager.LogAnalytic (TrackedEvent.PostGDPR, null);
		}

		/// <summary>
		/// Shows the GDPR window.
		/// </summary>
		/// <param name="OnCompleteAction">On complete action.</param>
		public void ShowGDPRWindow (Action OnCompleteAction)
		{
			// Activating first lets OnEnable wire the listeners; the callback is stored afterwards
			// and survives until the next disable.
			gameObject.SetActive (true);
			_onCompleteAction = OnCompleteAction;
		}

		private void OnEnable () 
		{
			RegisterListeners ();
			SetLocalizedText ();
		}

		private void SetLocalizedText()
		{
			_titleText.text = _localizationManager.GetString ("GDPR_PRIVACY_POLICY_TITLE");
			// The privacy button reuses the title's localized string in upper case instead of a
			// separate key.
			_privacyButtonText.text = _titleText.text.ToUpper ();
			_descriptionText.text = _localizationManager.GetString ("GDPR_PRIVACY_POLICY_DESC");
			_submitText.text = _localizationManager.GetString ("GDPR_SUBMIT").ToUpper ();
			_acceptText.text = _localizationManager.GetString ("GDPR_ACCEPT");
		}

		private void RegisterListeners()
		{
			_privacyButton.onClick.AddListener(ShowPrivacyPage);
			_submitButton.onClick.AddListener(SubmitGDPRInfo);
		}

		public void OnDisable()
		{
			// Runtime listeners are removed on every hide, so the next OnEnable adds each one
			// exactly once.
			_submitButton.onClick.RemoveAllListeners ();
			_privacyButton.onClick.RemoveAllListeners ();

			_onCompleteAction = null;
		}
	}
}
