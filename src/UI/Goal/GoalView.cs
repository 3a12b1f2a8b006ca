/*
 * Shows up to three goal cards, a bar for completing all goals together with its reward, and a
 * countdown for the reset. Goal manager events drive the cards: a removed goal rebuilds them, and
 * an update refreshes their fields. Cards mirror the goal manager's _goalInstances slot by slot.
 * The all-goals-complete panel is hidden whenever any carded goal is a solo goal. Tick is run
 * through the startable manager and updates the countdown while the view is active.
 */
using System;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Zenject;
using Runaway.Extensions;

namespace CatCafe.UI.Goal
{	public class GoalView : MonoBehaviour, IGameTickable
	{	Transform        _cardHolder;
		/// <summary>
		/// Three slots; FillAllSlots and UpdateCards read _goalManager._goalInstances at the same
		/// indices, so that array needs at least three entries.
		/// </summary>
		GoalCardBase[]   _goalCards = new GoalCardBase[3];
		ItemManager      _itemManager;
		GoalCardBase.Factory _goalCardFactory;
		GoalManager      _goalManager;
		TimeManager      _timeManager;
		GameObject       _resetHolder;
		Text             _resetText;
		StartableManager _startableManager;
		ResourceManager  _resourceManager;
		CollectibleManager _collectibleManager;

		Text             _tutorialNote;

		GameObject       _allGoalsCompleteHolder;
		Image            _allGoalsCompleteRewardIcon;
		Text             _allGoalsCompleteRewardText;
		Text             _allGoalsCompleteDescription;
		Image            _allGoalsCompleteFillBar;
		Image            _allGoalsCompleteFullBar;
		Text             _allGoalsCompleteAmountText;
		GameObject       _allGoalsCompleteCollectButton;
		GameObject 		 _allGoalsCompleteCollectHolder;
		
		/// <summary>
		/// Only this lookup sets _allGoalsCompleteRewardText and the collect button fields; Start
		/// repeats the other panel lookups.
		/// </summary>
		[Inject]
		public void Initialise(GoalCardBase.Factory goalCardFactory, GoalManager goalManager, TimeManager timeManager, 
			StartableManager startableManager, ItemManager itemManager, ResourceManager resourceManager, CollectibleManager collectibleManager)
		{	_goalCardFactory = goalCardFactory;
			_goalManager = goalManager;
			_timeManager = timeManager;
			_startableManager = startableManager;
			_itemManager = itemManager;
			_resourceManager = resourceManager;
			_collectibleManager = collectibleManager;
			
			_allGoalsCompleteHolder        = transform.SearchForNamedChild("AllGoalsCompleteHolder").gameObject;
			_allGoalsCompleteRewardIcon    = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("RewardIcon");
			_allGoalsCompleteDescription   = _allGoalsCompleteHolder.transform.SearchForNamedChild<Text>("DescriptionText");
			_allGoalsCompleteRewardText    = _allGoalsCompleteHolder.transform.SearchForNamedChild<Text>("RewardNumberText");
			_allGoalsCompleteFillBar       = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("GoalBarHolder/BarFill");
			_allGoalsCompleteFullBar       = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("GoalBarHolder/BarFull");
			_allGoalsCompleteAmountText    = _allGoalsCompleteHolder.transform.SearchForNamedChild<Text>("GoalBarHolder/AmountCompletedText");
			_allGoalsCompleteCollectButton = _allGoalsCompleteHolder.transform.SearchForNamedChild("GoalCollectButtonHolder/CollectButton").gameObject;
			_allGoalsCompleteCollectHolder = _allGoalsCompleteHolder.transform.SearchForNamedChild("GoalCollectButtonHolder").gameObject;
		}

		void Awake()
		{
			// These subscriptions use _goalManager from injection and are removed again in
			// OnDestroy.
			_goalManager.OnGoalRemoved += HandleOnGoalRemoved;
			_goalManager.OnGoalsUpdated += HandleOnGoalsUpdated;
		}

		void Start()
		{	_cardHolder = transform.SearchForNamedChild("CardHolder");
			_resetHolder = transform.SearchForNamedChild("ResetHolder").gameObject;
			_resetText = transform.SearchForNamedChild<Text>("ResetHolder/ResetTextTimer");
			_tutorialNote = transform.SearchForNamedChild<Text>("TutorialNote");

			_allGoalsCompleteHolder        = transform.SearchForNamedChild("AllGoalsCompleteHolder").gameObject;
			_allGoalsCompleteRewardIcon    = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("RewardIcon");
			_allGoalsCompleteDescription   = _allGoalsCompleteHolder.transform.SearchForNamedChild<Text>("DescriptionText");
			_allGoalsCompleteFillBar       = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("GoalBarHolder/BarFill");
			_allGoalsCompleteFullBar       = _allGoalsCompleteHolder.transform.SearchForNamedChild<Image>("GoalBarHolder/BarFull");
			_allGoalsCompleteAmountText    = _allGoalsCompleteHolder.transform.SearchForNamedChild<Text>("GoalBarHolder/AmountCompletedText");


			// From here on Tick runs until OnDestroy unregisters it.
			_startableManager.RegisterForTickUpdates(this);
			FillAllSlots();
			UpdateCards();
		}

		void OnDestroy()
		{	_startableManager.UnregisterForTickUpdates(this);
			_goalManager.OnGoalRemoved -= HandleOnGoalRemoved;
			_goalManager.OnGoalsUpdated -= HandleOnGoalsUpdated;
		}

		void HandleOnGoalRemoved()
		{	FillAllSlots();
		}

		void HandleOnGoalsUpdated()
		{	UpdateCards();
		}

		public void SetGoalViewActive(bool active)
		{	gameObject.SetActive(active);
			UpdateCards();
		}

		public void CollectAllGoalsComplete()
		{
			// GiveReward gets the instance; the reward string is then expanded into items and
			// handed out by CheckRewardToGivePlayer, which also dims the icon.
			_goalManager.GiveReward(_goalManager.AllCompleteGoalInstance);
			CheckRewardToGivePlayer(_goalManager.AllCompleteGoalInstance.RewardType);
		}



		public void FillAllSlots()
		{	// spawn and populate cards
			// For each slot with a goal, any old card is destroyed and a new one is built from the
			// factory. A slot whose goal is null keeps whatever card it had.
			for (int i = 0; i < _goalCards.Length; i++)
			{	
				if (_goalManager._goalInstances[i] != null)
				{
					if (_goalCards[i] != null)
					{	Destroy(_goalCards[i].gameObject);
					}
					_goalCards[i] = _goalCardFactory.Create(_goalManager._goalInstances[i]);
					// SetParent keeps the world position by default, so scale and local position
					// are reset afterwards to seat the card in the holder.
					_goalCards[i].transform.SetParent(_cardHolder);
					_goalCards[i].transform.localScale = Vector3.one;
					_goalCards[i].transform.localPosition = Vector3.zero;
				}
			}
		}

		public void UpdateCards()
		{	bool soloGoal = false;
			for (int i = 0; i < _goalCards.Length; i++)
			{
				if (_goalCards[i] != null)
				{
					// Each card gets its slot's current goal before GetFields and UpdateFields
					// run, so a changed goal in a slot is picked up here.
					_goalCards[i].SetCardGoal(_goalManager._goalInstances[i]);
					_goalCards[i].GetFields();
					_goalCards[i].UpdateFields();
					if (_goalManager._goalInstances[i] != null && _goalManager._goalInstances[i].SoloGoal)
					{
						soloGoal = true;
					}
				}           
			}
			// A single solo goal among the carded slots hides the all-complete panel and shows the
			// tutorial note; otherwise the panel is shown and refreshed.
			if (soloGoal)
			{
				_allGoalsCompleteHolder.SetActive(false);
			} else
			{
				_allGoalsCompleteHolder.SetActive(true);
				RefreshAllGoalsCompleteUI();
			}
			// The note may not exist in this layout, hence the null check.
			if (_tutorialNote != null)
			{
				_tutorialNote.gameObject.SetActive(soloGoal);
			}
		}
		
		void RefreshAllGoalsCompleteUI()
		{	if (_goalManager.AllCompleteGoalInstance == null)
			{	return;
			}
			// Three completions fill the bar: 2 completed gives a fill of about 0.67 and the text
			// "2/3".
			_allGoalsCompleteFillBar.fillAmount = _goalManager.AllCompleteGoalInstance.currentAmount/3f;
			List<ItemInfoInstance> info = _itemManager.CreateGiftItemInstanceList(_goalManager.AllCompleteGoalInstance.RewardType);
			_allGoalsCompleteFullBar.gameObject.SetActive(false);
			// Only the first reward item is shown, so the list must hold at least one. A quantity
			// of 1 shows no number, while 5 shows "5".
			int iconQuantity = info[0].Quantity;
			_allGoalsCompleteRewardText.text = (iconQuantity == 1) ? "" : iconQuantity.ToString();  
			_allGoalsCompleteAmountText.text = _goalManager.AllCompleteGoalInstance.currentAmount + "/3";
			_allGoalsCompleteDescription.text = _goalManager.AllCompleteGoalInstance.Description;
			// A zero-length fade sets full alpha at once, undoing any earlier dimming before the
			// checks below.
			_allGoalsCompleteRewardIcon.DOFade(1f, 0f);
			
			_resourceManager.GetSpriteForGiftItemInstanceIntoImage(info[0], _allGoalsCompleteRewardIcon);
			// Below 3 the collect holder is hidden. At 3 or more the full bar shows along with the
			// collect holder, unless the reward was already given; in that case the icon dims to
			// 0.2 alpha and the holder hides.
			if (_goalManager.AllCompleteGoalInstance.currentAmount >= 3)
			{	_allGoalsCompleteFullBar.gameObject.SetActive(true);
				_allGoalsCompleteFullBar.fillAmount = 1;
				_allGoalsCompleteCollectHolder.SetActive(true);
				if (_goalManager.AllCompleteGoalInstance.RewardGiven)
				{
					_allGoalsCompleteRewardIcon.DOFade(.2f, 0f);
					_allGoalsCompleteCollectHolder.SetActive(false);
				}
			} else
			{
				_allGoalsCompleteCollectHolder.SetActive(false);
			}
		}

		private void CheckRewardToGivePlayer(string content)
        {
			List<ItemInfoInstance> info = _itemManager.CreateGiftItemInstanceList(content);

			foreach (ItemInfoInstance item in info)
			{
				// Currency types spawn a collectible at the reward icon's position. Every other
				// type, caught by default even though that label comes first, goes through
				// GiveItem.
				switch (item.ItemType)
				{
					default:
						_itemManager.GiveItem(item, true);
						break;
					case ItemType.GenericCurrency:
					case ItemType.SCurrency:
					case ItemType.FCurrency:
					case ItemType.HCurrency:
						_collectibleManager.CreateCollectible(item.Currency, item.Quantity, _allGoalsCompleteRewardIcon.transform.position, true);
						break;
				}
			}		
			
			// Dims the icon to the same 0.2 alpha RefreshAllGoalsCompleteUI uses once the reward
			// is given.
			_allGoalsCompleteRewardIcon.DOFade(.2f, 0f);
		}

		public void Tick()
		{	if (gameObject.activeInHierarchy)
			{	bool goalActive = false;
				// Uses slot 0 alone to decide if goals are running; a missing card counts as no
				// goal running.
				if (_goalCards[0] != null && _goalCards[0].gameObject.activeSelf)
				{
					goalActive = true;
				} 
				if (goalActive)
				{                                                         
					_resetHolder.SetActive(true);

					var dateTime = _timeManager.GetLocalisedTime();
					// The countdown runs from now to the time Midnight returns for an offset of 1,
					// formatted by GetFriendlyTimeString.
					dateTime = _timeManager.Midnight(dateTime, 1);
					var timeString = TimeManager.GetFriendlyTimeString(dateTime - _timeManager.GetLocalisedTime(), true);
					_resetText.text = string.Format("{0}", timeString);
				} else
				{	_resetHolder.SetActive(false);
				}
			}
		}
	}
}
