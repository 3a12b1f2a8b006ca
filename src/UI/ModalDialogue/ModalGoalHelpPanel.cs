/*
 * Modal panel that explains how to reach a goal using a title and up to four help tiles, each with
 * an image and localized text. Injection finds the references and wires the in-panel close button
 * and back button. SetModalDialogueFields looks up the goal's help data by goal type to fill the
 * tiles. AnimateIn and AnimateOut scale the container in and out, and closing also raises the
 * tutorial controller's help-closed event.
 */
using System;
using System.Linq;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;
using Runaway.Extensions;

using CatCafe.Managers;
using CatCafe.UIControllers;
using CatCafe.UI.UIButton;
using CatCafe.Localization;
using CatCafe.Enums;

namespace CatCafe.UI.ModalDialogue
{
	public class ModalGoalHelpPanel : ModalDialoguePanel
	{
		Transform _container;

		/// <summary>
		/// Fixed at four tiles; extra descriptions or sprites in the data are ignored.
		/// </summary>
		Image[] _helpImages = new Image[4];
		Text[] _helpText = new Text[4];
		LocalizedText[] _localizedHelpTexts = new LocalizedText[4];

		private DataManager _dataManager;
		private ResourceManager _resourceManager;
		private StatisticsManager _statsManager;
		private TutorialUIController _tutorialController;
		private CatCafe.Data.GoalHelpData _goalHelpData;

		[Inject] void Initialize(DataManager dataManager, 
									ResourceManager resourceManager,
									StatisticsManager statisticsManager,
									TutorialUIController tutorialController,
									BackButtonManager backButtonManager)
		{
			_dataManager = dataManager;
			_resourceManager = resourceManager;
			_statsManager = statisticsManager;
			_tutorialController = tutorialController;
			GetReferencesInternal ();
			InitialiseBackButton(backButtonManager, "ModalGoalHelp", 300);
		}

		private void Start ()
		{
			// Start runs once per object lifetime, so the opened stat is sent on the first showing
			// only.
			_statsManager.SendEvent (TrackedEvent.GoalHelpOpened);
		}

		private void GetReferencesInternal ()
		{
			_container = transform.SearchForNamedChild("Container", true);

			_genericDescriptionText = _container.SearchForNamedChild<Text> ("Description");

			_helpImages[0] = _container.SearchForNamedChild<Image> ("HelpTile1/HelpImage");
			_helpImages[1] = _container.SearchForNamedChild<Image> ("HelpTile2/HelpImage");
			_helpImages[2] = _container.SearchForNamedChild<Image> ("HelpTile3/HelpImage");
			_helpImages[3] = _container.SearchForNamedChild<Image> ("HelpTile4/HelpImage");

			_helpText[0] = _container.SearchForNamedChild<Text> ("HelpTile1/HelpText");
			_helpText[1] = _container.SearchForNamedChild<Text> ("HelpTile2/HelpText");
			_helpText[2] = _container.SearchForNamedChild<Text> ("HelpTile3/HelpText");
			_helpText[3] = _container.SearchForNamedChild<Text> ("HelpTile4/HelpText");

			for (int i = 0; i < _helpText.Length; i++)
			{
				_localizedHelpTexts [i] = _helpText [i].GetComponent<LocalizedText> ();
			}

			// The close button inside the container is routed to HandleCloseDialogue.
			_dismissButton = _container.SearchForNamedChild<CustomButton>("FakeCloseButton");
			_dismissButton.RegisterEvent (HandleCloseDialogue);
		}

		public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			ModalGoalHelpBase modalBase = modalDialogue as ModalGoalHelpBase;

			// Takes the first help entry whose Type matches the goal type.
			_goalHelpData = _dataManager.GoalHelpItemsDB.Items.Where(i => i.Type == modalBase.GoalType).FirstOrDefault();

			_localizedGenericDescriptionText.SetKeyAndUpdate (_goalHelpData.Title);

			// Fills tiles in order; if the data has fewer than four descriptions, the remaining
			// tiles keep their earlier text.
			for (int i = 0; i < _goalHelpData.Descriptions.Length; i++)
			{
				if (i < _helpText.Length)
					_localizedHelpTexts [i].SetKeyAndUpdate (_goalHelpData.Descriptions [i]);
			}

			// Sprites are matched to tiles by index, so sprite i lands in tile i.
			for (int i = 0; i < _goalHelpData.SpriteNames.Length; i++)
			{
				if (i < _helpImages.Length)
					_helpImages[i].sprite = _resourceManager.GetSpriteFromGoalHelpSpriteName (_goalHelpData.SpriteNames [i]);
			}

			// This panel never offers a deny button.
			_denyButton.SetActive (false);
		}

		public override IEnumerator AnimateIn()
		{
			_audioManager.PlaySFX(SoundEventIn);

			// Each opening starts from OffScreenScale, then grows to OnScreenScale over 0.4 s.
			_container.transform.localScale = new Vector3 (OffScreenScale, OffScreenScale, OffScreenScale);

			yield return _container.transform.DOScale (new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), 0.4f).SetEase (Ease.OutQuad);
		}

		public override IEnumerator AnimateOut(ModalDialogueController modalDialogueController)
		{
			float animationTime = 0.5f;

			_container.transform.DOScale (new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), animationTime).SetEase (Ease.InQuad);

			// Waits the full shrink time so the panel hides only after it has visibly closed.
			yield return new WaitForSeconds (animationTime);

			gameObject.SetActive (false);

			// Raised after deactivation, so listeners see the panel already hidden.
			_tutorialController.OnTutorialHelpClosed.Invoke ();
		}
	}
}
