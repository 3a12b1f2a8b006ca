using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.UI.InGameEvent;
using CatCafe.UIControllers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    // This class is responsible for keeping track of and dispatching In-Game Events.
    public class IGEventManager : ITickable, IGameStartable
    {
        // Event Callback Declarations
        public delegate void NewEventStartedHandler(IGEventData ActiveIGEvent);
        public delegate void EventFinishedHandler(IGEventData ActiveIGEvent);
        public delegate void EventCurrencyModifiedHandler();
        public delegate void EventStatusUpdatedHandler(bool isEventCurrentlyActive);

        // Public Variables
        public bool EventIsActive;
        public IGEventData ActiveIGEvent;
        public IGEventData NextIGEvent;
        public bool UnclaimedEventRewardsPaidOut;

        // Private Variables
        private TimeManager _timeManager;
        private DataManager _dataManager;
        private WorldManager _worldManager;
        private ModalDialogueManager _modalDialogueManager;
        private AudioManager _audioManager;
        private LocalizationManager _localizationManager;
        private MenuManager _menuManager;
        private EventUIController _igEventController;
        private DeliveryController _deliveryController;
        private IGEventTrackerInstance _eventTracker;
        public int MaximumTier;
        public int CurrentEventCurrencyQuantity
        {
            get
            {
                return _eventTracker.CurrentEventCurrencyQuantity;
            }
            private set
            {
                _eventTracker.CurrentEventCurrencyQuantity = value;
            }
        }
        public int NumCompletions
        {
            get
            {
                return _eventTracker.NumCompletions;
            }
            set
            {
                _eventTracker.NumCompletions = value;
            }
        }
        public bool EventPackHasBeenCreated
        {
            get
            {
                return _eventTracker.EventPackHasBeenCreated;
            }
            set
            {
                _eventTracker.EventPackHasBeenCreated = value;
            }
        }
        public DateTime EventBoosterCreateTime
        {
            get
            {
                return _eventTracker.EventBoosterCreateTime;
            }
            set
            {
                _eventTracker.EventBoosterCreateTime = value;
            }
        }

        // Constants
        public const float MIN_PLAYER_LEVEL_FOR_EVENTS = 5.00f;

        // Private Variables
        private bool _waitingToInformEventCompleted;

        // Callback Dispatchers
        public NewEventStartedHandler OnNewEventStarted;
        public EventFinishedHandler OnEventFinished;
        public EventCurrencyModifiedHandler OnEventCurrencyModified;
        public EventStatusUpdatedHandler OnEventStatusUpdated;
        public int TargetEventCurrencyQuantity;

        // -------------------------------------------------------------------------------------------------- //

        #region Meat & Potatoes

        [Inject]
        void Initialize(TimeManager timeManager, StartableManager startableManager, DataManager dataManager, WorldManager worldManager, InventoryManager inventoryManager, ModalDialogueManager modalDialogueManager, AudioManager audioManager, LocalizationManager localizationManager, MenuManager menuManager, EventUIController igEventController, DeliveryController deliveryController)
        {
            _timeManager = timeManager;
            _dataManager = dataManager;
            _worldManager = worldManager;
            _modalDialogueManager = modalDialogueManager;
            _audioManager = audioManager;
            startableManager.RegisterForStartup(this);
            _eventTracker = worldManager.GetIGEventStatus();
            _localizationManager = localizationManager;
            _menuManager = menuManager;
            _igEventController = igEventController;
            _deliveryController = deliveryController;
            _deliveryController.OnRewardPanelClosed += HandlePlayerClaimedReward;
            inventoryManager.OnPlayerLevelUp += new InventoryManager.OnPlayerLevelUpHandler(HandlePlayerLeveledUp);
            // These are just to prevent nullreferences when the game starts.  They get overriden by whatever event is set to active in StartGame
            OnNewEventStarted += HandleNewEventStartedEmpty;
            OnEventFinished += HandleEventFinishedEmpty;
            OnEventCurrencyModified += HandleEventCurrencyModifiedEmpty;
            OnEventStatusUpdated += HandleEventStatusUpdatedEmpty;

            // Only display reward messages after the in-game events closed, which can happen when you skip through it.
            menuManager.AllMenusClosed += HandleAllMenusClosed;
        }

        // Empty event handlers so the above nullrefs don't occur, but there isn't unnecessary validation.
        public void HandleNewEventStartedEmpty(IGEventData IGEvent) { }
        public void HandleEventFinishedEmpty(IGEventData IGEvent) { }
        public void HandleEventCurrencyModifiedEmpty() { }
        public void HandleEventStatusUpdatedEmpty(bool isEventCurrentlyActive) { }

        public void GameStarted()
        {
            CalculateEventStatus();
        }

        public void HandlePlayerLeveledUp(float playerLevel)
        {
            CalculateEventStatus();
        }

        /// <summary>
        /// Recomputes EventIsActive from scratch; every path ends by raising OnEventStatusUpdated
        /// with the result.
        /// </summary>
        private void CalculateEventStatus()
        {
            EventIsActive = false;
            // Don't trigger events if the player's Tier isn't high enough.
            if (_worldManager.GetInventory().Level < MIN_PLAYER_LEVEL_FOR_EVENTS)
            {
                OnEventStatusUpdated(EventIsActive);
                return;
            }
            // First see if our current event still exists.
            if (_dataManager.InGameEventDB.ContainsID(_eventTracker.CurrentEventID))
            {
                ActiveIGEvent = _dataManager.InGameEventDB.GetByID(_eventTracker.CurrentEventID);
            }
            else
            {
                ActiveIGEvent = null;
            }
            // Runs before the active-event check, so NextIGEvent is refreshed even when the
            // current event stays active.
            DetermineNextEvent();
            if (ActiveIGEvent != null)
            {
                // Is the event still active? If so update and stop here.
                if (EventShouldBeActive(ActiveIGEvent))
                {
                    EventIsActive = true;
                    // Tier indices are zero-based, so the highest tier is the reward count minus
                    // one.
                    MaximumTier = ActiveIGEvent.TierRewards.Count - 1;
                    OnEventStatusUpdated(EventIsActive);
                    return;
                }
                // Otherwise it should be unloaded.
                else
                {
                    CleanupEvent();
                }
            }
            // Failing that, see if there's one that should currently be active.
            IList<IGEventData> validEvents = _dataManager.InGameEventDB.Items;
            // Every event whose window covers the current time is initialised in turn, and each
            // call resets the tracker, so the last matching event in the list ends up active.
            foreach (IGEventData eventData in validEvents)
            {
                DateTime Now = _timeManager.GetTime();
                if ((eventData.EventStartTime <= Now) && (eventData.GetEventEndTime() > Now))
                {
                    InitializeNewEvent(eventData);
                    continue;
                }
            }
            OnEventStatusUpdated(EventIsActive);
        }

        private void DetermineNextEvent()
        {
            IList<IGEventData> events = _dataManager.InGameEventDB.Items;
            DateTime Now = _timeManager.GetTime();
            // Events not yet ended, including one already under way, so the earliest start may lie
            // in the past; null when there are none.
            List<IGEventData> futureEvents = events.Where(i => i.GetEventEndTime() > Now).ToList();
            IGEventData closestEvent = futureEvents.FirstOrDefault(i => i.EventStartTime == futureEvents.Min(j => j.EventStartTime));
            NextIGEvent = closestEvent;
        }

        // For when an event is complete per the EventDuration series.  WARNING - if the player leaves a tab before the window closes the event might never
        // get marked as finished, which could cause erroneous downstream effects (such as an event with the same features getting recalcualted when it shouldn't)
        private void CleanupEvent()
        {
            Debug.Log("Cleaning up event.");
            EventIsActive = false;

            // Fire off whatever the current event's finished callback would be.
            OnEventFinished(ActiveIGEvent);

            switch (ActiveIGEvent.EventType)
            {
                case IGEventType.RegularEvent:
                    {
                        // The end-of-event popup is shown only when UnclaimedEventRewardsPaidOut
                        // is set; double events never show it.
                        if(UnclaimedEventRewardsPaidOut)
                        // Notify the player with a popup.
                        _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("EVENT_DIALOG_END_TITLE"), _localizationManager.GetString("EVENT_DIALOG_END_DESC"));
                        break;
                    }
                // In other words, a Double Event ends and there's nothing left to pay out.
                case IGEventType.DoubleFishEvent:
                case IGEventType.DoubleTokensEvent:
                case IGEventType.DoubleCurrencyEvent:
                default:
                    {
                        break;
                    }
            }


            UnclaimedEventRewardsPaidOut = false;
            ActiveIGEvent = null;
            // Clearing the stored ID stops CalculateEventStatus from matching this event again as
            // the current one.
            _eventTracker.CurrentEventID = "";
        }

        private void InitializeNewEvent(IGEventData eventData)
        {
            Debug.LogFormat("INITIALIZING EVENT: {0}", eventData.ID);
            EventIsActive = true;
            ActiveIGEvent = eventData;
            MaximumTier = eventData.TierRewards.Count - 1;
            // Replaces the tracker with a fresh one, so currency, completions, claimed tiers and
            // booster state start over for the new event.
            _eventTracker = _worldManager.ResetIGEventStatus();
            _eventTracker.CurrentEventID = ActiveIGEvent.ID;
            // Checks index 5, the sixth tier; an event with fewer than six rewards would fail
            // here.
            _eventTracker.PlayerAlreadyOwnedUniqueMaxTierReward = DoesPlayerAlreadyOwnReward(5);
            TargetEventCurrencyQuantity = eventData.TargetEventCurrencyQuantity;
            OnNewEventStarted(eventData);
        }

        public void AddEventCurrency(int amount)
        {
            CurrentEventCurrencyQuantity = CurrentEventCurrencyQuantity + amount;
            OnEventCurrencyModified();
        }

        // Called from DeliveryController when the player closes the reward panel, this informs the EventManager that its state may have changed 
        // (because the player can close the panel from any tab in the UI, not just the event tab)
        public void HandlePlayerClaimedReward()
        {
            // If this is called but the event isn't active, just exit out, nothing to do here.
            if (!EventIsActive)
            {
                return;
            }
            // A cycle is complete once the count of claimed indices equals the number of rewards;
            // this relies on each index being claimed once, since MarkRewardUnlocked does not
            // guard against duplicates.
            if (_eventTracker.RewardsClaimedIndices.Count == ActiveIGEvent.TierRewards.Count) // If they've gotten all of the rewards in the event, log it.
            {
                // Clearing the claimed indices makes every tier claimable again, with targets now
                // measured from the sum of all earlier cycles.
                _eventTracker.RewardsClaimedIndices.Clear();
                NumCompletions++;
                _waitingToInformEventCompleted = true;
                // The completion notice is shown at once if no menu is open or the event UI is
                // showing; otherwise it waits for AllMenusClosed.
                if (_menuManager.allMenusClosed || _igEventController.IsShowing)
                {
                    HandleAllMenusClosed();
                }
            }
        }

        // Returns the current tier reward that is not yet unlocked.  If someone skips multiple rewards in a go, we'll let them chain without the need to have the window open.
        public int IsAnyRewardAvailable()
        {
            for (int i = ActiveIGEvent.TierTargets.Count() - 1; i > -1; i--)
            {
                if (CanPlayerReceiveReward(i) && !HasPlayerUnlockedReward(i))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool CanPlayerReceiveReward(int rewardIndex)
        {
            return CurrentEventCurrencyQuantity >= SumOfTargets(rewardIndex, NumCompletions);
        }

        /// <summary>
        /// Cumulative currency needed to finish tier "tier" after "cycles" full passes: each
        /// earlier pass adds the sum of every tier target. With targets 10,30,50 and MaximumTier 2,
        /// SumOfTargets(1, 1) = (10+30+50) + (10+30) = 130.
        /// </summary>
        public int SumOfTargets(int tier, int cycles)
        {
            int result = 0;
            // Recurses once per completed cycle, so cost grows with NumCompletions; a negative
            // cycles value adds no earlier passes.
            if (cycles > 0)
            {
                result = result + SumOfTargets(MaximumTier, cycles-1);
            }
            // A tier of -1 adds nothing, which GetCurrentEventCurrencyRelatedToCurrentTier relies
            // on when the current tier is 0.
            for (int i = 0; i <= tier; i++)
            {
                result = result + ActiveIGEvent.TierTargets[i];
            }
            return result;
        }

        public int GetCurrentEventCurrencyRelatedToCurrentTier()
        {
            // Currency earned toward the current tier: the total minus everything spent on earlier
            // tiers and earlier cycles. With targets 10,30,50, no completions and 45 currency,
            // tier is 2 and the result is 45 - 40 = 5.
            return CurrentEventCurrencyQuantity - SumOfTargets(GetCurrentRewardTier() - 1, NumCompletions);
        }

        /// <summary>
        /// Walks tier targets from the start, subtracting each from the total currency and wrapping
        /// back to tier 0 once per completion. With targets 10,30,50, no completions and 45
        /// currency it gives tier 2; it never returns above MaximumTier.
        /// </summary>
        public int GetCurrentRewardTier()
        {
            int result = 0;
            int eventCurrency = CurrentEventCurrencyQuantity;
            int cycled = 0;
            // Ends when a target cannot be paid in full, or through the inner return once tiers
            // run past MaximumTier with no cycles left.
            while (eventCurrency >= 0)
            {
                if (result > MaximumTier)
                {
                    if (cycled >= NumCompletions)
                    {
                        return MaximumTier;
                    }
                    else
                    {
                        result = 0;
                        cycled++;
                    }
                }
                eventCurrency = eventCurrency - ActiveIGEvent.TierTargets[result];
                if (eventCurrency >= 0)
                {
                    result = result + 1;
                }
            }
            if (result <= MaximumTier)
            {
                return result;
            } else
            {
                return MaximumTier;
            }
        }

        /// <summary>
        /// Applies the earn-rate modifier as a reduction: with 100 SC and a modifier of 0.25 the
        /// result is 75, cut toward zero.
        /// </summary>
        public int GetMinimumEventCurrencyGainForSC(float amountOfSC)
        {
            float eventPenalty = (amountOfSC * -ActiveIGEvent.EventCurrencyEarnRateModifier);
            return (int)(amountOfSC + eventPenalty);
        }

        public int GetNextRewardTier()
        {
            int currentRewardTier = GetCurrentRewardTier();
            int maxTier = ActiveIGEvent.TierRewards.Count() - 1;
            if (currentRewardTier < maxTier)
            {
                return currentRewardTier + 1;
            }
            return maxTier;
        }

        public int GetCurrencyRequiredForRewardTier(int tierIndex)
        {
            return ActiveIGEvent.TierTargets[tierIndex];
        }

        /// <summary>
        /// Fraction of the current tier's target already earned; 5 of a 50 target gives 0.1. The
        /// divisor is float so the result is not cut to zero by integer division.
        /// </summary>
        public float GetCurrentTierProgress()
        {
            int tier = GetCurrentRewardTier();
            float target = ActiveIGEvent.TierTargets[tier];
            return (GetCurrentEventCurrencyRelatedToCurrentTier() / target);
        }

        public bool HasPlayerUnlockedReward(int rewardIndex)
        {
            return _eventTracker.RewardsClaimedIndices.Contains(rewardIndex);
        }

        public void MarkRewardUnlocked(int rewardIndex)
        {
            _eventTracker.RewardsClaimedIndices.Add(rewardIndex);
        }

        public bool DoesPlayerAlreadyOwnReward(int tier)
        {
            // First check the event itself, if it has a catagory that contains its internal ID, we can check that.
            string rewardString = ActiveIGEvent.TierRewards[tier];
            if (rewardString != null)
            {
                // The category is the text before the first underscore, so "CAT_X" gives "CAT";
                // only cats are checked for ownership.
                string rewardCatagory = rewardString.Split('_')[0];
                if (rewardCatagory == "CAT")
                {
                    return _worldManager.HasPlayerUnlockedCat(rewardString);
                }
            }
            return false;
        }

        public bool PlayerAlreadyOwnedT6Reward()
        {
            return _eventTracker.PlayerAlreadyOwnedUniqueMaxTierReward;
        }

        /// <summary>
        /// After a first completion, furniture and cat rewards are swapped for the replacement
        /// reward, so the unique items are given only once.
        /// </summary>
        public string DetermineProperRewardString(string candidateRewardString)
        {
            string catagory = candidateRewardString.Split('_')[0];
            string substitute = ActiveIGEvent.ReplacementReward;
            string secondarySubstitute = ActiveIGEvent.SecondaryReplacementReward;
            bool isCompleted = NumCompletions > 0;
            switch (catagory)
            {
                case "FURN":
                    // Before the event is completed the player gets the furniture piece itself.
                    if (!isCompleted)
                    {
                        return candidateRewardString;
                    }
                    else
                    {
                        return substitute;
                    }
                // There are two pieces of logic to determine what cat gets used as a final reward:
                case "CAT":
                    // One, if the player has completed the event, the replacement reward is used.
                    if (isCompleted)
                    {
                        return substitute;
                    }
                    // Two, if the player already owned the otherwise-earned cat, the secondary replacement is used.
                    else if (PlayerAlreadyOwnedT6Reward())
                    {
                        return secondarySubstitute;
                    }
                    else
                    {
                        return candidateRewardString;
                    }
                default:
                    return candidateRewardString;
            }
        }

        /// <summary>
        /// Unlike DetermineProperRewardString, completions are ignored here, so the displayed
        /// reward stays the original item unless the cat was already owned.
        /// </summary>
        public string GetHighlightedReward(string candidateRewardString)
        {
            string catagory = candidateRewardString.Split('_')[0];
            string substitute = ActiveIGEvent.SecondaryReplacementReward;
            switch (catagory)
            {
                // Highlight the actual rewards in the end time, not our replacement final ones
                case "FURN":
                    return candidateRewardString;
                case "CAT":
                    if(!PlayerAlreadyOwnedT6Reward())
                    {
                        return candidateRewardString;
                    }
                    else
                    {
                        return substitute;
                    }
                default:
                    return candidateRewardString;
            }
        }

        public TimeSpan GetTimeLeftForCurrentEvent()
        {
            if (!EventIsActive)
            {
                return TimeSpan.Zero;
            }
            return ActiveIGEvent.GetEventEndTime() - _timeManager.GetTime();
        }

        public TimeSpan GetTimeUntilEvent(IGEventData igEvent)
        {
            return igEvent.EventStartTime - _timeManager.GetTime();
        }

        public bool EventShouldBeActive(IGEventData eventData)
        {
            DateTime Now = _timeManager.GetTime();
            return ((Now >= eventData.EventStartTime) && (Now < eventData.GetEventEndTime()));
        }

        /// <summary>
        /// Multipliers apply only during an active event; other currencies and inactive events get
        /// 1.0.
        /// </summary>
        public float GetModifierForCurrency(Currency currencyType)
        {
            float modifier = 1.00f;
            // If there is no active event, everything returns 1.0, regardless of the currency type
            if (EventIsActive)
            {
                switch (currencyType)
                {
                    case Currency.Tokens:
                        {
                            if ((ActiveIGEvent.EventType == IGEventType.DoubleCurrencyEvent) || (ActiveIGEvent.EventType == IGEventType.DoubleTokensEvent))
                            {
                                modifier = 2.0f;
                            }
                            break;
                        }
                    case Currency.SC:
                        {
                            if ((ActiveIGEvent.EventType == IGEventType.DoubleCurrencyEvent) || (ActiveIGEvent.EventType == IGEventType.DoubleFishEvent))
                            {
                                modifier = 2.0f;
                            }
                            break;
                        }
                    case Currency.EventCurrency:
                        {
                            if (EventIsActive && (_worldManager.GetIGEventStatus().EventBoosterActive))
                            {
                                // With a booster boost of 0.5 the multiplier is 1.5.
                                modifier = 1.0f + 1.0f * _dataManager.MiscConfigData.EventBoosterBoost;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return modifier;
        }

        /// <summary>
        /// DoubleCurrencyEvent has no matching state and falls through to NoEvent.
        /// </summary>
        public IGEventState GetEventState()
        {
            if (EventIsActive)
            {
                switch (ActiveIGEvent.EventType)
                {
                    case IGEventType.RegularEvent:
                        return IGEventState.DefaultEvent;
                    case IGEventType.DoubleTokensEvent:
                        return IGEventState.DoubleTokenEvent;
                    case IGEventType.DoubleFishEvent:
                        return IGEventState.DoubleFishEvent;
                }
            }
            return IGEventState.NoEvent;
        }

        public void HandleAllMenusClosed()
        {
            if(_waitingToInformEventCompleted)
            {
                _waitingToInformEventCompleted = false;
                _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("EVENT_DIALOG_WIN_TITLE"), _localizationManager.GetString("EVENT_DIALOG_WIN_DESC"));
                _audioManager.PlaySFX(AudioEvent.UpgradeCat);
            }
        }

        #endregion

        #region Tick
        /// <summary>
        /// When inactive or below the level gate, the only work is waiting for the next event's
        /// start time, then recomputing status.
        /// </summary>
        public void Tick() // Update loop
        {
            // Called every active frame, aka *always*.
            if (EventIsActive && _worldManager.GetInventory().Level >= MIN_PLAYER_LEVEL_FOR_EVENTS)
            {
                // Cleanup runs on the first frame at or after the end time, once EventIsActive is
                // cleared.
                if (GetTimeLeftForCurrentEvent() <= TimeSpan.Zero)
                {
                    CleanupEvent();
                }
            } else
            {
                if(NextIGEvent != null)
                {
                    if(_timeManager.GetTime() >= NextIGEvent.EventStartTime)
                    {
                        CalculateEventStatus();
                    }
                }
            }
        }
        #endregion

        #region Booster related functions

        // This will be the determining factor of when the event booster is unlocked.  For now this is a plain calculation based on
        // a configured percentage of the event duration.
        public bool ShouldShowEventBoosterPack()
        {
            if (EventIsActive && (ActiveIGEvent.EventType == IGEventType.RegularEvent))
            {
                // EventDuration is treated as seconds; with 259200 and a percentage of 0.25 the
                // pack is offered for the first 18 hours.
                TimeSpan boosterTimeLimit = TimeSpan.FromSeconds(ActiveIGEvent.EventDuration * _dataManager.MiscConfigData.EventBoosterPackTimePercent);
                if (_timeManager.GetTime() - ActiveIGEvent.EventStartTime < boosterTimeLimit)
                {
                    // After the pack is created, it stays visible for one day from its creation
                    // time, still within the time limit.
                    if (!EventPackHasBeenCreated || _timeManager.GetTime() - EventBoosterCreateTime <= TimeSpan.FromDays(1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The panel also stays visible while the booster is active, even after the pack offer
        /// window has closed.
        /// </summary>
        public bool ShouldShowEventBoosterPanel()
        {
            if (ShouldShowEventBoosterPack() || _worldManager.GetIGEventStatus().EventBoosterActive)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region DEBUG ONLY OFF SWITCH

        // NOTE: This is a *DEBUG ONLY* segment.  This isn't needed to actually run the feature but is helpful to show how the feature works.
        public void StartFakeDebugEvent()
        {
            UnityEngine.Debug.LogWarning("Starting fake event! This should never be printed in a live build!");
            // CleanupEvent reads ActiveIGEvent, so this assumes an event is already active.
            CleanupEvent();
            IGEventData myEvent = new IGEventData();
            myEvent.ID = "EVENT_001";
            myEvent.EventType = IGEventType.RegularEvent;
            myEvent.EventTitle = "EVENT_NAME_LEAF";
            myEvent.EventSubtitle = "EVENT_SUBTITLE_LEAF";
            myEvent.EventDescription = "EVENT_DESC_LEAF";
            myEvent.EventCurrencyName = "EVENT_CURRENCY_LEAF";
            myEvent.EventImagePath = "EventItem_FallenLeaf";
            myEvent.EventStartTimeProxy = _timeManager.GetUnixTime();
            myEvent.EventStartTime = _timeManager.GetTime();
            // 259200 seconds is three days.
            myEvent.EventDuration = 259200;
            myEvent.Tier1Target = 10;
            myEvent.Tier2Target = 30;
            myEvent.Tier3Target = 50;
            myEvent.Tier4Target = 100;
            myEvent.Tier5Target = 110;
            myEvent.Tier6Target = 115;
            myEvent.Tier1Reward = "BASK_DA1";
            myEvent.Tier2Reward = "BASK_DB1";
            myEvent.Tier3Reward = "BASK_DC1";
            myEvent.Tier4Reward = "FURN_052";
            myEvent.Tier5Reward = "BASK_DD1";
            myEvent.Tier6Reward = "FURN_061";
            myEvent.EventCurrencyEarnRateModifier = 0f;
            myEvent.ReplacementReward = "BASK_DD1";
            myEvent.PrimaryColourProxy = "#d77432";
            myEvent.SecondaryColourProxy = "#c14c19";
            InitializeNewEvent(myEvent);
        }
        #endregion
    }
}
