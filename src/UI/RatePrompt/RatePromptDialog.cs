/*
 * Builds the three-stage rate prompt: RatePromptDialogBase picks title and body localization keys
 * for a stage, is always deniable and takes its dismissal handler at construction, while
 * RatePromptDialog adds a stage-specific image loaded through the injected ResourceManager. An
 * unlisted stage gets the dislike text but the first image.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.ModalDialogue;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.RatePrompt
{
	public class RatePromptDialogBase : ModalDialogueBase
	{
		public RatePromptDialogStage Stage;

		public RatePromptDialogBase(RatePromptDialogStage stage, OnDialogueDismissedHandler handler) 
		{
			Stage = stage;
			SetFieldsForStage(stage);
			CanDeny = true;
			ModalType = ModalDialogueType.RatePrompt;
			// Plain assignment makes the given handler the only subscriber at construction.
			OnDialogueDismissed = handler;
		}

		private void SetFieldsForStage(RatePromptDialogStage stage)
		{
			switch(stage)
			{
				case RatePromptDialogStage.Start:
					Title = "RATE_PROMPT_INITIAL_TITLE";
					Description = "RATE_PROMPT_INITIAL_BODY";
					// An empty second description is skipped by the panel's key lookup, leaving
					// that text blank.
					Description2 = "";
				break;

				case RatePromptDialogStage.Like:
					Title = "RATE_PROMPT_LIKE_TITLE";
					Description = "RATE_PROMPT_LIKE_BODY";
					Description2 = "";
				break;

				case RatePromptDialogStage.Dislike:
				default:
					Title = "RATE_PROMPT_DISLIKE_TITLE";
					Description = "RATE_PROMPT_DISLIKE_BODY";
					Description2 = "";
				break;
			}
		}
	}

	public class RatePromptDialog : ModalDialoguePanel
	{
		private Image _image;

		/// <summary>
		/// Field injection sets this through Zenject instead of an Initialize method as in the
		/// other panels.
		/// </summary>
		[Inject]
		private ResourceManager _resourceManager;


		protected override void GetReferences()
		{
			base.GetReferences();

			_image = transform.SearchForNamedChild<Image>("Container/Image", false);
		}

		private void SetImageForStage(RatePromptDialogStage stage)
		{
			switch(stage)
			{
				case RatePromptDialogStage.Start:
					_resourceManager.GetRatePromptSpriteIntoImage("RatingArt1", _image);
				break;

				case RatePromptDialogStage.Like:
					_resourceManager.GetRatePromptSpriteIntoImage("RatingArt2", _image);
				break;

				case RatePromptDialogStage.Dislike:
					_resourceManager.GetRatePromptSpriteIntoImage("RatingArt3", _image);
				break;

				default:
					_resourceManager.GetRatePromptSpriteIntoImage("RatingArt1", _image);
				break;
			}
		}

		public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			base.SetModalDialogueFields(modalDialogue);

			// The dialogue must be a RatePromptDialogBase, since its Stage is read without a null
			// check.
			var ratePromptDialogue = modalDialogue as RatePromptDialogBase;
			SetImageForStage(ratePromptDialogue.Stage);
		}
	}
}
