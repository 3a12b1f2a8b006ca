/*
 * Drives the detail panel for one shelf item. SetGame finds the item's data row and fills in the
 * banner, the title, the play-button verb and a description that may include the reward quantity.
 * PlayGame records the visit, opens the item's URL and raises OnShelfItemVisited; on a first
 * visit, or for a social network, it also shows a notification and grants the reward. For the
 * email item, the visit is only recorded once the email dialogue's callback runs. SetReferences
 * must run before PlayGame or the close button is used, because it supplies the shelf controller
 * and the email dialogue.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using Runaway.Extensions;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;

namespace CatCafe.UI.Shelf
{
	public class RunawayGameInfoUIBehaviour : UIBehaviour
	{
		/// <summary>
		/// Title and description keys for the notification that PlayGame shows after a rewarded
		/// visit.
		/// </summary>
		private const string SHELF_ITEM_VISITED_TITLE_LOCALIZATION_KEY = "SHOP_THANKS_TITLE";
		private const string SHELF_ITEM_VISITED_DESCRIPTION_LOCALIZATION_KEY = "EVENT_DIALOG_REWARD_TITLE";
		/// <summary>
		/// Added as a second paragraph to the description of an unvisited non-social item that has
		/// a reward; the joined text is then used as a format string.
		/// </summary>
		private const string INCENTIVE_DESCRIPTION_LOCALIZATION_KEY = "SHELF_GAME_INCENTIVE";

		public float OnScreenScale = 1f;
		public float OffScreenScale;
		/// <summary>
		/// Local Y coordinates for the slide animations; only y changes and the current x is kept.
		/// </summary>
		public float OffScreenPosition;
		public float OnScreenPosition;

		private Image _banner;
		private Text _description;
		private Text _titleText;
		private LocalizedText _localizedTitle;
		private Button _playButton;
		private LocalizedText _localizedPlayButtonText;

		private ShelfItemType _shelfItemType;
		private CustomButton _closeButton;

		// Public Events
		public event EventHandler OnShelfItemVisited;

		// Dependency
		private AudioManager _audioManager;
		private ResourceManager _resourceManager;
		private InventoryManager _inventoryManager;
		private ItemManager _itemManager;
		private ModalDialogueManager _modalDialogueManager;
		private EmailInputDialogue _emailInputDialogue;
		private RunawayGameShelfController _shelfController;
		private LocalizationManager _localizationManager;
		private DataManager _dataManager;

		public ShelfItemType ShelfItemType { get { return _shelfItemType; } }

		/// <summary>
		/// Zenject fills these through method injection; the email dialogue and the shelf
		/// controller are not injected and arrive through SetReferences.
		/// </summary>
		[Inject]
		private void Initialize(AudioManager audioManager,
								ResourceManager resourceManager,
								InventoryManager inventoryManager,
								ItemManager itemManager,
								ModalDialogueManager modalDialogueManager,
								LocalizationManager localizationManager,
								DataManager dataManager
							   )
		{
			_audioManager = audioManager;
			_resourceManager = resourceManager;
			_inventoryManager = inventoryManager;
			_itemManager = itemManager;
			_modalDialogueManager = modalDialogueManager;
			_localizationManager = localizationManager;
			_dataManager = dataManager;
		}


		private void Awake()
		{
			_banner = transform.SearchForNamedChild<Image>("Banner");
			_description = transform.SearchForNamedChild<Text>("Description/Text");
			_titleText = transform.SearchForNamedChild<Text>("GameTitle");
			// The title's LocalizedText sits on the same object as its Text, so one lookup serves
			// both the keyed path and the clearing path in SetGame.
			_localizedTitle = _titleText.GetComponent<LocalizedText>();
			_playButton = transform.SearchForNamedChild<Button>("PlayButton/Button");
			_localizedPlayButtonText = transform.SearchForNamedChild<LocalizedText>("PlayButton/Button/Text");


			// The play button is wired here, but the close button waits for SetReferences because
			// its handler belongs to the shelf controller.
			_playButton.onClick.AddListener(PlayGame);
		}

		public void SetReferences(EmailInputDialogue emailInputDialogue, RunawayGameShelfController runawayGameShelfController)
		{
			_emailInputDialogue = emailInputDialogue;
			_shelfController = runawayGameShelfController;

			// Closing goes through the controller's HideGame, which also removes the input blocker
			// and clears the tile selection, not just this panel.
			_closeButton = transform.SearchForNamedChild<CustomButton>("CloseButton");
			_closeButton.RegisterEvent(_shelfController.HideGame);
		}

		public void SetGame(ShelfItemType shelfItemType)
		{
			_shelfItemType = shelfItemType;

			ShelfItemData shelfItemData = GetShelfItemDataForType(ShelfItemType);


			_banner.sprite = _resourceManager.GetShelfSprite(shelfItemData.Banner);

			_localizedPlayButtonText.SetKeyAndUpdate(shelfItemData.VerbLocalizationKey);
			// An empty title key clears the text, so the title of a previously shown item doesn't
			// stay on screen.
			if (!String.IsNullOrEmpty(shelfItemData.TitleLocalizationKey))
			{
				_localizedTitle.SetKeyAndUpdate(shelfItemData.TitleLocalizationKey);
			}
			else
			{
				_titleText.text = "";
			}

			string localizationKey = shelfItemData.DescriptionLocalizationKey;
			string localization = _localizationManager.GetString(localizationKey);

			// Items with no Reward keep the plain localized description. A visited non-social item
			// also keeps it plain, with no incentive paragraph.
			if (!String.IsNullOrEmpty(shelfItemData.Reward))
			{
				if (!GameIsVisited(shelfItemType) && !shelfItemData.IsSocialNetwork)
				{
					// Example: description "Try it" plus incentive "Get {1} from {0}" becomes "Try
					// it\n\nGet {1} from {0}". The next Format fills {0} with the localized title
					// and {1} with the quantity, e.g. 5.
					localization = String.Format("{0}\n\n{1}", localization, _localizationManager.GetString(INCENTIVE_DESCRIPTION_LOCALIZATION_KEY));

					// Only the first gift instance from the reward string supplies the quantity;
					// if none is produced, the placeholders stay in the text.
					ItemInfoInstance rewardInstance = _itemManager.CreateGiftItemInstanceList(shelfItemData.Reward).FirstOrDefault();

					if (rewardInstance != null)
					{
						localization = String.Format(localization, _localizationManager.GetString(shelfItemData.TitleLocalizationKey), rewardInstance.Quantity);
					}
				}
				else if (shelfItemData.IsSocialNetwork)
				{
					// Social networks format {0} with the quantity whether or not they have been
					// visited.
					ItemInfoInstance rewardInstance = _itemManager.CreateGiftItemInstanceList(shelfItemData.Reward).FirstOrDefault();

					if (rewardInstance != null)
					{
						localization = String.Format(localization, rewardInstance.Quantity);
					}
				}
			}

			_description.text = localization;
		}

		private ShelfItemData GetShelfItemDataForType(ShelfItemType shelfItemType)
		{
			// Single throws unless exactly one data row has this type, so both a missing row and a
			// duplicate row fail here.
			return _dataManager.ShelfItemDataDB.Items.Single((i) => { return (i.ShelfItemType == shelfItemType); });
		}

		private void MarkGameVisted(ShelfItemType shelfItem)
		{
			_inventoryManager.SetShelfItemVisited(shelfItem);
		}

		private bool GameIsVisited(ShelfItemType shelfItem)
		{
			// Visited state lives in InventoryManager, which RunawayGameShelf also reads for its
			// filtering and incentive tag.
			return _inventoryManager.GetVisitedShelfItems().Contains(shelfItem);
		}

		public void PlayGame()
		{
			// The email item hides the panel and records nothing yet; the visit and the event
			// happen only in the dialogue's callback, with no URL, notification or reward.
			if (_shelfItemType == ShelfItemType.Email)
			{
				_shelfController.HideGame();
				_emailInputDialogue.Show(() => {
					MarkGameVisted(_shelfItemType);
					if (OnShelfItemVisited != null)
						OnShelfItemVisited(this, EventArgs.Empty);
				});
				return;
			}

			ShelfItemData shelfItemData = GetShelfItemDataForType(_shelfItemType);

			// Must be read before MarkGameVisted, or it would always be false and first-visit
			// rewards would never be granted.
			bool newVisit = !GameIsVisited(_shelfItemType);

			MarkGameVisted(_shelfItemType);

			// HideGame calls the shelf's ResetIncentivisedGamefVisited, which already sees the
			// visit stored just above and so clears the incentive tag on this close.
			_shelfController.HideGame();

			if (!String.IsNullOrEmpty(shelfItemData.URL))
			{
				Application.OpenURL(shelfItemData.URL);
			}

			// Raised after the visit is stored, so the shelf's handler re-picks a social network
			// with the one just visited excluded.
			if (OnShelfItemVisited != null)
				OnShelfItemVisited(this, EventArgs.Empty);

			// Social networks notify and reward every time PlayGame runs for them; other items do
			// so only on the first visit.
			if (shelfItemData.IsSocialNetwork || newVisit)
			{
				string title = _localizationManager.GetString(SHELF_ITEM_VISITED_TITLE_LOCALIZATION_KEY);
				string description = _localizationManager.GetString(SHELF_ITEM_VISITED_DESCRIPTION_LOCALIZATION_KEY);

				_modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Notification, null, "", 0.2f);

				if (!String.IsNullOrEmpty(shelfItemData.Reward))
				{
					_itemManager.GiveItem(shelfItemData.Reward);
				}
			}
		}

		/// <summary>
		/// Scale is reset to one and any running slide is stopped before sliding in. A coroutine
		/// can't start on an inactive object, hence the activeSelf check.
		/// </summary>
		public override void ShowMenu()
		{
			base.ShowMenu();

			transform.localScale = Vector3.one;

			// Stopping here also cancels a pending AnimateOut, whose delayed base.HideMenu would
			// otherwise hide the panel that was just shown.
			StopAllCoroutines();
			if (gameObject.activeSelf)
			{
				StartCoroutine("AnimateIn");
			}
		}

		/// <summary>
		/// base.HideMenu is deferred until the slide finishes; if the object is already inactive,
		/// nothing runs.
		/// </summary>
		public override void HideMenu()
		{
			StopAllCoroutines();
			if (gameObject.activeSelf)
			{
				StartCoroutine("AnimateOut");
			}
		}

		public IEnumerator AnimateOut()
		{
			_audioManager.PlaySFX(AudioEvent.SlideOutLong);
			float transition = 0.3f;
			transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), transition);
			// Waits the tween's 0.3 s duration before the base hide.
			yield return new WaitForSeconds(transition);
			base.HideMenu();
		}

		public IEnumerator AnimateIn()
		{
			_audioManager.PlaySFX(AudioEvent.SlideInLong);
			// Snaps to the off-screen y first, so every show starts its slide from the same place.
			transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);
			yield return transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), 0.3f);
		}
	}
}
