/*
 * Keeps up to three active goals in fixed slots, plus one all-complete goal that counts how many
 * of those goals are rewarded, and advances their progress from tracked game events. Setup clears
 * the slots and calls GetNewGoals. GetNewGoals reloads goals from the world, retires outdated or
 * forced ones, and asks the goal creator for replacements, passing the types already in use as
 * exclusions. ManageGoals routes each tracked event to a trigger that bumps matching slots and
 * refreshes the notification. GiveReward then marks completed goals and swaps out a solo goal at
 * once. Solo goals also drive the tutorial container and end GetNewGoals early, and event-state
 * changes can swap the all-complete goal's reward while keeping its progress.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Goal;
using CatCafe.UI.Goal;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using CatCafe.UIControllers;
using Newtonsoft.Json;
using Talbefen.Extensions;

namespace CatCafe.Managers
{
    public class GoalManager
    {
        /// <summary>
        /// The goal that IncrementAllGoalsComplete advances by one each time a normal, non-solo
        /// goal is rewarded. It is null until GetNewGoals runs. It is replaced whenever a normal
        /// goal is retired or the in-game event state rules out its reward type.
        /// </summary>
        public GoalInstance AllCompleteGoalInstance;

        /// <summary>
        /// Triggers walk these slots in index order, and most of them stop at the first null slot,
        /// so a gap hides later goals from progress. When GetNewGoals keeps a world goal, slot i
        /// holds the i-th non-all-complete goal the world manager returned.
        /// </summary>
        public GoalInstance[] _goalInstances = new GoalInstance[3];

        private WorldManager _worldManager;
        private GoalCreator _goalCreator;
        private StatisticsManager _statsManager;
        private DataManager _dataManager;
        private TutorialUIController _tutorialController;
        private TutorialUIContainer _tutorialContainer;
        private GoalNotificationContainer _goalNotification;
        private ToDoButtonDisplay _toDoButton;
        private TimeManager _timeManager;
        private IGEventManager _igEventManager;

        public delegate void OnGoalRemovedHandler();
        /// <summary>
        /// Raised at the end of a full GetNewGoals pass and after a solo goal is swapped out in
        /// GiveReward.
        /// </summary>
        public event OnGoalRemovedHandler OnGoalRemoved;

        public delegate void OnGoalsUpdatedHandler();
        /// <summary>
        /// Raised after progress, a reward, a refill or an all-complete swap, so views can redraw.
        /// </summary>
        public event OnGoalsUpdatedHandler OnGoalsUpdated;

        #region events

        /// <summary>
        /// Called by Zenject. The event-state subscription made here expects
        /// AllCompleteGoalInstance to exist by the time the first status change arrives, because
        /// the handler reads it without a null check.
        /// </summary>
        [Inject]
        public void Initialise(
            WorldManager worldManager, GoalCreator goalCreator, StatisticsManager statsManager, 
            DataManager dataManager, TutorialUIController tutorialController, TutorialUIContainer tutorialContainer, 
            GoalNotificationContainer goalNotification, ToDoButtonDisplay toDoButton, TimeManager timeManager, IGEventManager igEventManager)
        {
            _worldManager = worldManager;
            _goalCreator = goalCreator;
            _statsManager = statsManager;
            _dataManager = dataManager;
            _tutorialController = tutorialController;
            _tutorialContainer = tutorialContainer;
            _goalNotification = goalNotification;
            _toDoButton = toDoButton;
            _timeManager = timeManager;
            _igEventManager = igEventManager;

            _igEventManager.OnEventStatusUpdated += HandleEventStatusUpdated;
        }
        #endregion
        #region public methods
        /// <summary>
        /// On the first run only, every goal item ID in the goal data is recorded in the
        /// inventory's BurntInGoalIDs, and the flag is cleared so the copy happens once per
        /// inventory.
        /// </summary>
        public void Setup()
        {
            InventoryInstance inventory = _worldManager.GetInventory();
            if (inventory.firstTimeGoalSetup)
            {
                var goalItems = _dataManager.GoalItemsDB.Items.ToArray();
                foreach (var item in goalItems)
                {
                    inventory.BurntInGoalIDs.Add(item.ID);
                }
                inventory.firstTimeGoalSetup = false;
            }

            // before we retrieve goals set local goal instances to null to prevent conflicts (i.e. duplicates)
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                _goalInstances[i] = null;
            }
            GetNewGoals();
        }
        /// <summary>
        /// Returns true when any non-all-complete, non-solo world goal was created on an earlier
        /// local calendar day than now. Only dates are compared, so a goal made at 23:59 counts as
        /// outdated a minute later. Solo goals never cause a reset.
        /// </summary>
        public bool CheckGoalsDailyReset()
        {
            List<GoalInstance> normalGoals = _worldManager.GetAllGoals().Where(i => i.Type != GoalType.AllComplete).ToList();
            for (int i = 0; i < normalGoals.Count(); i++)
            {
                if (normalGoals[i].DayCreated.Date < _timeManager.GetLocalisedTime().Date && normalGoals[i].SoloGoal == false)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes the all-complete goal from the world and clears the field; does nothing when it
        /// is already null.
        /// </summary>
        private void RemoveAllCompleteGoal()
        {
            if (AllCompleteGoalInstance != null)
            {
                _worldManager.RemoveGoal(AllCompleteGoalInstance);
                AllCompleteGoalInstance = null;
            }
        }
        /// <summary>
        /// Rebuilds the slots in two passes. The first pass walks world goals by index and either
        /// retires a goal or keeps it in the same slot, adding its type to the exclusions and its
        /// event to stats tracking. The second pass fills each empty slot from the goal creator. A
        /// solo goal found in either pass is handed to the tutorial, and the method returns without
        /// raising its events.
        /// </summary>
        public void GetNewGoals(bool forceNew = false)
        {
            List<GoalInstance> normalGoals = _worldManager.GetAllGoals().Where(i => i.Type != GoalType.AllComplete).ToList();
            // FirstOrDefault leaves this null when the world has no all-complete goal, so the next
            // call creates one.
            AllCompleteGoalInstance = _worldManager.GetAllGoals().Where(i => i.Type == GoalType.AllComplete).FirstOrDefault();
            GetNewAllGoalsComplete();
            // create goal instances if need be
            List<GoalType> excludedGoalTypes = new List<GoalType>();
            // AllComplete is an exclusion from the start, and each type placed later in either
            // pass is added after it.
            excludedGoalTypes.Add(GoalType.AllComplete);
            // CheckGoalsDailyReset is re-run on each pass against the world's current goals, so it
            // stays true only while an outdated goal remains. With world goals ordered [fresh,
            // fresh, old], all three are retired; with [old, fresh, fresh], only the first is.
            // forceNew only applies to slots that already hold a goal.
            for (int i = 0; i < normalGoals.Count; i++)
            {
                // World goals past the third have no slot and are left untouched.
                if (i >= _goalInstances.Length)
                {
                    continue;
                }
                // check if goals are outdated or if they need to be forcibly replaced
                if ((CheckGoalsDailyReset() || ((_goalInstances[i] != null && _goalInstances[i].Type != GoalType.AllComplete) & forceNew)))
                {
                    // give unclaimed goals their rewards and remove them from the world
                    GiveReward(normalGoals[i]);

                    // Each retired goal replaces the all-complete goal with a fresh instance, so
                    // its count starts again.
                    RemoveAllCompleteGoal();
                    GetNewAllGoalsComplete();

                    // remove tracked events from goals
                    _statsManager.RemoveTrackedEventToGoalTracking(normalGoals[i].EventType);

                    // Once the goal is removed from the world, later CheckGoalsDailyReset calls in
                    // this loop no longer see it.
                    _worldManager.RemoveGoal(normalGoals[i]);

                    // clear local existing goals ready for new goals
                    _goalInstances[i] = null;

                    // simulate a click so that the attention bubble disappears
                    _toDoButton.FirstTimeClicked = true;
                }
                else
                {
                    // The kept goal stays in the slot matching its world position.
                    _goalInstances[i] = normalGoals[i];
                    excludedGoalTypes.Add(_goalInstances[i].Type);

                    // assign correct trackers ready for goal assignment
                    _statsManager.AddTrackedEventToGoalTracking(_goalInstances[i].EventType);

                    // if we are a tutorial goal, we need to update this right away and only return and come back to us
                    if(normalGoals[i].SoloGoal)
                    {
                        _tutorialContainer.SetGoalInstance(normalGoals[i]);

                        if (!_tutorialContainer.gameObject.activeSelf)
                        {
                            _tutorialController.ShowMenu();
                        }
                        // Returning here skips the refill pass and both events, leaving later
                        // slots as they were.
                        return;
                    }
                }
            }

            // if we haven't found enough active normal goals create new ones
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                // Each new type joins the exclusions before the next empty slot is filled.
                if (_goalInstances[i] == null)
                {
                    _goalInstances[i] = _goalCreator.GetNewGoal(excludedGoalTypes.ToArray());
                    excludedGoalTypes.Add(_goalInstances[i].Type);

                    // assign correct trackers ready for goal assignment
                    _statsManager.AddTrackedEventToGoalTracking(_goalInstances[i].EventType);

                    // if we are a tutorial goal, we need to update this right away and only return and come back to us
                    if (_goalInstances[i].SoloGoal)
                    {
                        _tutorialContainer.SetGoalInstance(_goalInstances[i]);
                        // A brand-new solo goal gets feedback and a reward check only when the
                        // tutorial container was hidden. GiveReward does nothing unless the goal's
                        // currentAmount already meets Amount.
                        if (!_tutorialContainer.gameObject.activeSelf)
                        {
                            _tutorialController.ShowMenu();
                            _tutorialContainer.PlayFeedback(_goalInstances[i]);
                            GiveReward(_goalInstances[i]);
                        }
                        return;
                    }
                }
            }
            // Reached only when no solo goal ended the rebuild early.
            OnGoalRemoved?.Invoke();
            OnGoalsUpdated?.Invoke();
        }

        /// <summary>
        /// Creates an all-complete goal only when none exists, so an existing one keeps its
        /// progress.
        /// </summary>
        private void GetNewAllGoalsComplete()
        {
            if (AllCompleteGoalInstance == null)
            {
                AllCompleteGoalInstance = GetNewAllCompleteGoal();
            }
        }

        private void IncrementAllGoalsComplete(int amount)
        {
            if (AllCompleteGoalInstance != null)
            {
                AllCompleteGoalInstance.currentAmount += amount;
            }
        }

        /// <summary>
        /// Listen for events to TrackEvents class and begin designated goal trackers
        /// </summary>
        /// <param name="trackedEvent"></param>
        public void ManageGoals(TrackedEvent trackedEvent, Dictionary<string, string> data)
        {
            // Several events share a trigger. All four earn events go to OnEarnGoalTrigger, which
            // tells them apart by the EarnType entry, and AdoptCat reuses the cat level-up
            // trigger. An event with no case skips straight to the steps below.
            switch (trackedEvent)
            {
                case TrackedEvent.CustomerInteraction:
                    OnAssignGoalTrigger(data);
                    break;
                case TrackedEvent.CatLevelUp:
                    OnCatLeveledUpGoalTrigger(data);
                    break;
                case TrackedEvent.Minigame:
                    OnMinigameGoalTrigger(data);
                    break;
                case TrackedEvent.EarnFurnitureToken:
                    OnEarnGoalTrigger(data);
                    break;
                case TrackedEvent.EarnSC:
                    OnEarnGoalTrigger(data);
                    break;
                case TrackedEvent.EarnHeart:
                    OnEarnGoalTrigger(data);
                    break;
                case TrackedEvent.EarnHC:
                    OnEarnGoalTrigger(data);
                    break;
                case TrackedEvent.TakeSnapshot:
                    OnSnapshotTakenGoalTrigger(data);
                    break;
                case TrackedEvent.BasketOpened:
                    OnBasketOpenedGoalTrigger(data);
                    break;
                case TrackedEvent.BasketEarned:
                    OnBasketEarnedGoalTrigger(data);
                    break;
                case TrackedEvent.BioOpened:
                    OnBiosOpenedGoalTrigger(data);
                    break;
                case TrackedEvent.StartBasket:
                    OnBasketStartedGoalTrigger(data);
                    break;
                case TrackedEvent.TapCollectable:
                    OnTapCollectableGoalTrigger(data);
                    break;
                case TrackedEvent.CheckHeartsPanel:
                    OnCheckHeartsPanelGoalTrigger(data);
                    break;
                case TrackedEvent.PlayerLevelUp:
                    OnPlayerLevelUpGoalTrigger(data);
                    break;
                case TrackedEvent.AcquireFurniture:
                    OnBuyFurnitureGoalTrigger(data);
                    break;
                case TrackedEvent.AdoptCat:
                    OnCatLeveledUpGoalTrigger(data);
                    break;
                case TrackedEvent.PlaceFurniture:
                    OnPlaceFurnitureGoalTrigger(data);
                    break;
            }

            // update tutorial goal
            if (_goalInstances[0].SoloGoal)
            {
                // Only slot 0 is checked for a solo goal, and it must be non-null here. GiveReward
                // swaps the goal out only if its progress is complete.
                _tutorialContainer.PlayFeedback(_goalInstances[0]);
                GiveReward(_goalInstances[0]);
            }

            OnGoalsUpdated?.Invoke();
            // The badge lights while any slot is complete but not yet rewarded.
            _toDoButton.SetButtonAlertStatus(CheckGoalsReady());
        }

        /// <summary>
        /// True when any non-null slot has currentAmount at or above Amount and RewardGiven still
        /// false. The all-complete goal is not checked.
        /// </summary>
        private bool CheckGoalsReady()
        {
            foreach (var goal in _goalInstances)
            {
                if(goal != null && goal.currentAmount >= goal.Amount && !goal.RewardGiven)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnGoalCollectedHandler()
        {
        }
        #endregion
        
        #region - goal progress triggers

        /// <summary>
        /// Acts only on a non-null, unrewarded goal that has met Amount. RewardGiven is set first,
        /// so later calls for the same goal, from ManageGoals or GetNewGoals, do nothing. Returns
        /// the same goal, or, for a solo goal, whatever occupies its old slot after the refill,
        /// which may be another solo goal. The alert badge is refreshed on every call.
        /// </summary>
        public GoalInstance GiveReward(GoalInstance goalInstance)
        {
            // check to see if the goal on board isnt null, and if the current goal has no reward
            // If the current goal has no reward, evaluate if current goal has been completed
            // if current loal has been completed, update flag, update view and celebrate.

            GoalInstance newGoalInstance = goalInstance;

            if (goalInstance != null && !goalInstance.RewardGiven && goalInstance.currentAmount >= goalInstance.Amount)
            {
                goalInstance.RewardGiven = true;

                // make sure all complete gets the update
                if (goalInstance.Type != GoalType.AllComplete && !goalInstance.SoloGoal)
                {
                    // Only normal, non-solo goals count towards the all-complete goal.
                    IncrementAllGoalsComplete(1);
                }

                // give and remove goal if solo
                if (goalInstance.SoloGoal)
                {
                    // remove from tutorial goal and play feedback
                    _tutorialContainer.SetGoalInstance(null);
                    _tutorialContainer.PlayFeedback(goalInstance);
                    _worldManager.RemoveGoal(goalInstance);

                    // The slot is cleared before GetNewGoals runs so the refill pass sees it
                    // empty. The solo goal has already left the world, so the rebuild does not
                    // bring it back.
                    int removedIndex = RemoveGoal(goalInstance);
                    GetNewGoals();

                    // If RemoveGoal found no match it returned 0, so this reads slot 0.
                    newGoalInstance = _goalInstances[removedIndex];

                    // request new goal after the base level goal has been reached
                    OnGoalRemoved?.Invoke();
                }

                OnGoalsUpdated?.Invoke();

                var eventInfo = GetEventInfo(goalInstance);
                // Reports GoalComplete with the fields built by GetEventInfo.
                _statsManager.SendEvent(TrackedEvent.GoalComplete, eventInfo);
            }

            _toDoButton.SetButtonAlertStatus(CheckGoalsReady());
            return newGoalInstance;
        }

        /// <summary>
        /// Matches ItemID against the three slots only. World goals past the third and the
        /// all-complete goal are not checked.
        /// </summary>
        public bool IsGoalActive(string goalID)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] != null && _goalInstances[i].ItemID == goalID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a solo goal with ItemID "G7", this yields goalId = "G7" and SpecialEventName =
        /// "goalId_G7"; other goals carry only goalId.
        /// </summary>
        private Dictionary<string, string> GetEventInfo(GoalInstance goalInstance)
        {
            var eventInfo = new Dictionary<string, string>();
            eventInfo.Add("goalId", goalInstance.ItemID);

            if (goalInstance.SoloGoal)
            {
                eventInfo.Add("SpecialEventName", "goalId_" + goalInstance.ItemID);
            }

            return eventInfo;
        }
        /// <summary>
        /// Sets the local goalInstance[i] to null and then returns the index where found
        /// </summary>
        /// <param name="goalInstance"></param>
        /// <returns></returns>
        private int RemoveGoal(GoalInstance goalInstance)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] != null && goalInstance.ItemID == _goalInstances[i].ItemID)
                {
                    // clear goal ready for new goal
                    _goalInstances[i] = null;

                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Walks the slots in order and stops at the first empty one. Assign goals count every
        /// interaction. AssignCat and AssignTrait count only when data's CatID or CatTrait string
        /// matches, so data must carry the key for whichever of those types is active.
        /// TriggerAnimation receives the progress ratio after and before the step.
        /// </summary>
        private void OnAssignGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }

                switch (_goalInstances[i].Type)
                {
                    case GoalType.Assign:
                        _goalInstances[i].currentAmount+= 1;
                        _goalNotification.SetGoalInstance(_goalInstances[i]);
                        _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                        break;
                    case GoalType.AssignCat:
                        if (data["CatID"] == _goalInstances[i].CatID)
                        {
                            _goalInstances[i].currentAmount+=1;
                            _goalNotification.SetGoalInstance(_goalInstances[i]);
                            _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                        }
                        break;
                    case GoalType.AssignTrait:
                        if (data["CatTrait"] == _goalInstances[i].Trait.ToString())
                        {
                            _goalInstances[i].currentAmount++;
                            _goalNotification.SetGoalInstance(_goalInstances[i]);
                            _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The MinigameType lookup runs for every non-null slot before the type check, so data must
        /// always contain that key. The goal's Minigame name must equal it.
        /// </summary>
        private void OnMinigameGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }

                if (_goalInstances[i].Minigame.ToString() == data["MinigameType"] && _goalInstances[i].Type == GoalType.Minigame)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// The non-positive Amount check runs on the first slot and stops before any slot changes.
        /// Amount goes through int.Parse, so it must be an integer string. For Amount "5", a goal
        /// at 3 of 10 moves to 8, and the animation gets 8/10 and 3/10.
        /// </summary>
        private void OnEarnGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }

                if (int.Parse(data["Amount"]) <= 0)
                {
                    return;
                }

                if (_goalInstances[i].CollectType.ToString() == data["EarnType"] && _goalInstances[i].Type == GoalType.Earn)
                {
                    // if its a solo goal and a cat related goal, copy the cat hearts over
                    if (_goalInstances[i].SoloGoal && _goalInstances[i].CatID != "")
                    {
                        CatInstance catInstance = _worldManager.GetCatForItemID(_goalInstances[i].CatID);
                        if (catInstance != null)
                        {
                            _goalInstances[i].currentAmount = catInstance.TotalHeartsEarned;
                        }
                    }
                    else
                    {
                        _goalInstances[i].currentAmount += int.Parse(data["Amount"]);
                    }
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - int.Parse(data["Amount"])) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// Every call advances both LevelUpCats and AdoptCat goals by one, whether it came from
        /// CatLevelUp or AdoptCat. data is not read.
        /// </summary>
        private void OnCatLeveledUpGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if ((_goalInstances[i].Type == GoalType.LevelUpCats) || _goalInstances[i].Type == GoalType.AdoptCat)
                {
                    _goalInstances[i].currentAmount+=1;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// Each customer name counts once per goal, because names are stored on the goal itself.
        /// The CustomerName lookup runs for every non-null slot, so data must contain it.
        /// </summary>
        private void OnBiosOpenedGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (!_goalInstances[i].customerBioNamesUsed.Contains(data["CustomerName"]) && _goalInstances[i].Type == GoalType.CheckBio)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);

                    // save in list of customers that have been checked for the goal
                    _goalInstances[i].customerBioNamesUsed.Add(data["CustomerName"]);
                }
            }
        }
        

        /// <summary>
        /// One step per opened basket for OpenBaskets goals; data is not read.
        /// </summary>
        private void OnBasketOpenedGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.OpenBaskets)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// One step per earned basket for EarnBasket goals; data is not read.
        /// </summary>
        private void OnBasketEarnedGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.EarnBasket)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// One step per started basket for StartBasket goals; data is not read.
        /// </summary>
        private void OnBasketStartedGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.StartBasket)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// Counts only when data's Currency string equals the goal's CollectType name.
        /// </summary>
        private void OnTapCollectableGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.TapCollectable && data["Currency"] == _goalInstances[i].CollectType.ToString())
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// One step per view of the hearts panel for CheckHeartsPanel goals.
        /// </summary>
        private void OnCheckHeartsPanelGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.CheckHeartsPanel)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// One step per player level gained for LevelUpPlayer goals.
        /// </summary>
        private void OnPlayerLevelUpGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.LevelUpPlayer)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// One step per acquired furniture item for BuyFurniture goals.
        /// </summary>
        private void OnBuyFurnitureGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.BuyFurniture)
                {
                    _goalInstances[i].currentAmount++;
                    _goalNotification.SetGoalInstance(_goalInstances[i]);
                    _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                }
            }
        }

        /// <summary>
        /// Counts when the goal has no filter, when the event carries no VarString, or when both
        /// match. A goal whose VarString is "" counts every placement.
        /// </summary>
        private void OnPlaceFurnitureGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                if (_goalInstances[i] == null)
                {
                    return;
                }
                if (_goalInstances[i].Type == GoalType.PlaceFurniture)
                {
                    if (_goalInstances[i].VarString == "" || !data.ContainsKey("VarString") || data["VarString"] == null || _goalInstances[i].VarString == data["VarString"])
                    {
                        _goalInstances[i].currentAmount++;
                        _goalNotification.SetGoalInstance(_goalInstances[i]);
                        _goalNotification.TriggerAnimation(_goalInstances[i].currentAmount / _goalInstances[i].Amount, (_goalInstances[i].currentAmount - 1) / _goalInstances[i].Amount);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other triggers, this skips empty slots with continue instead of stopping.
        /// When FULL_CAFE_STATUS is present, only objectives requiring a full cafe count.
        /// Otherwise, every value in data is deserialized as a SnapshotContentInstance, whatever
        /// its key, and the set goes to AttemptContentMatch.
        /// </summary>
        private void OnSnapshotTakenGoalTrigger(Dictionary<string, string> data)
        {
            for (int i = 0; i < _goalInstances.Length; i++)
            {
                GoalInstance goalInstance = _goalInstances[i];
                if (goalInstance == null)
                {
                    continue;
                }

                if (goalInstance.Type == GoalType.Photo)
                {
                    var snapshotObjective = goalInstance.SnapshotObjectiveInstance;
                    if (data.ContainsKey("FULL_CAFE_STATUS"))
                    {
                        if (snapshotObjective.RequiresFullCafe)
                        {
                            goalInstance.currentAmount++;
                            _goalNotification.SetGoalInstance(goalInstance);
                            _goalNotification.TriggerAnimation(goalInstance.currentAmount / goalInstance.Amount, (goalInstance.currentAmount - 1) / goalInstance.Amount);
                        }
                    }
                    else
                    {
                        // deserialize snapshot
                        var snapshotContent = new List<SnapshotContentInstance>();
                        // The content list is rebuilt from data for each Photo goal.
                        var snapshotContentValues = data.ToList();

                        foreach (var jsonObject in snapshotContentValues)
                        {
                            snapshotContent.Add(JsonConvert.DeserializeObject<SnapshotContentInstance>(jsonObject.Value));
                        }

                        if (snapshotObjective.AttemptContentMatch(snapshotContent))
                        {
                            goalInstance.currentAmount++;
                            _goalNotification.SetGoalInstance(goalInstance);
                            _goalNotification.TriggerAnimation(goalInstance.currentAmount / goalInstance.Amount, (goalInstance.currentAmount - 1) / goalInstance.Amount);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Lists the reward types an all-complete goal may offer under each event state. Lookups
        /// use the indexer, so any state GetEventState returns needs an entry, or a
        /// KeyNotFoundException is thrown.
        /// </summary>
        private static readonly Dictionary<IGEventState, List<string>> AvailableRewardsForEventStatus = new Dictionary<IGEventState, List<string>>()
        {
            { IGEventState.NoEvent, new List<string>(){ "SC", "FC", "HC" } },
            { IGEventState.DefaultEvent, new List<string>(){ "EC" } },
            { IGEventState.DoubleFishEvent, new List<string>(){ "SC" } },
            { IGEventState.DoubleTokenEvent, new List<string>(){ "Tokens" } },
        };
        /// <summary>
        /// Ignores eventIsActive and reads the state from the event manager instead. A rewarded
        /// all-complete goal is left alone. Otherwise a disallowed reward is swapped for a new
        /// goal, with currentAmount copied over, after the old goal is removed from the world.
        /// </summary>
        private void HandleEventStatusUpdated(bool eventIsActive)
        {
            if (AllCompleteGoalInstance.RewardGiven)
            {
                return;
            }
            if (ShouldUpdateAllCompleteReward())
            {
                var currentAmount = AllCompleteGoalInstance.currentAmount;
                _worldManager.RemoveGoal(AllCompleteGoalInstance);
                AllCompleteGoalInstance = GetNewAllCompleteGoal();
                AllCompleteGoalInstance.currentAmount = currentAmount;
                OnGoalsUpdated?.Invoke();
            }
        }

        private GoalInstance GetNewAllCompleteGoal()
        {
            // Compares each item's whole RewardType against the current state's list and picks one
            // match with RandomItem. A null pick falls back to the creator's parameterless
            // overload.
            var rewardItemData = _dataManager.GoalCreationItemsDB.Items.ToList().Where(i => i.GoalType == GoalType.AllComplete && AvailableRewardsForEventStatus[_igEventManager.GetEventState()].Contains(i.RewardType)).ToList().RandomItem();
            if (rewardItemData != null)
            {
                return _goalCreator.CreateAllCompleteGoal(rewardItemData);
            }
            else
            {
                return _goalCreator.CreateAllCompleteGoal();
            }
        }

        private bool ShouldUpdateAllCompleteReward()
        {
            IGEventState currentEventState = _igEventManager.GetEventState();
            // Only the part before the first ':' is compared, so a RewardType of "SC:100" is
            // checked as "SC", which NoEvent and DoubleFishEvent allow. A string without ':' is
            // compared whole.
            var rewardSplit = AllCompleteGoalInstance.RewardType.Split(':')[0];
            if (AvailableRewardsForEventStatus[currentEventState].Contains(rewardSplit))
            {
                return false;
            }
            return true;
        }
        #endregion        
    }
}
