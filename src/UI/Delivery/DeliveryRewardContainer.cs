/*
 * Runs the reward reveal for an opened delivery basket. Show activates the reward screen and tints
 * the basket for the delivery's rarity, then waits for a drag reported through HandleDrag. It then
 * reveals each of the delivery manager's reward entries one at a time on a single animation card,
 * counting the stored amount up to its new total and waiting for FastForwardCard between cards.
 * Summary cards built by a factory stay hidden until every reveal finishes, then appear with any
 * per-type fever multipliers. For a free delivery with a video ready, multiplier buttons are
 * offered; ShowVideoWithRewardMultiplier plays the video, and the video player's finish event
 * grants extra copies through MultiplyRewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;

using Zenject;
using Button = UnityEngine.UI.Button;

namespace CatCafe.UI.Delivery
{

	public class DeliveryRewardContainer : MonoBehaviour
	{
		private const int FYBER_PAYOUT_HACK_MIN_DURATION = 10;
		private const string REWARDS_LOCALISATION_KEY = "REWARDS_TITLE";
		private const string VIDEO_ERROR_TITLE_LOCALISATION_KEY = "SHOP_ERROR_TITLE";
		/// <summary>
		/// Maps a failed video result to the description key of the alert shown in
		/// _videoPlayer_OnFinish; only Interrupted and Error have entries.
		/// </summary>
		private static readonly Dictionary<VideoResult, string> VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS = new Dictionary<VideoResult, string>()
		{
			{VideoResult.Interrupted, "VIDEO_INTERRUPTED_DESCRIPTION"},
			{VideoResult.Error, "VIDEO_ERROR_DESCRIPTION"}
		};
		/// <summary>
		/// Seconds ShowMultiplier(float) waits after hiding the multiplier buttons before stepping
		/// through the cards.
		/// </summary>
		private const float MULTIPLIER_PAYOUT_DELAY = 0.5f;
		DeliveryRewardCard.Factory _deliveryRewardCardFactory;
		/// <summary>
		/// Summary cards for the current delivery. They are created hidden during
		/// FullRewardAnimationRun, shown after the fade, and destroyed and cleared by Hide.
		/// </summary>
		List<DeliveryRewardCard> _deliveryRewardCards = new List<DeliveryRewardCard>();
		public float animationSpeed = 0.2f;
		/// <summary>
		/// Seconds between successive cards' multiplier animations in both ShowMultiplier
		/// overloads.
		/// </summary>
		public float MultiplierAnimationDelayBetweenCards = 0.1f;
		/// <summary>
		/// Setting the multiplier first resets the button label to its localized title and then
		/// prefixes it, so a value of 3 gives "3x " followed by the title. The setter relies on
		/// Setup having found both text components.
		/// </summary>
		public int RewardMultiplier
		{
			get => _rewardMultiplier;
			set
			{
				_rewardMultiplier = value;
				_localizedMultiplierText.SetKeyAndUpdate(REWARDS_LOCALISATION_KEY);
				_summaryCardMultiplierText.text = _rewardMultiplier + "x " + _summaryCardMultiplierText.text;
			}
		}
		/// <summary>
		/// Multiplier applied when a video finishes with a reward; ShowVideoWithRewardMultiplier
		/// overwrites it without touching the button label.
		/// </summary>
		int _rewardMultiplier = 2;
		/// <summary>
		/// Fever multipliers found while revealing currency cards, keyed by item type. The map is
		/// cleared at the start of each run and read by both ShowMultiplier overloads.
		/// </summary>
		Dictionary<ItemType, float> _rewardItemsToMultipliers = new Dictionary<ItemType, float>();
		DeliveryManager _deliveryManager;
		DataManager _dataManager;
		WorldManager _worldManager;
		InventoryManager _inventoryManager;
		ResourceManager _resourceManager;
		AudioManager _audioManager;
		IGEventManager _igEventManager;
		/// <summary>
		/// Delivery passed to Show; its DeliveryType decides whether a video is requested and
		/// whether multiplier buttons are offered. Hide sets it to null.
		/// </summary>
		DeliveryEventArgs _currentDelivery;
		VideoPlayer _videoPlayer;
		ItemManager _itemManager;
		ModalDialogueManager _modalDialogueManager;
		LocalizationManager _localizationManager;
		DeviceManager _deviceManager;
		GamePauseManager _gamePauseManager;

		Text _tapToContinue;
		Text _swipeUpToOpen;
		/// <summary>
		/// Amount shown in the currency counter during a reveal; it is set to the stored amount
		/// minus the reward and counted up in PerformRewardAnimation.
		/// </summary>
		float _initialItemAmount;

#region Special
		Text _specialText;
		LocalizedText _localizedSpecialText;

		ParticleSystem _newCatParticles;
		ParticleSystem _epicCatParticles;
		ParticleSystem _legendaryCatParitcles;
#endregion

#region Animation
		public Vector2 StartingAnimationCardPosition;
		public Vector2 TargetAnimationCardPosition;
		public Vector2 TargetAnimationCardPositionIPhoneX;
		/// <summary>
		/// Set true as Setup begins; the video finish handler ignores events until then.
		/// </summary>
		private bool _setupComplete;
		/// <summary>
		/// Root of the reward screen, three parents above this object; Show and Hide toggle it, and
		/// every lookup in Setup searches beneath it.
		/// </summary>
		private Transform _deliveryRewardsRoot;
		private Transform _animationCardHolder;
		private Image _animationCardCatImage;
		private Image _animationCardTraitImage;
		private GameObject _levelHolder;
		private GameObject _traitHolder;
		private Image _animationCardLevelImage;
		private Text _amountOfCardsText;
		private Image _amountOfCardsImage;
		private Text _nameText;
		private LocalizedText _localizedName;
		private GameObject _fade;
        private Transform _basket;
        private GameObject _basketLid;
        private GameObject _basketFront;
        private GameObject _basketFull;
        private GameObject _light;
        private Image _border;
		private Image _amountRarity;
		private LocalizedText _descriptionText;

		private RectTransform _rewardMultiplierButtons;
		private Text _summaryCardMultiplierText;
		private LocalizedText _localizedMultiplierText;
		private GameObject _applicableCatsHolder;
		private GameObject _plusMoreText;

		private Text _revealCardMultiplierText;

		private Image[] _applicableCatsImages;
		private CatManager _catManager;

		private GameObject _currencyHolder;
		private Text _currencyText;
		private Image _currencyImage;
		private Sprite _eventCurrencyImage;
		private string _eventCurrencyName;
#endregion

#region Gestures
		/// <summary>
		/// Set by HandleDrag once the drag passes the opening threshold; WaitForSwipe polls it.
		/// </summary>
		private bool _dragged;
		/// <summary>
		/// Gates HandleDrag so that drags outside a run do nothing; FullRewardAnimationRun clears
		/// it and then sets it.
		/// </summary>
		private bool readyForDrag = false;
		private GameObject _closeButton;
		/// <summary>
		/// Public skip flag: WaitForTap ends and the currency count-up stops once it is true.
		/// Nothing in this class sets it true. PerformRewardAnimation and HandleDrag clear it, and
		/// AnimateRewardCardShrinkAndDissapear clears it while shrinking, so a tap made then does
		/// not carry over to the next card.
		/// </summary>
		public bool FastForwardCard;
#endregion
        /// <summary>
        /// Called by Zenject with the dependencies. It also subscribes to the video player's finish
        /// event, which OnDestroy removes again.
        /// </summary>
        [Inject]
        public void Initialise(
            DeliveryRewardCard.Factory deliveryRewardCardFactory,
            DataManager dataManager, 
            WorldManager worldManager, 
            InventoryManager inventoryManager,
            DeliveryManager deliveryManager,
            ResourceManager resourceManager,
            AudioManager audioManager,
            IGEventManager igEventManager,
            VideoPlayer videoPlayer,
            ItemManager itemManager,
            ModalDialogueManager modalDialogueManager,
            LocalizationManager localizationManager,
            CatManager catManager,
            DeviceManager deviceManager,
            GamePauseManager gamePauseManager
            )
        {
            _deliveryRewardCardFactory = deliveryRewardCardFactory;
		    _dataManager = dataManager;
		    _worldManager = worldManager;
		    _inventoryManager = inventoryManager;
		    _deliveryManager = deliveryManager;
		    _resourceManager = resourceManager;
		    _audioManager = audioManager;
		    _igEventManager = igEventManager;
		    _videoPlayer = videoPlayer;
		    _itemManager = itemManager;
		    _modalDialogueManager = modalDialogueManager;
		    _localizationManager = localizationManager;
		    _catManager = catManager;
            _deviceManager = deviceManager;
            _gamePauseManager = gamePauseManager;
		    _videoPlayer.OnFinish += _videoPlayer_OnFinish;
        }

		private void OnDestroy()
		{
			_videoPlayer.OnFinish -= _videoPlayer_OnFinish;
		}

		/// <summary>
		/// Handles a finished video, ignoring events before Setup and while the reward screen is
		/// inactive. A rewarded result grants extra copies using _rewardMultiplier. Any other
		/// result requests a fresh video and shows a localized alert whose description key is
		/// looked up from the result.
		/// </summary>
		private void _videoPlayer_OnFinish(object sender, VideoEventArgs e)
		{
			if (_setupComplete == false)
				return;

			if (!_deliveryRewardsRoot.gameObject.activeSelf) 
				return;
			Debug.Log("Video finished with result: " + e.Result);
			if (e.ShouldGiveReward)
			{
				MultiplyRewards(_rewardMultiplier);
			}
			else
			{
				_videoPlayer.RequestVideo();
				string title = _localizationManager.GetString(VIDEO_ERROR_TITLE_LOCALISATION_KEY);
				string description = _localizationManager.GetString(VIDEO_ERROR_DESCRIPTIONS_LOCALISATION_KEYS[e.Result]);
				_modalDialogueManager.CreateAlertDialogue(title, description, null);
			}
		}

		/// <summary>
		/// Finds scene objects on wake-up; Show and Hide repeat Setup if the root is still unset.
		/// </summary>
		void Awake()
		{
			Setup();
		}
		/// <summary>
		/// Caches every scene reference by searching named child paths, such as
		/// "CardCanvas/AnimationCardHolder" under the basket. Each lookup chains from an earlier
		/// one, so the order matters: the basket must be found before its front, and the card
		/// holder before its images.
		/// </summary>
		void Setup()
		{
			_setupComplete = true;
			
			// The reward screen root is the great-grandparent of this container, while
			// MakeNewRewardCard parents summary cards to this container itself.
			_deliveryRewardsRoot = transform.parent.parent.parent;

			_light = _deliveryRewardsRoot.SearchForNamedChild("Light").gameObject;
            _basket = _deliveryRewardsRoot.SearchForNamedChild("Basket");
            _basketFront = _basket.SearchForNamedChild("BasketFront").gameObject;
			_basketLid = _basketFront.transform.SearchForNamedChild("BasketLid").gameObject;
			_basketFull = _basket.SearchForNamedChild("BasketFull").gameObject;
			_animationCardHolder = _basket.SearchForNamedChild("CardCanvas/AnimationCardHolder");
			_animationCardCatImage = _animationCardHolder.SearchForNamedChild<Image>("CatImage");
			_traitHolder = _animationCardHolder.transform.SearchForNamedChild("TraitBG").gameObject;
			_animationCardTraitImage = _traitHolder.transform.SearchForNamedChild<Image>("TraitImage");
			_levelHolder = _animationCardHolder.transform.SearchForNamedChild("LevelImage").gameObject;
			_animationCardLevelImage = _levelHolder.transform.SearchForNamedChild<Image>("Image");
			_amountOfCardsImage = _animationCardHolder.SearchForNamedChild<Image>("AmountOfCardsImage");
			_amountRarity = _amountOfCardsImage.transform.SearchForNamedChild<Image>("AmountRarity");
			_amountOfCardsText = _amountOfCardsImage.transform.SearchForNamedChild<Text>("AmountOfCardsText");
			_border = _animationCardHolder.transform.SearchForNamedChild<Image>("BG/Border");
			_descriptionText = _animationCardHolder.transform.SearchForNamedChild<LocalizedText>("DescriptionText");
			_nameText = _animationCardHolder.SearchForNamedChild<Text>("CatName/CatName");
			_localizedName = _nameText.GetComponent<LocalizedText>();
            _closeButton = _deliveryRewardsRoot.SearchForNamedChild("Close").gameObject;
            _tapToContinue = _deliveryRewardsRoot.SearchForNamedChild<Text>("TapToContinue");
            _swipeUpToOpen = _deliveryRewardsRoot.SearchForNamedChild<Text>("SwipeUpToOpen");
            _fade = _deliveryRewardsRoot.SearchForNamedChild("Fade").gameObject;

			_currencyHolder = _animationCardHolder.SearchForNamedChild("CurrencyHolder").gameObject;
			_currencyText = _currencyHolder.transform.SearchForNamedChild<Text>("ImageAndTextHolder/CurrencyText");
			_currencyImage = _currencyHolder.transform.SearchForNamedChild<Image>("ImageAndTextHolder/CurrencyImage");
			var specialAnimLocation = _deliveryRewardsRoot.SearchForNamedChild("SpecialEffect");
			_specialText = specialAnimLocation.SearchForNamedChild<Text>("SpecialText");
			_localizedSpecialText = _specialText.GetComponent<LocalizedText>();
			_newCatParticles = specialAnimLocation.SearchForNamedChild<ParticleSystem>("NewCatParticles");
			_epicCatParticles = specialAnimLocation.SearchForNamedChild<ParticleSystem>("EpicCatParticles");
			_legendaryCatParitcles = specialAnimLocation.SearchForNamedChild<ParticleSystem>("LegendaryCatParticles");

			_rewardMultiplierButtons = _deliveryRewardsRoot.SearchForNamedChild<RectTransform>("RewardMultiplierButtons");
			_summaryCardMultiplierText = _rewardMultiplierButtons.SearchForNamedChild<Text>("MultiplyRewardsButton/TextParent/MultiplyRewardsText");
			_localizedMultiplierText = _summaryCardMultiplierText.GetComponent<LocalizedText>();

			_applicableCatsHolder = _animationCardHolder.SearchForNamedChild("ApplicableCatsHolder").gameObject;
			_plusMoreText = _applicableCatsHolder.transform.SearchForNamedChild("CatBox/PlusText").gameObject;
			// Collects every Image under CatBox/Cats; the length of this array caps how many
			// applicable cats a reveal can show.
			_applicableCatsImages = _applicableCatsHolder.transform.SearchForNamedChild("CatBox/Cats").GetComponentsInChildren<Image>();

			_revealCardMultiplierText = _animationCardHolder.SearchForNamedChild<Text>("MultiplierText");
		}

#region Public
		/// <summary>
		/// Stores the delivery and, for free deliveries, requests a video in advance so the
		/// multiplier offer can appear at the end. It then activates the screen and starts the run.
		/// While an in-game event is active, the event currency sprite loads asynchronously and the
		/// event currency name is cached for the reveal card.
		/// </summary>
		public void Show(DeliveryEventArgs deliveryArgs)
		{
			_currentDelivery = deliveryArgs;
			if (_currentDelivery.DeliveryType == DeliveryType.Free)
			{
				_videoPlayer.RequestVideo();
			}

			if (_deliveryRewardsRoot == null)
				Setup();
			_deliveryRewardsRoot.gameObject.SetActive(true);

			if (_igEventManager.EventIsActive)
			{
				_resourceManager.GetSpriteFromCurrencyAsync(Currency.EventCurrency, sprite => { _eventCurrencyImage = sprite; });
				_eventCurrencyName = _igEventManager.ActiveIGEvent.EventCurrencyName;
			}

			StartDeliveryAnimation();
		}

		/// <summary>
		/// Clears the delivery and destroys the summary cards before hiding, so the next Show
		/// starts with an empty card list.
		/// </summary>
		public void Hide()
		{
			_currentDelivery = null;
			DestroyCards();
			if (_deliveryRewardsRoot == null)
				Setup();
			_deliveryRewardsRoot.gameObject.SetActive(false);
		}

		/// <summary>
		/// Ignored while a video is already playing. The multiplier is stored for the finish
		/// handler, which grants the reward only when the event reports ShouldGiveReward.
		/// </summary>
		public void ShowVideoWithRewardMultiplier(int multiplier)
		{
			if (_videoPlayer.IsWatchingVideo)
				return;
			_rewardMultiplier = multiplier;
			_videoPlayer.ShowVideo();
		}

		/// <summary>
		/// Gives every reward entry multiple minus one more times, on top of the copy already
		/// granted, then animates the cards. For multiple 2 the outer loop runs once; for 1 or less
		/// it does not run, and only the animation plays.
		/// </summary>
		public void MultiplyRewards(int multiple)
		{
			for (var i = 0; i < (multiple-1); i++)
			{
				foreach (var itemInstance in _deliveryManager.DeliveryRewardCards)
				{
					_itemManager.GiveItem(itemInstance.GiftItemInstance, false);
				}
			}
			StartCoroutine(ShowMultiplier(multiple));
		}
        
        

		/// <summary>
		/// Per-type version. For each item type, every reward entry of that type is given again
		/// while i is below the multiplier minus one, here with the second GiveItem argument true.
		/// Because the bound is a float, 1.5 gives one extra copy (0 &lt; 0.5), 2 gives one, 3
		/// gives two and 1 gives none.
		/// </summary>
		public void MultiplyRewards(Dictionary<ItemType, float> rewardTypesToMultipliers)
		{
            foreach (KeyValuePair<ItemType, float> dictItem in rewardTypesToMultipliers)
            {
                List<DeliveryRewardBase> stuff = _deliveryManager.DeliveryRewardCards.Where(i => i.GiftItemInstance.ItemType == dictItem.Key).ToList();
                foreach (DeliveryRewardBase deliveryRewardCard in stuff)
                {
                    for (var i = 0; i < (dictItem.Value - 1); i++)
                    {
                        _itemManager.GiveItem(deliveryRewardCard.GiftItemInstance, true);
                    }
                }
            }
            StartCoroutine(ShowMultiplier(rewardTypesToMultipliers));
		}

#endregion
#region Animate Reward
		/// <summary>
		/// Starts the run as a coroutine and plays the basket sound alongside it.
		/// </summary>
		void StartDeliveryAnimation()
		{
			StartCoroutine(FullRewardAnimationRun());
			_audioManager.PlaySFX(AudioEvent.DeliveryOpenBasket);
		}
        
		/// <summary>
		/// Main sequence. It resets the screen, starts the basket intro without waiting for it, and
		/// enables dragging at once, so a swipe can open the basket during the intro. After the
		/// swipe it makes one hidden summary card per reward entry and reveals the entries one by
		/// one. It then fades the basket out, shows the cards with their fever multipliers, and
		/// finally offers either the video buttons or the close controls.
		/// </summary>
		IEnumerator FullRewardAnimationRun()
        {
            // The rarity sprite pair is read as index 0 for the open basket front and index 1 for
            // the closed full basket.
            Sprite[] frontAndBackSprites = _resourceManager.GetFrontAndBackSpritesFromBasketRarity(_deliveryManager.LastDeliveryRarity);
            _basketFront.GetComponent<Image>().sprite = frontAndBackSprites[0];
            _basketFull.GetComponent<Image>().sprite = frontAndBackSprites[1];
            _rewardItemsToMultipliers.Clear();

			_rewardMultiplierButtons.gameObject.SetActive(false);

			_tapToContinue.gameObject.SetActive(false);

			_basketLid.SetActive(false);
			_basketFront.SetActive(false);
            _basketFull.SetActive(true);
			readyForDrag = false;
			_specialText.transform.localScale = Vector3.zero;
			_dragged = false;
			_fade.SetActive(false);
			_closeButton.SetActive(false);
			_animationCardHolder.gameObject.SetActive(false);
			StartCoroutine(AnimateBasketToScreen());
			readyForDrag = true;

			yield return WaitForSwipe();

			// Copies the reward list so that both loops walk a fixed snapshot.
			var deliveryItems = new List<DeliveryRewardBase>(_deliveryManager.DeliveryRewardCards);
			foreach (var item in deliveryItems)
			{
                // Each entry is a cat, an upgrade item or a currency, tested in that order.
                // Currency entries with no amount get no card, and event currency gets one only
                // while the event is active.
                if (item.CatInstance != null)
				{
					MakeRewardCardFromCat(item.CatInstance);
				} 
				else if (item.CatUpgradeItem != null)
				{
					MakeRewardCardFromItem(item.CatUpgradeItem, item.Amount);
				}
				else
				{
					if (item.Amount <= 0)
						continue;

				 	if (item.Currency == Currency.EventCurrency)
					{
						if (_igEventManager.EventIsActive)
						{
							MakeRewardCardFromCurrency(item.Currency, item.Amount);
						}
						else
						{
							continue;
						}
					}
					else
					{
						MakeRewardCardFromCurrency(item.Currency, item.Amount);
					}
				}
			}

			foreach (var item in deliveryItems)
			{
                // Zeroes event currency when no event is active, so the currency branch below
                // skips its reveal; the collect sound still plays for that entry.
                if (!_igEventManager.EventIsActive && item.Currency == Currency.EventCurrency)
                    item.Amount = 0;
                

                _audioManager.PlaySFX(AudioEvent.CollectItem);
				if (item.CatInstance != null)
                {
                    yield return StartRewardAnimationFromCatInstance(item.CatInstance);
                }
                else if (item.CatUpgradeItem != null)
                {
                    yield return StartRewardAnimationFromItemAndAmount(item.CatUpgradeItem, item.Amount);
                }
                else
                {
                    if (item.Amount <= 0)
                        continue;

                    // AmountModifier is passed as the fever multiplier; the reveal records values
                    // above 1 in _rewardItemsToMultipliers.
                    yield return StartRewardAnimationFromCurrencyAndAmount(item.Currency, item.Amount, item.AmountModifier);

                }

                _audioManager.PlaySFX(AudioEvent.SlideOutShort);
			}

			// Cards stay hidden until the fade has covered the basket.
			yield return RunFadeIn();
			foreach(DeliveryRewardCard card in _deliveryRewardCards)
			{
				card.gameObject.SetActive(true);
			}
			// Shows only cards whose type earned a fever multiplier; this call ends by enabling
			// the close controls.
			yield return ShowMultiplier(_rewardItemsToMultipliers);


			// For a free delivery with a video ready, the buttons replace the close controls that
			// ShowMultiplier has just enabled; otherwise the close controls are set again.
			if (_currentDelivery.DeliveryType == DeliveryType.Free &&
			    _videoPlayer.IsVideoAvailable)
			{
				_rewardMultiplierButtons.gameObject.SetActive(true);
				_closeButton.SetActive(false);
				_tapToContinue.gameObject.SetActive(false);
			}
			else
			{
				_closeButton.SetActive(true);
				_tapToContinue.gameObject.SetActive(true);
			}
		}

        /// <summary>
        /// Whole-delivery version, run after a rewarded video: each card shows factor times its
        /// fever multiplier, if it has one. With factor 2 and an SC fever of 1.5, the SC card shows
        /// 3 and every other card shows 2.
        /// </summary>
        IEnumerator ShowMultiplier(float factor)
        {
            _rewardMultiplierButtons.gameObject.SetActive(false);


            yield return new WaitForSeconds(MULTIPLIER_PAYOUT_DELAY);

            foreach (DeliveryRewardCard deliveryRewardCard in _deliveryRewardCards)
            {
                float finalFactor = factor;

                if (_rewardItemsToMultipliers.Keys.Contains(deliveryRewardCard.ItemType))
                {
                    finalFactor *= _rewardItemsToMultipliers[deliveryRewardCard.ItemType];
                }
                deliveryRewardCard.ShowMultiple(finalFactor);
                yield return new WaitForSeconds(MultiplierAnimationDelayBetweenCards);
            }

            ShowTapToClose();
        }

		/// <summary>
		/// Fever version: after a short pause it animates only the cards whose ItemType is a key in
		/// the map, skipping the others with no delay.
		/// </summary>
		IEnumerator ShowMultiplier(Dictionary<ItemType, float> rewardTypesToMultipliers)
		{
			_rewardMultiplierButtons.gameObject.SetActive(false);
			

			yield return new WaitForSeconds(0.2f);

			foreach (DeliveryRewardCard deliveryRewardCard in _deliveryRewardCards)
			{
				if (!rewardTypesToMultipliers.Keys.Contains(deliveryRewardCard.ItemType))
					continue;
				deliveryRewardCard.ShowMultiple(rewardTypesToMultipliers[deliveryRewardCard.ItemType]);
				yield return new WaitForSeconds(MultiplierAnimationDelayBetweenCards);
			}
            ShowTapToClose();

        }

        void ShowTapToClose()
        {
            _closeButton.SetActive(true);
            _tapToContinue.gameObject.SetActive(true);
        }

        /// <summary>
        /// Fades the overlay from transparent to its scene colour over half a second while sliding
        /// the basket and special text five world units left, then hides the lid and front.
        /// </summary>
        IEnumerator RunFadeIn()
		{
			float timeToTake = 0.5f;

			_fade.SetActive(true);
			var color = _fade.GetComponent<Image>().color;
			_fade.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0);
			_fade.GetComponent<Image>().DOColor(color, timeToTake);

            _basket.transform.DOMove(_basket.transform.position + Vector3.left * 5, timeToTake);
			_specialText.transform.DOMove(_specialText.transform.position + Vector3.left * 5, timeToTake);

            yield return new WaitForSeconds(timeToTake);
			_basketLid.SetActive(false);
            _basketFront.SetActive(false);
        }

        /// <summary>
        /// Intro: the light starts with zero width and the basket is tinted dark, and after one
        /// second both grow and brighten over 1.5 seconds. The x positions are reset to 0 because
        /// RunFadeIn moved them left on the previous run.
        /// </summary>
        IEnumerator AnimateBasketToScreen()
        {
            float timeToTake = 1.5f;

            _light.transform.localScale = new Vector3(0, 1, 1);
            _basketFull.GetComponent<Image>().color = new Color(0.15f, 0.15f, 0.15f, 1);
            _basketFull.SetActive(true);
            _basket.transform.localPosition = new Vector3(0, _basket.transform.localPosition.y, 0);
			_specialText.transform.localPosition = new Vector3(0, _specialText.transform.localPosition.y, 0);

			yield return new WaitForSeconds(1);
			_light.transform.DOScale(Vector3.one, timeToTake);
			_basketFull.GetComponent<Image>().DOColor(Color.white, timeToTake);

			yield return new WaitForSeconds(timeToTake);
		}

		/// <summary>
		/// Rounds up to a whole amount, so 2.1 stores 3.
		/// </summary>
		void AddValue(float myValue)
		{
			_initialItemAmount = Mathf.CeilToInt(myValue);
		}

		/// <summary>
		/// Prepares the card for a currency reward by setting the name and description keys and the
		/// sprite. It records a fever multiplier when modifier is above 1: event currency as EC, SC
		/// as SC and Tokens as FC, while HC and other currencies record none. The counter starts at
		/// the stored amount minus the reward.
		/// </summary>
		IEnumerator StartRewardAnimationFromCurrencyAndAmount(Currency currency, int amount, float modifier = 1.0f)
		{
			_applicableCatsHolder.SetActive(false);
			bool showFEVERAnimation = modifier > 1.0f;
			if (currency == Currency.EventCurrency)
			{
				if (_igEventManager.EventIsActive)
				{
					// Without an active event the previous name key is kept.
					_localizedName.SetKeyAndUpdate(_eventCurrencyName);
				}
				_descriptionText.SetKeyAndUpdate("EVENT_CURRENCY_DESCRIPTION");
				if (showFEVERAnimation == true)
				{
					_rewardItemsToMultipliers.Add(ItemType.EC,  modifier);
				}

			}
			else if (currency == Currency.SC)
			{
				_localizedName.SetKeyAndUpdate("FISH");

				_descriptionText.SetKeyAndUpdate("SC_DESCRIPTION");
				if (showFEVERAnimation == true)
				{
					_rewardItemsToMultipliers.Add(ItemType.SC, modifier);
				}
			}
			else if (currency == Currency.Tokens)
			{
				_localizedName.SetKeyAndUpdate("TOKEN");

				_descriptionText.SetKeyAndUpdate("TOKEN_DESCRIPTION");
				if (showFEVERAnimation == true)
				{
					_rewardItemsToMultipliers.Add(ItemType.FC, modifier);
				}
			}
			else if (currency == Currency.HC)
			{
				_localizedName.SetKeyAndUpdate("HC");

				_descriptionText.SetKeyAndUpdate("HC_DESCRIPTION");
			}
			else
			{
                _localizedName.SetKeyAndUpdate("FISH");

                _descriptionText.SetKeyAndUpdate("SC_DESCRIPTION");
			}
            _animationCardCatImage.sprite = _resourceManager.GetSpriteFromCurrency(currency);
			_currencyImage.sprite = _resourceManager.GetSpriteFromCurrency(currency);
            _animationCardCatImage.rectTransform.sizeDelta = new Vector2(150, 150);
			int newItemQuantity = 0;
			if (currency == Currency.SC)
			{
				// With 1,000 stored SC and a reward of 250, the counter starts at 750 and counts
				// up to 1,000.
				_initialItemAmount = (int)_worldManager.GetInventory().SC - amount;
				newItemQuantity = Mathf.CeilToInt((float)_worldManager.GetInventory().SC);

			}
			else if (currency == Currency.Tokens)
			{
				_initialItemAmount = (int)_worldManager.GetInventory().Tokens - amount;
				newItemQuantity = Mathf.CeilToInt((float)_worldManager.GetInventory().Tokens);
			}
			else if (currency == Currency.HC)
			{
				_initialItemAmount = (int)_inventoryManager.GetCurrency(Currency.HC) - amount;
				newItemQuantity = Mathf.CeilToInt((float)_inventoryManager.GetCurrency(Currency.HC));
			}
			else if (currency == Currency.EventCurrency && _igEventManager.EventIsActive)
			{
				_initialItemAmount = _inventoryManager.GetCurrency(Currency.EventCurrency) - amount;
				newItemQuantity = (int)_inventoryManager.GetCurrency(Currency.EventCurrency);
			}
			else
			{
				// Any other currency, or event currency without an active event, shows zero.
				_initialItemAmount = 0;
				newItemQuantity = 0;
			}


			_currencyText.text = _initialItemAmount.ToString("n0");
			var colour = ColourReference.GetColour(ColourEnum.BrownColourText);
			_border.color = colour;
			_amountRarity.color = colour;
			yield return StartCoroutine(PerformRewardAnimation(newItemQuantity, amount, true, modifier));
        }

		/// <summary>
		/// Cat rewards show no counter: PerformRewardAnimation gets quantity 1 and
		/// shouldShowCurrencyHolder false. The portrait loads asynchronously, so the image can
		/// change after the card starts moving.
		/// </summary>
		IEnumerator StartRewardAnimationFromCatInstance(CatInstance cat)
		{
			CatItemData catData = _dataManager.CatsDB.GetByID(cat.ItemID);
			_resourceManager.GetCatPortraitAsync(catData.ResourceTag, sprite => {

				_animationCardCatImage.sprite = sprite;
				_animationCardCatImage.rectTransform.sizeDelta = new Vector2(100, 100);
				_currencyImage.sprite = sprite;
			});

			_applicableCatsHolder.SetActive(false);
			_localizedName.SetKeyAndUpdate(catData.Name);
			// Common rarity uses the brown text colour and other rarities use their rarity colour;
			// the item reveal follows the same rule.
			Color colour;
			if (catData.Rarity == ItemRarity.Common)
			{
				colour = ColourReference.GetColour(ColourEnum.BrownColourText);
			}
			else
			{
				colour = ColourReference.GetColourFromItemRarity(catData.Rarity);
			}
			_border.color = colour;
			_amountRarity.color = colour;
			_currencyHolder.SetActive(false);
			yield return StartCoroutine(PerformRewardAnimation(1, 1, false, 1));

		}

		/// <summary>
		/// Upgrade item reveal. Besides the counter, it lists adopted cats that need this item,
		/// ordered fewest-needed first. It also starts CheckSpecialEffects alongside the card
		/// without waiting for it.
		/// </summary>
		IEnumerator StartRewardAnimationFromItemAndAmount(CatUpgradeItemData item, int amount)
		{
			_resourceManager.GetSpriteFromUpgradeItemIDAsync(item.ID, sprite => {
                _currencyImage.sprite = _animationCardCatImage.sprite = sprite;
			});
			_animationCardCatImage.rectTransform.sizeDelta = new Vector2(150, 150);


			IEnumerable<CatInstance> applicableCats = _catManager.GetAdoptedCatsThatRequireItem(item.ID);
			bool anyCats = applicableCats.Any();
			_applicableCatsHolder.SetActive(anyCats);
			if (anyCats == true)
			{

				var list = applicableCats.OrderBy(c => _catManager.GetNumberOfItemRequiredToUpgradeCat(c, item.ID)).ToList();
				// One slot per image, with slots beyond the list hidden; PlusText shows when more
				// than three cats apply.
				for (var i = 0; i < _applicableCatsImages.Length; i++)
				{
					_applicableCatsImages[i].gameObject.SetActive(list.Count > i);
					_plusMoreText.SetActive(list.Count > 3);
					if (list.Count <= i)
						continue;
					string tag = ((CatItemData)(list[i].Data)).ResourceTag;
					_resourceManager.GetCatPortraitIntoImage(tag, _applicableCatsImages[i]);
				}
			}

			_localizedName.SetKeyAndUpdate(item.Name);
			_descriptionText.SetKeyAndUpdate("REWARD_ITEM_DESCRIPTION");
			Color colour;
            if (item.Rarity == ItemRarity.Common)
            {
                colour = ColourReference.GetColour(ColourEnum.BrownColourText);
            }
            else
            {
                colour = ColourReference.GetColourFromItemRarity(item.Rarity);
            }
			_border.color = colour;
			_amountRarity.color = colour;
			_initialItemAmount = (int)_worldManager.GetInventory().GetItemAmount(item.ID) - amount;
			int newItemQuantity = Mathf.CeilToInt((float)_worldManager.GetInventory().GetItemAmount(item.ID));
			_currencyText.text = _initialItemAmount.ToString("n0");
			StartCoroutine(CheckSpecialEffects(item));
			yield return StartCoroutine(PerformRewardAnimation(newItemQuantity, amount, true, 1));
		}

		/// <summary>
		/// Shared reveal: resets the card to a small size at its start position and moves it up. It
		/// then optionally counts the counter to newItemQuantity, shows a multiplier badge when
		/// multiplier is above 1, waits for a tap and shrinks the card away.
		/// </summary>
		IEnumerator PerformRewardAnimation(int newItemQuantity, int rewardQuantity, bool shouldShowCurrencyHolder = true, float multiplier = 1)
		{
            _revealCardMultiplierText.gameObject.SetActive(false);
			_specialText.transform.localScale = Vector3.zero;
            FastForwardCard = false;
			_amountOfCardsText.gameObject.SetActive(true);
			_amountOfCardsImage.gameObject.SetActive(true);
			_amountOfCardsText.text = rewardQuantity.ToString();

            _animationCardHolder.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

			_levelHolder.SetActive(false);
			_animationCardTraitImage.gameObject.SetActive(false);
			_traitHolder.SetActive(false);
			_animationCardLevelImage.gameObject.SetActive(false);
			_nameText.gameObject.SetActive(true);
            _animationCardHolder.transform.localPosition = StartingAnimationCardPosition;
			_animationCardHolder.gameObject.SetActive(true);

			yield return AnimateRewardCardUpToMiddle();
            
			if (shouldShowCurrencyHolder)
			{

				_currencyHolder.SetActive(true);
				float incrementDelay = 0.3f;
				// Adds one per pass until the floored counter reaches the new total or the player
				// skips; either way, the text is then set to the exact total.
				while (Mathf.FloorToInt(_initialItemAmount) != newItemQuantity && !FastForwardCard)
				{
                    yield return incrementDelay;
                    
					_initialItemAmount += 1;
					_currencyText.text = _initialItemAmount.ToString("n0");
				}

				_currencyText.text = newItemQuantity.ToString("n0");
			}

            if (multiplier > 1)
            {
                _revealCardMultiplierText.gameObject.SetActive(true);

                // Below 2 the badge shows a percentage, so 1.25 gives "+25%"; from 2 up it shows
                // the factor, so 2 gives "2x".
                if (multiplier < 2)
                {
                    int percentageMultiplier = Mathf.RoundToInt((multiplier - 1) * 100);
                    _revealCardMultiplierText.text = string.Format("+{0}%", percentageMultiplier.ToString("n0"));

                }
                else
                {
                    _revealCardMultiplierText.text = string.Format("{0}x", multiplier);
                }
                yield return AnimateInRevealCardMultiplier();
            }
			
			yield return WaitForTap();
			yield return AnimateRewardCardShrinkAndDissapear();

			_animationCardHolder.gameObject.SetActive(false);

			// Restores the cat image's alpha and re-enables the currency holder, so the next
			// reveal starts with both visible.
			if (_animationCardCatImage.color.a < 1)
			{
				_animationCardCatImage.DOFade(1, 0);
			}
			_currencyHolder.SetActive(true);

		}

		/// <summary>
		/// Runs a quarter second after an item reveal starts. An undiscovered item is added to
		/// DiscoveredItemIDs and gets the new-item banner; an already discovered Legendary or Epic
		/// item gets its rarity banner instead. Each banner scales in over 0.25 seconds and back
		/// out after two seconds.
		/// </summary>
		IEnumerator CheckSpecialEffects(CatUpgradeItemData item)
		{
			yield return new WaitForSeconds(0.25f);
			var discoveredUpgrades = _worldManager.GetInventory().DiscoveredItemIDs;
			if (discoveredUpgrades.Contains(item.ID) == false)
			{
				//new item discovered
				discoveredUpgrades.Add(item.ID);
				_localizedSpecialText.SetKeyAndUpdate("NEW_ITEM_NOTIFICATION");
				_specialText.gameObject.SetActive(true);
				_specialText.color = ColourReference.GetColour(ColourEnum.YellowAccentColour);

				_specialText.transform.DOScale(Vector3.one, 0.25f);
				_newCatParticles.Play();
				_specialText.transform.DOScale(Vector3.zero, 0.25f).SetDelay(2.0f);
			}
			else
			{
				if (item.Rarity == ItemRarity.Legendary)
				{
					_localizedSpecialText.SetKeyAndUpdate("LEGENDARY_ITEM_NOTIFICATION");
					_specialText.gameObject.SetActive(true);
					_specialText.color = ColourReference.GetColour(ColourEnum.LegendaryRarity);

					_specialText.transform.DOScale(Vector3.one, 0.25f);
					_legendaryCatParitcles.Play();
					_specialText.transform.DOScale(Vector3.zero, 0.25f).SetDelay(2.0f);
				}
				else if (item.Rarity == ItemRarity.Epic)
				{
					_localizedSpecialText.SetKeyAndUpdate("EPIC_ITEM_NOTIFICATION");
					_specialText.color = ColourReference.GetColour(ColourEnum.EpicRarity);
					_specialText.gameObject.SetActive(true);
					_specialText.transform.DOScale(Vector3.one, 0.25f);
					_epicCatParticles.Play();
					_specialText.transform.DOScale(Vector3.zero, 0.25f).SetDelay(2.0f);
				}
			}
		}

		/// <summary>
		/// Moves the card to the tall-screen or normal target and scales it to full size, waiting
		/// half a second by counting frame time down.
		/// </summary>
		IEnumerator AnimateRewardCardUpToMiddle()
        {
            float timeToTake = 0.5f;

            var target = _deviceManager.IsTallScreen ? TargetAnimationCardPositionIPhoneX : TargetAnimationCardPosition;
            _animationCardHolder.transform.DOLocalMove(target, timeToTake).SetEase(Ease.OutCirc);
            _animationCardHolder.transform.DOScale(Vector3.one * 1f, timeToTake).SetEase(Ease.OutCirc);
            while (timeToTake > 0)
            {
                timeToTake -= Time.deltaTime;
                yield return null;
            }
        }

		IEnumerator AnimateRewardCardShrinkAndDissapear()
        {
            float timeToTake = 0.25f;
            _animationCardHolder.transform.DOScale(new Vector3(0, 0, 0), timeToTake).SetEase(Ease.InBack);
            while (timeToTake > 0)
            {
                timeToTake -= Time.deltaTime;
                if (FastForwardCard)
                {
                    FastForwardCard = false;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Waits for FastForwardCard. If it has not been set after two seconds, the tap hint is
        /// shown once and its text effect restarted; the hint is hidden on exit.
        /// </summary>
        IEnumerator WaitForTap()
        {
            float timer = 2;
            while (!FastForwardCard)
            {
                yield return null;
                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    if (!_tapToContinue.IsActive())
                    {
	                    _tapToContinue.gameObject.SetActive(true);
                        _tapToContinue.GetComponent<CatCafe.Effects.TextEffects>().RestartEffect();
                    }
                }
            }
            _tapToContinue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Same pattern as WaitForTap, but waiting on _dragged and showing the swipe hint.
        /// </summary>
        IEnumerator WaitForSwipe()
        {
            float timer = 2;
            while (!_dragged)
            {
                yield return null;
                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    if (!_swipeUpToOpen.IsActive())
                    {
	                    _swipeUpToOpen.gameObject.SetActive(true);
                        _swipeUpToOpen.GetComponent<CatCafe.Effects.TextEffects>().RestartEffect();
                    }
                }
            }
            _swipeUpToOpen.gameObject.SetActive(false);
        }

		/// <summary>
		/// The basket opens only on distances below -200. Between 0 and that threshold the full
		/// basket stretches vertically: -100 is half the way and gives a Y scale of 1.125, and a
		/// distance of exactly zero springs it back to 1. Past the threshold _dragged is set, and
		/// if the front is still hidden the basket swaps to its open front and lid with an elastic
		/// squash.
		/// </summary>
		public void HandleDrag(float distance)
		{
		    const float movementToOpen = -200;
		    const float shrinkPercentage = 0.25f;
		    if (readyForDrag)
		    {
                if (!_dragged)
		        {
		            if (distance < movementToOpen)
		            {
		                _dragged = true;
                    }
                    else
		            {
		                if (distance < 0)
		                {
		                    float percentage = Mathf.Abs(distance)/Mathf.Abs(movementToOpen);
		                    _basketFull.transform.DOScaleY(shrinkPercentage * percentage + 1, 0);
                        }
                        if (Math.Abs(distance) < float.Epsilon)
		                {
		                    _basketFull.transform.DOKill(false);
                            _basketFull.transform.DOScaleY(1, 1).SetEase(Ease.OutElastic);
		                }
		                return;
                    }
		        }
                // The front's active state marks the basket as already opened, so this block runs
                // once per run.
                if (!_basketFront.activeSelf)
		        {
		            _light.transform.DOKill(false);
		            _light.transform.localScale = Vector3.one;
		            _basketFull.SetActive(false);
		            _basketLid.SetActive(true);
		            _basketFront.SetActive(true);
		            _basketFront.transform.localScale = new Vector3(1, 1.25f, 1);
		            _basketFront.transform.DOScaleY(1, 1).SetEase(Ease.OutElastic);
		            _basketFull.transform.DOScaleY(1, 0);

					FastForwardCard = false;
                }
            }
		}

		/// <summary>
		/// Parents the card under this container, resets its scale and keeps it hidden until the
		/// fade in FullRewardAnimationRun.
		/// </summary>
		private void MakeNewRewardCard(DeliveryRewardCard card)
		{
			card.transform.SetParent(transform);
			card.transform.localScale = Vector3.one;

			card.gameObject.SetActive(false);
			_deliveryRewardCards.Add(card);
		}

		private void MakeRewardCardFromCurrency(Currency currency, int amount)
		{
			
			var single = _deliveryRewardCardFactory.Create(currency, amount);
			MakeNewRewardCard(single);

		}

        private void MakeRewardCardFromItem(CatUpgradeItemData item, int amount)
		{
			var single = _deliveryRewardCardFactory.Create(item, amount);
            MakeNewRewardCard(single);
		}

		private void MakeRewardCardFromCat(CatInstance cat)
		{
			var single = _deliveryRewardCardFactory.Create(cat, 1);
			MakeNewRewardCard(single);

		}

		/// <summary>
		/// Destroys each card's GameObject and empties the list.
		/// </summary>
		void DestroyCards()
		{
			foreach (var card in _deliveryRewardCards)
			{
				Object.Destroy(card.gameObject);
			}
			_deliveryRewardCards.Clear();
		}

		/// <summary>
		/// Scales the badge in from zero with a punch rotation; the coroutine returns after half a
		/// second while the 1.5-second rotation keeps playing.
		/// </summary>
		IEnumerator AnimateInRevealCardMultiplier()
		{
			_revealCardMultiplierText.transform.localScale = Vector3.zero;
			float timeToTake = 0.5f;
			_audioManager.PlaySFX(AudioEvent.CollectHearts);
			
			Sequence mySequence = DOTween.Sequence();
			mySequence.Join(_revealCardMultiplierText.transform.DOScale(1, timeToTake).SetEase(Ease.OutQuint));
			mySequence.Join(_revealCardMultiplierText.transform.DOPunchRotation(new Vector3(0, 0, 15), timeToTake * 3, 10, 1.0f)
				.SetEase(Ease.Linear));
			yield return new WaitForSeconds(timeToTake);
		}
#endregion

    }
}
