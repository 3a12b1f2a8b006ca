/*
 * Drives one café customer as a small state machine: Tick calls DetermineNextAction whenever
 * CurrentAction is Unsure, and SetCurrentAction starts the coroutine for the chosen action on the
 * customer's Behaviour. Those coroutines carry the customer through entering, waiting for the
 * player to serve a cat, the cat interaction with its optional minigames, paying and leaving, and
 * several of them end by putting CurrentAction back to Unsure so the next Tick decides again.
 * Player input arrives through public handlers for taps, the back button and cats dragged over the
 * customer, which update hints, reward previews and selection. Tick does nothing until Setup has
 * supplied a Behaviour, and Unsubscribe and Release undo Setup's subscriptions and stop activity.
 */
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.UI.ModalDialogue;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using static CatCafe.Managers.NavigationManager;

namespace CatCafe.AI
{
    public class CustomerAI : AIBase
    {
        /// <summary>
        /// RunInteractWithCat compares the whole seconds left in the interaction against this value
        /// and, once fewer remain, deregisters minigames and clears CanRunMinigame.
        /// </summary>
        public readonly int SecondsBeforeFinishToDisableMinigames = 10;
        /// <summary>
        /// Index 0 is the lower and index 1 the upper bound for the random walk speed chosen in
        /// BeginWalkToPoint; the same value scales the animation speed.
        /// </summary>
        public readonly float[] WalkSpeedLims = new float[] { 1f, 1.4f };
        /// <summary>
        /// Index 0 is the lower and index 1 the upper bound for the random speed chosen in
        /// BeginCarryToPoint.
        /// </summary>
        public readonly float[] CarrySpeedLims = new float[] { 1f, 1.2f };
        public Instances.InteractionInstance InteractionInstance;
        public bool ReadyForKittenMode;
        public Vector2 TargetPoint;
        public Enums.CustomerAction CurrentAction;
	    public bool RespondingToPlayfulCat;
        public int InteractionBaseReward;
        public int InteractionBonusReward;
        /// <summary>
        /// True only while RunWaitForMinigame is waiting for the player to tap; a tap in
        /// HandleBehaviourTap consumes it and launches _pendingMinigame.
        /// </summary>
        public bool CanRunMinigame { get; private set; }
        public OnFinishedCatInteractionHandler OnFinishedCatInteraction;
        Managers.WorldManager _worldManager;
        Managers.TimeManager _timeManager;
        Managers.FurnitureManager _furnitureManager;
        Managers.ThoughtBubbleManager _thoughtBubbleManager;
        Instances.CustomerInstance _customerInstance;
        Behaviours.CustomerBehaviour _customerBehaviour;
        Managers.InteractionManager _interactionManager;
        Managers.InventoryManager _inventoryManager;
        Managers.ItemSelectionScrollViewManager _scrollViewManager;
        Managers.CollectibleManager _collectibleManager;
        Managers.MinigameManager _minigameManager;
        Managers.NavigationManager _navigationManager;
        Behaviours.WaitingAreaBounds _waitingAreaBounds;
        Managers.HintsManager _hintManager;
        Managers.DataManager _dataManager;
        Managers.ResourceManager _resourceManager;
        Managers.CustomerManager _customerManager;
        Managers.LocalizationManager _localizationManager;
        Behaviours.DoorBehaviour _cafeDoor;
        DoorAnimator _doorAnimator;
        VIPTraitUnlockFeedback _vipTraitUnlockFeedback;
        Animators.DragHint _dragHint;
        Managers.MenuManager _menuManager;
        Managers.ModalDialogueManager _modalDialogueManager;
        Managers.SnapshotModeUIController _snapshotModeUIController;
        /// <summary>
        /// Bone name used both to anchor the thought bubble and to find the head bone that the
        /// timer and level widgets follow.
        /// </summary>
        private string _customerHeadBoneName = "Head";
        /// <summary>
        /// Only the Wait, Excited, InteractWithCat and InteractWithKitten coroutines are stored
        /// here, so only those are stopped when SetCurrentAction switches to a different action;
        /// the others run until their own loops end.
        /// </summary>
        Coroutine _currentRunningCoroutine;
        /// <summary>
        /// Non-null while a RunWaitForMinigame coroutine is active; StartWaitingForMinigame uses it
        /// to refuse a second one, and the coroutine clears it when it ends.
        /// </summary>
        Coroutine _minigameCoroutine;
        Enums.MinigameType _pendingMinigame;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first overlap reaction in RunWaitForService is not
        /// held back by the grace period.
        /// </summary>
        DateTime _lastOverlapReaction;
        /// <summary>
        /// Reset each time the player taps this customer while it waits for service.
        /// </summary>
        private DateTime _startedWaitingTime;
        /// <summary>
        /// Set and cleared by the drag callbacks; RunWaitForService reads it to choose between a
        /// drag reaction and the plain waiting pose.
        /// </summary>
        private bool _draggingCatInBoundaries;
        /// <summary>
        /// Remembers the cat last dragged over this customer so repeated overlap calls for the same
        /// cat do not rebuild the reward preview every frame.
        /// </summary>
        Instances.CatInstance _lastCatDraggedOver;
        Spine.Bone _customerHeadBone;

        public delegate void OnFinishedCatInteractionHandler();

        /// <summary>
        /// Zenject factory type through which CustomerAI instances are created, so that Initialise
        /// receives its dependencies by injection.
        /// </summary>
        public class Factory : Factory<CustomerAI> { }
        
        /// <summary>
        /// Called by Zenject with the scene's managers and widgets; it only stores references, and
        /// Setup has to be called afterwards to bind a Behaviour.
        /// </summary>
        [Inject]
        public void Initialise(Managers.WorldManager worldManager,
                               Managers.TimeManager timeManager,
                               Managers.FurnitureManager furnitureManager,
                               Managers.ThoughtBubbleManager thoughtBubbleManager,
                               Managers.InteractionManager interactionManager,
                               Managers.InventoryManager inventoryManager,
                               Managers.ItemSelectionScrollViewManager scrollViewManager,
                               Managers.CollectibleManager collectibleManager,
                               Managers.MinigameManager minigameManager,
                               Managers.NavigationManager navigationManager,
                               Behaviours.WaitingAreaBounds waitingAreaBounds,
                               Managers.HintsManager hintManager,
                               Managers.DataManager dataManager,
                               Managers.ResourceManager resourceManager,
                               Managers.CustomerManager customerManager,
                               Managers.LocalizationManager localizationManager,
                               Behaviours.DoorBehaviour doorBehaviour,
                               VIPTraitUnlockFeedback VIPTraitUnlockFeedback,
                               Animators.DragHint dragHint,
                               Managers.MenuManager menuManager,
                               Managers.ModalDialogueManager modalDialogueManager,
                               Managers.SnapshotModeUIController snapshotModeUIController)
        {
            _worldManager = worldManager;
            _timeManager = timeManager;
            _furnitureManager = furnitureManager;
            _thoughtBubbleManager = thoughtBubbleManager;
            _interactionManager = interactionManager;
            _inventoryManager = inventoryManager;
            _scrollViewManager = scrollViewManager;
            _collectibleManager = collectibleManager;
            _minigameManager = minigameManager;
            _navigationManager = navigationManager;
            _localizationManager = localizationManager;
            _waitingAreaBounds = waitingAreaBounds;
            _hintManager = hintManager;
            _dataManager = dataManager;
            _resourceManager = resourceManager;
            _customerManager = customerManager;
            _cafeDoor = doorBehaviour;
            _vipTraitUnlockFeedback = VIPTraitUnlockFeedback;
            _dragHint = dragHint;
            _menuManager = menuManager;
            _modalDialogueManager = modalDialogueManager;
            _snapshotModeUIController = snapshotModeUIController;
        }

        /// <summary>
        /// Binds this AI to its Behaviour and Animator; Behaviour must be assigned first because
        /// the customer instance, the CustomerBehaviour cast and its thought bubble are all read
        /// from it.
        /// </summary>
        public void Setup(BehaviourBase behaviour, AnimatorBase animator)
        {
            Behaviour = behaviour;
            // The cast throws if the Behaviour's item is not a CustomerInstance, so Setup assumes
            // a customer Behaviour.
            _customerInstance = (Instances.CustomerInstance)Behaviour.ItemInstance;
            Animator = animator;
            _customerBehaviour = Behaviour as Behaviours.CustomerBehaviour;
            BehaviourThoughtBubble = _customerBehaviour.ThoughtBubble;
            BehaviourThoughtBubble.SetTargetBone(Behaviour.transform, Animator as AnimatorBase, _customerHeadBoneName);
            // The bubble stays hidden until RunWaitForService or RunWaitForMinigame shows it.
            HideThoughtBubble();

            // These subscriptions are removed again in Unsubscribe; the handler registered on the
            // modal dialogue manager is not part of that.
            _furnitureManager.OnFurnitureModeSet += Behaviour.HandleFurnitureModeSet;
            _doorAnimator = _cafeDoor.GetComponentInChildren<DoorAnimator>();
            _modalDialogueManager.OnCustomerBioPanelOpened += HandleCustomerBioOpened;

            _snapshotModeUIController.OnShown += Behaviour.HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden += Behaviour.HandleSnapshotModeExited;
            // A customer created while snapshot mode is already showing starts with its colliders
            // off, since the OnShown event for that showing has already fired.
            _customerBehaviour.SetCollidersActive(!_snapshotModeUIController.IsShowing);
        }
        
        /// <summary>
        /// Attaches the timer, level renderer and name tag to skeleton bones; it needs the Animator
        /// to be a CustomerAnimator with a loaded skeleton.
        /// </summary>
        public void StartWidgetRoutines()
        {
            var bones = ((Animator as CustomerAnimator).SkeletonAnimation.Skeleton.Bones);
            
            // FirstOrDefault yields null when the skeleton has no bone with this name, and that
            // null is then passed on to the follow behaviours.
            _customerHeadBone = bones.Where(i => i.Data.Name == _customerHeadBoneName).FirstOrDefault();

            var timerBone = bones.Where(i => i.Data.Name == "root").FirstOrDefault();
            // The timer sits one unit above the head bone; the level renderer below is shifted
            // left and higher so the two widgets do not overlap.
            Vector2 timerOffset = new Vector2(0f, 1.0f);
            Vector2 renderOffset = new Vector2(-0.375f, 1.5f);
            
            _customerBehaviour.CustomerTimer.StartFollowBehaviour(_customerBehaviour, _customerHeadBone, timerOffset);
            _customerBehaviour.LevelRenderer.StartFollowBehaviour(_customerBehaviour, _customerHeadBone, renderOffset);
            // The name tag follows the root bone rather than the head, with an offset taken from
            // the tag itself.
            _customerBehaviour.NameTag.StartFollowBehaviour(_customerBehaviour, timerBone, _customerBehaviour.NameTag.Offset);
        }

        /// <summary>
        /// Decides a new action only when the current one has been reset to Unsure; every other
        /// action is driven by its own coroutine until that happens.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (Behaviour == null)
            {
                return;
            }
            
            if(CurrentAction == Enums.CustomerAction.Unsure)
            {
                DetermineNextAction();
            }
        }

        /// <summary>
        /// Checks the conditions in a fixed priority order and takes the first that holds.
        /// ShouldReturnToWaitingArea is tested before ShouldWaitForService because it is that same
        /// check plus an out-of-bounds position, so a customer without an interaction who has
        /// drifted outside the waiting area walks back first and only waits for service once
        /// inside.
        /// </summary>
        void DetermineNextAction()
        {
            if (ShouldEnter())
            {
                SetCurrentAction(Enums.CustomerAction.Enter);
                return;
            }
            if(ShouldLeave())
            {
                SetCurrentAction(Enums.CustomerAction.Leave);
                return;
            }
            if (ShouldInteractWithCat())
            {
                SetCurrentAction(Enums.CustomerAction.InteractWithCat);
                return;
            }
            if (ShouldReturnToWaitingArea())
            {
                SetCurrentAction(Enums.CustomerAction.MoveToWaitingArea);
                return;
            }
            if (ShouldWaitForService())
            {
                SetCurrentAction(Enums.CustomerAction.WaitForService);
                return;
            }
            if(ShouldPay())
            {
                SetCurrentAction(Enums.CustomerAction.WaitForReward);
                return;
            }
            
            // FindRandomValidPoint stores a random world point in TargetPoint, which the
            // MoveToPoint case then walks to.
            if (FindRandomValidPoint())
            {
                SetCurrentAction(Enums.CustomerAction.MoveToPoint);
                return;
            }
            SetCurrentAction(Enums.CustomerAction.Wait);
        }

        /// <summary>
        /// Switches to a new action and starts the work for it; nothing happens when there is no
        /// Behaviour, when it is inactive (Unity cannot start coroutines on an inactive object) or
        /// when the action equals the current one, so repeated requests do not restart a running
        /// action.
        /// </summary>
        public void SetCurrentAction(Enums.CustomerAction action)
        {
            if (Behaviour == null)
            {
                return;
            }
            if (!Behaviour.isActiveAndEnabled)
            {
                return;
            }
            
			// Because a repeat of the same action returns here, CatActingPlayfulToThisCustomer
			// does not restart the listening animation while one is already playing.
			if (action != CurrentAction)
			{
                //Interrupt all current running
                if (_currentRunningCoroutine != null)
                {
                    Behaviour.StopCoroutine(_currentRunningCoroutine);
                }

                CurrentAction = action;
                switch (CurrentAction)
				{
                    // Entering also starts the door opening with the true flag; RunLeave uses the
                    // same call with false when the customer has gone.
                    case Enums.CustomerAction.Enter:
                        _doorAnimator.StartOpenDoor(0.8f, true);
                        Behaviour.StartCoroutine(RunEnter());
                        break;
                    case Enums.CustomerAction.WaitForService:
                        Behaviour.StartCoroutine(RunWaitForService());
                        break;
                    case Enums.CustomerAction.Wait:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunWait(3f));
                        break;
                    case Enums.CustomerAction.Excited:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunReactToKittenEvent(1.5f));
                        break;
                    // Walking to a point starts no coroutine and waits for no arrival, so
                    // CurrentAction stays MoveToPoint after the walk ends.
                    case Enums.CustomerAction.MoveToPoint:
                        BeginWalkToPoint(TargetPoint);
                        break;
                    case Enums.CustomerAction.InteractWithCat:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunInteractWithCat());
                        break;
                    case Enums.CustomerAction.InteractWithKitten:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunInteractWithKitten());
                        break;
                    case Enums.CustomerAction.WaitForReward:
                        Behaviour.StartCoroutine(RunWaitForReward());
                        break;
                    case Enums.CustomerAction.Leave:
                        Behaviour.StartCoroutine(RunLeave());
                        break;
                    case Enums.CustomerAction.ReactToPlayfulCat:
                        Behaviour.StartCoroutine(RespondToPlayfulCat());
                        break;
                    case Enums.CustomerAction.MoveToWaitingArea:
                        Behaviour.StartCoroutine(RunReturnToWaitingArea());
                        break;
                    default:
                        break;
                }
			}
		}

		/// <summary>
		/// A customer counts as arrived only after RunEnter or WaitForDestination has reached its
		/// target, so until then every Tick decides to enter.
		/// </summary>
		bool ShouldEnter()
        {

            return !_customerInstance.Arrived;
        }

        bool ShouldPositionForKittenEvent()
        {
            return false;
        }

        bool ShouldReactToKittenEvent()
        {
            return false;
        }

        bool ShouldWaitForKittenInteraction()
        {
            return false;
        }

        bool ShouldFarewellKittens()
        {
            return false;
        }

        /// <summary>
        /// True only for an active cat interaction; a concluded one leads to paying or leaving
        /// instead, and a suspended one is skipped.
        /// </summary>
        bool ShouldInteractWithCat()
        {
            return (InteractionInstance is Instances.CatInteractionInstance && !InteractionInstance.InteractionHasConcluded && !InteractionInstance.InteractionIsSuspended);
        }

        bool ShouldInteractWithKitten()
        {
            return false;
        }

        bool ShouldReturnToWaitingArea()
        {
            if (ShouldWaitForService() && !_waitingAreaBounds.IsPointInBounds(Behaviour.transform.position))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A customer waits for service exactly while it has no interaction of any kind assigned.
        /// </summary>
        bool ShouldWaitForService()
        {
            return InteractionInstance == null;
        }

        /// <summary>
        /// Always succeeds: it stores a random point from the navigation manager in TargetPoint and
        /// returns true.
        /// </summary>
        private bool FindRandomValidPoint()
        { 
            Vector2 worldPos = _navigationManager.FindRandomPointInWorldArea();
            TargetPoint = worldPos;
            return true;
        }

        /// <summary>
        /// A customer who is not picky but wants one particular cat gives up when that cat exists,
        /// has a Behaviour and is already busy with another customer.
        /// </summary>
        bool ShouldGiveUpWaitingAndLeave()
        {
            if (!_customerInstance.IsPicky && _customerInstance.DesiresSpecificCat)
            {
                Instances.CatInstance cat = _worldManager.GetCatForItemID(_customerInstance.DesiredCatID);
                if(cat != null && cat.Behaviour != null &&  (cat.Behaviour as Behaviours.CatBehaviour).IsInteractingWithCustomer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Leaving requires a concluded cat interaction and payment; ShouldPay covers the same
        /// concluded interaction before payment, so the two never hold at once.
        /// </summary>
        bool ShouldLeave()
        {
            return HasConcludedCatInteraction() && _customerInstance.Paid;
        }

        bool ShouldPay()
        {
            return HasConcludedCatInteraction() && !_customerInstance.Paid;
        }

        /// <summary>
        /// Returns false when there is no interaction or it is not a cat interaction.
        /// </summary>
        public bool HasConcludedCatInteraction()
        {
            var catInteraction = InteractionInstance as Instances.CatInteractionInstance;
            if (catInteraction != null && catInteraction.InteractionHasConcluded)
            {
                return true;
            }
            return false;
        }

        public TimeSpan GetTargetTotalTime()
        {
            return _customerInstance.TotalSessionTargetTime;
        }

        /// <summary>
        /// Elapsed game time since the session started, read from the TimeManager clock rather than
        /// the system clock.
        /// </summary>
        public TimeSpan GetTotalInteractionTime()
        {
            DateTime now = _timeManager.GetTime();
            TimeSpan totalInteractionTime = now - _customerInstance.SessionStartTime;
            return totalInteractionTime;
        }

        public TimeSpan GetRemainingTotalInteractionTime()
        {
            return GetTargetTotalTime() - GetTotalInteractionTime();
        }

        /// <summary>
        /// Clamped at zero from below because GetCurrentInteractionTime never exceeds the target;
        /// for example a 30 minute target with 10 minutes elapsed leaves 20 minutes.
        /// </summary>
        public TimeSpan GetRemainingCurrentInteractionTime()
        {
            TimeSpan currentInteractionTime = GetCurrentInteractionTime();
            return _customerInstance.NextInteractionTarget - currentInteractionTime;
        }

        /// <summary>
        /// Computes elapsed time from the scheduled end: start 10:00 with a 30 minute target gives
        /// an end of 10:30, and at 10:10 this returns 30 − 20 = 10 minutes. Once the clock passes
        /// the end it returns the full target.
        /// </summary>
        public TimeSpan GetCurrentInteractionTime()
        { 
            DateTime interactionEndTime = _customerInstance.CurrentInteractionStartTime + _customerInstance.NextInteractionTarget;
            if (_timeManager.GetTime() > interactionEndTime)
            {
                return _customerInstance.NextInteractionTarget;
            }
            return _customerInstance.NextInteractionTarget - (interactionEndTime - _timeManager.GetTime());
        }

        public bool HasReachedTotalTimeTarget()
        {
            return GetTotalInteractionTime() >= GetTargetTotalTime();
        }

        /// <summary>
        /// Gives a 0 to 1 ratio of session progress, for example 45 of 60 minutes gives 0.75; time
        /// beyond the target is clamped so the ratio stops at 1. A zero target divides by zero in
        /// double arithmetic and gives no finite ratio.
        /// </summary>
        public double GetTotalTimeProgress()
        {
			TimeSpan totalInteractionTime = GetTotalInteractionTime();
			TimeSpan targetTotalTime = GetTargetTotalTime();
            if (totalInteractionTime > targetTotalTime)
            {
                totalInteractionTime = targetTotalTime;
            }
            return totalInteractionTime.TotalSeconds / targetTotalTime.TotalSeconds;
        }

        /// <summary>
        /// Places the customer at the door, records the arrival time and waits until the Behaviour
        /// reports it has reached its movement target, then marks the customer as arrived and hands
        /// control back to Tick.
        /// </summary>
        IEnumerator RunEnter()
        {
            Behaviour.transform.position = _navigationManager.GetDoorPosition();

            (Behaviour as Behaviours.CustomerBehaviour).CustomerTimer.SetWidgetActive(false);
            _customerInstance.ArriveTime = _timeManager.GetTime();
            bool wavedHello = false;
            

            _customerManager.SetWaitingCustomerPosition(false);

            while (!Behaviour.HasReachedTarget)
            {
                // The flag makes the entering animation play once, on the first frame of the walk,
                // instead of being restarted every frame.
                if (!wavedHello)
                {
                    (Animator as CustomerAnimator).PlayAnimationOneShot("Walk_Enter");
                    wavedHello = true;
                }
                yield return null;
            }

            _customerInstance.Arrived = true;
            // Assigned directly rather than through SetCurrentAction, so the next Tick runs
            // DetermineNextAction.
            CurrentAction = Enums.CustomerAction.Unsure;
        }

        /// <summary>
        /// Requests the waiting position from the customer manager and waits until the Behaviour
        /// reports reaching its target before returning control to Tick.
        /// </summary>
        IEnumerator RunReturnToWaitingArea()
        {
            _customerManager.SetWaitingCustomerPosition(false);

            while (!Behaviour.HasReachedTarget)
            {
                yield return 0;
            }
            CurrentAction = Enums.CustomerAction.Unsure;
        }

        

        /// <summary>
        /// Runs while the customer has no interaction: sets the idle pose, records the waiting
        /// start, fills the thought bubble with what this customer wants, then each frame updates
        /// the reaction to dragged cats, the drag hint and the tap hint. It ends when an
        /// interaction is assigned or the customer gives up, and only giving up leads on to Leave.
        /// </summary>
        IEnumerator RunWaitForService()
        {
            Animator.SetMode(Enums.AnimationMode.Idle);
            _startedWaitingTime = _timeManager.GetTime();
            (_customerInstance.Behaviour as Behaviours.CustomerBehaviour).SetDisplayLevelRenderer(ShouldDisplayLevelRenderer());
            DisplayThoughtBubble();
            // Picky customers draw their traits in red and everyone else in brown, whichever
            // bubble branch is taken below.
            Color drawColour;
            if (_customerInstance.IsPicky)
            {
                drawColour = Managers.ColourReference.GetColour(ColourEnum.UnaffordableRed);
            }
            else
            {
                drawColour = Managers.ColourReference.GetColour(ColourEnum.BrownColourText);
            }

            // Bubble content by priority: a VIP shown as VIP lists only the traits unlocked so
            // far, a picky customer its desired traits, a specific-cat customer the wanted cat's
            // resource tag, and anyone else its desired traits.
            if (_customerManager.VIPCustomerShouldAppearAsVIP(_customerInstance))
            {
                var vipCustomerInstance = _customerInstance as Instances.VIPCustomerInstance;
                _thoughtBubbleManager.SetupTraitsForThoughtBubble(BehaviourThoughtBubble, vipCustomerInstance.UnlockedTraits, drawColour);
            }
            else if (_customerInstance.IsPicky)
            {
                _thoughtBubbleManager.SetupTraitsForThoughtBubble(BehaviourThoughtBubble, _customerManager.GetDesiredTraitsForCustomer(_customerInstance), drawColour);
            }
            else if (_customerInstance.DesiresSpecificCat)
            {
                // Assumes the desired cat exists in the world; GetCatForItemID returning null
                // would make this dereference fail.
                string specificCatID = (_worldManager.GetCatForItemID(_customerInstance.DesiredCatID).Data as Data.CatItemData).ResourceTag;
                _thoughtBubbleManager.SetSpecificCatForThoughtBubble(BehaviourThoughtBubble as Behaviours.ThoughtBubble, specificCatID);

            }
            else
            {
                _thoughtBubbleManager.SetupTraitsForThoughtBubble(BehaviourThoughtBubble, _customerManager.GetDesiredTraitsForCustomer(_customerInstance), drawColour);
            }
            BehaviourThoughtBubble.SetFocus(false);

            //These are so that PeekAt isn't immediately interrupted
            //if the player is dragging a cat when the TapHint is activated
            TimeSpan gracePeriod = TimeSpan.FromMilliseconds(200); 
            // Both hint timers start from the same moment but are local copies, so a later tap
            // that resets _startedWaitingTime does not restart them.
            DateTime tapHintStartWaiting = _startedWaitingTime;
            DateTime dragHintStartedWaiting = _startedWaitingTime;
            // Players below level 2.5 count as new: they get the drag hint and a shorter tap hint
            // delay.
            bool playerNeedsDragHint = _inventoryManager.GetPlayerLevel() < 2.5f;
            while (ShouldWaitForService() && !ShouldGiveUpWaitingAndLeave())
            {
                // Reactions run only while this customer is the scroll view's target and at least
                // 200 ms have passed since the last one, since now must be past
                // _lastOverlapReaction plus the grace period.
                if (_scrollViewManager.GetTargetCustomer() == Behaviour as Behaviours.CustomerBehaviour && _lastOverlapReaction + gracePeriod - _timeManager.GetTime() < TimeSpan.Zero)
                {
                    _lastOverlapReaction = _timeManager.GetTime();//This ensures the reaction won't play rapidly over and over
                    if (_draggingCatInBoundaries)
                    {
                        if (_lastCatDraggedOver != null)
                        {
                            var modeToDisplay = _customerManager.GetReactionForDraggingCat(_customerInstance, _lastCatDraggedOver);
                            if (Animator.GetCurrentMode() != modeToDisplay)
                            {
                                Animator.SetMode(modeToDisplay);
                            }
                        }
                    }
                    else
                    {
                        // Without a cat being dragged in range the customer shows the waiting
                        // pose, unless it is already in Waiting or in this mode.
                        var modeToDisplay = Enums.AnimationMode.Wait_No_Pre;
                        if (Animator.GetCurrentMode() != Enums.AnimationMode.Waiting && Animator.GetCurrentMode() != modeToDisplay)
                        {
                            Animator.SetMode(modeToDisplay);
                        }
                    }
                }

                //Enable drag cats hint only if player is selecting this customer
                if (playerNeedsDragHint && (dragHintStartedWaiting + TimeSpan.FromSeconds(10) - _timeManager.GetTime()) <= TimeSpan.Zero)
                {
                    //Is the cat menu scrollview open?
                    if (_scrollViewManager.IsItemSelectionScrollviewOpen())
                    {
                        //Only if this customer is the target
                        if (_scrollViewManager.GetTargetCustomer() == Behaviour as Behaviours.CustomerBehaviour)
                        {
                            _dragHint.SetWidgetActive(true);
                        }
                    }
                    else
                    {
                        _dragHint.SetWidgetActive(false);
                    }
                }

                double tapHintDelaySeconds = 10;//10s delay if non-new player
                if (_inventoryManager.GetPlayerLevel() < 2.5f)//3s if new player
                {
                    tapHintDelaySeconds = 3;
                }
                bool readyToShowTapHint = (tapHintStartWaiting + TimeSpan.FromSeconds(tapHintDelaySeconds) - _timeManager.GetTime()) <= TimeSpan.Zero;
                // True only when the world has no cat interactions at all; with any interaction
                // running the tap hint timer is pushed back.
                bool catsWorking = _worldManager.GetAllCatInteractions().Count == 0;
                bool noWindowsOpen = _scrollViewManager.GetTargetCustomer() == null;
                bool canTapBehaviour = !_furnitureManager.IsFurnitureModeActive() && !_snapshotModeUIController.IsShowing;

                // Restarting the timer means the full delay has to pass again once the player is
                // idle: for a new player with no interactions and no target, the hint appears 3
                // seconds after the last restart.
                if (!catsWorking || !noWindowsOpen)
                {
                    tapHintStartWaiting = _timeManager.GetTime();//Delay again if player is busy with cats/customers or menus
                }
                // Furniture mode and snapshot mode also suppress the hint, though they do not
                // restart its timer.
                if (readyToShowTapHint && catsWorking && noWindowsOpen && canTapBehaviour)
                {
                    (Behaviour as Behaviours.CustomerBehaviour).SetTapHintTextActive(true);
                }
                else
                {
                    (Behaviour as Behaviours.CustomerBehaviour).SetTapHintTextActive(false);
                }

                yield return 0;
            }
            // Hints are cleared on every exit from the loop, whether an interaction started or the
            // customer is giving up.
            _dragHint.SetWidgetActive(false);
            (Behaviour as Behaviours.CustomerBehaviour).SetTapHintTextActive(false);


            if (ShouldGiveUpWaitingAndLeave())
            {
                SetCurrentAction(Enums.CustomerAction.Leave);
            }
            yield return 0;
        }

        public void DraggingCatEnteredBoundaries()
        {
            _draggingCatInBoundaries = true;
        }

        public void DraggingCatLeftBoundaries()
        {
            _draggingCatInBoundaries = false;
        }

        /// <summary>
        /// Builds the reward preview on the dragged cat when the cat first overlaps this customer:
        /// base hearts, optional bonus hearts and the session length the interaction would take.
        /// </summary>
        public void DraggingCatOverlappedCustomer(Instances.CatInstance cat)
        {
            //This check is so that we aren't constantly calling the reaction setter over itself
            if (cat == _lastCatDraggedOver)
            {
                return;
            }
            _lastCatDraggedOver = cat;
            var catLeafRenderer = (cat.Behaviour as Behaviours.CatBehaviour).RewardHeartsRenderer;
            (Behaviour as Behaviours.CustomerBehaviour).NameTag.SetWidgetActive(false);

            // VIP, picky and specific-cat customers take the session table row for the dragged
            // cat's own level; an ordinary customer uses its desired level instead.
            int levelToUse;
            if (_customerManager.VIPCustomerShouldAppearAsVIP(_customerInstance)) 
            { 
                levelToUse = cat.Level;
            }
            else if (_customerInstance.IsPicky)
            {
                levelToUse = cat.Level;
            }
            else if (_customerInstance.DesiresSpecificCat)
            {
                levelToUse = cat.Level;
            }
            else
            {
                levelToUse = _customerInstance.DesiredLevel;
            }
            // FirstOrDefault gives null when no row has that level.
            Data.CatSessionData sessionData = _dataManager.CatSessionDB.Items.FirstOrDefault(i => i.Level == levelToUse);
            Data.CatItemData catData =  _dataManager.CatsDB.GetByID(cat.ItemID);

            int baseHeartAmount = _interactionManager.GetBaseRewardForInteraction(_customerInstance, cat);

            // The bonus is ten percent of the base rounded up, for example 25 base hearts give
            // ceil(2.5) = 3 and 0 base hearts give 0.
            int bonusHeartAmount = (int) Mathf.Ceil(baseHeartAmount * 0.1f);

            TimeSpan interactionTime = sessionData.GetSessionTimeForRarity(catData.Rarity);
            if (_customerManager.VIPCustomerShouldAppearAsVIP(_customerInstance))
            {
                // For a VIP shown as VIP the preview always shows two hours, whatever the
                // rarity-based session time.
                interactionTime = TimeSpan.FromHours(2);
            }

            // The preview only appears when the customer manager says this customer wants the
            // dragged cat; otherwise nothing on the cat changes.
            if (_customerManager.CustomerDesiresDraggingCat(_customerInstance, cat))
            {
                catLeafRenderer.SetWidgetActive(true);
                var desiredTraits = _customerManager.GetDesiredTraitsForCustomer(_customerInstance);
                // Only the cat's first trait is compared with the desired traits.
                bool bonusPossible = desiredTraits.Contains(catData.Traits[0]);
                catLeafRenderer.OrangeHeart.gameObject.SetActive(false);
                bool isBonusPossible = false;
                if (bonusPossible)
                {
                    // A VIP earns the orange bonus heart only for traits it has already unlocked;
                    // any other customer earns it whenever the first trait is desired.
                    if (_customerInstance.IsVIPInstance)
                    {
                        var vipCustomerInstance = _customerInstance as Instances.VIPCustomerInstance;
                        if (vipCustomerInstance.UnlockedTraits.Contains(catData.Traits[0]))
                        {
                            isBonusPossible = true;
                        }
                    }
                    else
                    {
                        isBonusPossible = true;
                    }
                    if (isBonusPossible)
                    {
                        catLeafRenderer.OrangeHeart.gameObject.SetActive(true);
                        catLeafRenderer.BonusHeartsText.text = bonusHeartAmount.ToString();
                    }
                }

                string hours = Managers.TimeManager.GetFriendlyTimeString(interactionTime, true);
                catLeafRenderer.InteractionTimeText.text = hours;
                catLeafRenderer.BaseHeartsText.text = baseHeartAmount.ToString();
                catLeafRenderer.AlignHearts();

                // The match icon uses the desired-trait test alone, so for a VIP it can show while
                // the bonus heart stays hidden.
                BehaviourThoughtBubble.SetDisplayTraitMatchIcon(bonusPossible);

            }
        }

        /// <summary>
        /// Undoes the overlap preview: clears the boundary flag, hides the cat's reward preview and
        /// match icon, restores the name tag and forgets the cat so the next overlap by the same
        /// cat builds the preview again.
        /// </summary>
        public void DraggingCatLeftCustomer()
        {
            DraggingCatLeftBoundaries();
            if (_lastCatDraggedOver != null)
            {
                var catLeafRenderer = (_lastCatDraggedOver.Behaviour as Behaviours.CatBehaviour).RewardHeartsRenderer;
                catLeafRenderer.SetWidgetActive(false);
                _lastCatDraggedOver = null;
                BehaviourThoughtBubble.SetDisplayTraitMatchIcon(false);
                (Behaviour as Behaviours.CustomerBehaviour).NameTag.SetWidgetActive(true);
            }
        }

        /// <summary>
        /// Shows an alert bubble and a guiding bounce, then offers the minigame until the player
        /// taps (which clears CanRunMinigame) or only five seconds of the interaction remain, and
        /// finally clears the offer and its visuals.
        /// </summary>
        IEnumerator RunWaitForMinigame(Enums.MinigameType minigameType)
        {
            _minigameManager.SetMinigameWaitingToStart(true);
            DisplayThoughtBubble();
            _thoughtBubbleManager.SetThoughtBubbleAlert(BehaviourThoughtBubble);

            // Set up mini bounce to get this customer's attention
            _hintManager.SoftGuidance.SetTargetToGuideTowards(_customerInstance.Behaviour.transform);

            Instances.CatInteractionInstance catInteraction = InteractionInstance as Instances.CatInteractionInstance;

            // Remaining whole seconds equal start plus suspension plus session length minus now,
            // truncated by the cast: starting at 10:00:00 with no suspension and a 30 minute
            // session, at 10:29:54 this is 6 so the loop continues, and at 10:29:55 it is 5 so it
            // stops. If 5 or fewer remain already, the loop never runs.
            long timeRemaining = (long)(catInteraction.InteractionStartTime + catInteraction.InteractionSuspendDuration + catInteraction.SessionTime - _timeManager.GetTime()).TotalSeconds;
            CanRunMinigame = true;
            _pendingMinigame = minigameType;
            while (timeRemaining > 5)
            {
                timeRemaining = (long)(catInteraction.InteractionStartTime + catInteraction.InteractionSuspendDuration + catInteraction.SessionTime - _timeManager.GetTime()).TotalSeconds;
                // CanRunMinigame is also cleared by RunInteractWithCat once fewer than
                // SecondsBeforeFinishToDisableMinigames remain, so with the default of 10 this
                // check usually ends the wait before the five second limit.
                if (!CanRunMinigame)
                {
                    break;
                }
                yield return null;
            }

            _hintManager.SoftGuidance.RemoveTargetToGuideTowards(_customerInstance.Behaviour.transform);
            _minigameManager.SetMinigameWaitingToStart(false);

            CanRunMinigame = false;
            // Clearing the handle lets StartWaitingForMinigame start a new wait later.
            _minigameCoroutine = null;
            HideThoughtBubble();

            yield return 0;
        }

        public bool IsThoughtBubbleActive()
        {
            if (BehaviourThoughtBubble.isActiveAndEnabled)
            {
                return true;
            }
            return false;
        }
        
        public void BeginWalkToPoint(Vector2 targetPoint)
        {
            BeginWalkToPoint(targetPoint, false);
        }

        public void BeginWalkToPoint(Vector2 targetPoint, bool forceMove)
        {
            BeginWalkToPoint(targetPoint, forceMove, false);
        }

        public void BeginWalkToPoint(Vector2 targetPoint, bool forceMove, bool waitForEnd)
        {
            BeginWalkToPoint(targetPoint, forceMove, waitForEnd, true);
        }

        /// <summary>
        /// Picks a random speed between the WalkSpeedLims bounds and applies it to both movement
        /// and animation so steps match distance; BehaviourHasReachedTarget resets the animation
        /// speed to 1. The shorter overloads default to no forced move, no arrival wait and facing
        /// left at the destination.
        /// </summary>
        public void BeginWalkToPoint(Vector2 targetPoint, bool forceMove, bool waitForEnd, bool faceLeftAtDestination)
        {
            float speed = UnityEngine.Random.Range(WalkSpeedLims[0], WalkSpeedLims[1]);
            TargetPoint = targetPoint;
            BehaviourThoughtBubble.SetTargetBone(Behaviour.transform, Animator as Animators.AnimatorBase, _customerHeadBoneName);
            Behaviour.BeginMoveToPoint(targetPoint, Enums.MovementType.Walk, forceMove, speed);
            Animator.SetAnimationSpeedModifier(speed);
            Animator.SetMode(Enums.AnimationMode.Walking);
            if (waitForEnd)
            {
                // Only with waitForEnd does arrival mark the customer as arrived and return
                // control to Tick.
                Behaviour.StartCoroutine(WaitForDestination(faceLeftAtDestination));
            }
        }

        public void BeginCarryToPoint(Vector2 targetPoint)
        {
            BeginCarryToPoint(targetPoint, false);
        }
        /// <summary>
        /// Same as walking but with the narrower CarrySpeedLims range and the carrying animation;
        /// the movement type is still Walk and there is no arrival coroutine.
        /// </summary>
        public void BeginCarryToPoint(Vector2 targetPoint, bool forceMove)
        {
            float speed = UnityEngine.Random.Range(CarrySpeedLims[0], CarrySpeedLims[1]);
            TargetPoint = targetPoint;
            BehaviourThoughtBubble.SetTargetBone(Behaviour.transform, Animator as Animators.AnimatorBase, _customerHeadBoneName);
            Behaviour.BeginMoveToPoint(targetPoint, Enums.MovementType.Walk, forceMove, speed);
            Animator.SetAnimationSpeedModifier(speed);
            Animator.SetMode(Enums.AnimationMode.Carrying);
        }

        public void StartWaitingForMinigame()
        {
            StartWaitingForMinigame(Enums.MinigameType.Coffee);
        }
        
        /// <summary>
        /// At most one minigame offer can be pending; a request while one is waiting is ignored,
        /// including its minigame type.
        /// </summary>
        public void StartWaitingForMinigame(Enums.MinigameType type)
        {
            if(_minigameCoroutine == null)
            {
                _minigameCoroutine = Behaviour.StartCoroutine(RunWaitForMinigame(type));
            }
        }

        /// <summary>
        /// Waits for arrival, then marks the customer as arrived, returns control to Tick and sets
        /// the facing direction.
        /// </summary>
        IEnumerator WaitForDestination(bool faceLeftAtDestination)
        {
            while (!Behaviour.HasReachedTarget)
            {
                yield return null;
            }
            _customerInstance.Arrived = true;
            CurrentAction = Enums.CustomerAction.Unsure;

            Animator.SetFaceLeft(faceLeftAtDestination);
        }

        public IEnumerator PositionForKittenEvent()
        {
            yield return 0;
        }

        public IEnumerator RunReactToKittenEvent(float duration)
        {
            yield return 0;
        }

        public IEnumerator RunWaitForKittenInteraction()
        {
            yield return 0;
        }

        public IEnumerator RunFarewellKittens()
        {
            yield return 0;
        }

        /// <summary>
        /// Runs for the length of the cat interaction: hides the bubble and tap hint, disables the
        /// tap collider and registers for minigames, which are switched off again once fewer than
        /// SecondsBeforeFinishToDisableMinigames remain.
        /// </summary>
        public IEnumerator RunInteractWithCat()
        {
            HideThoughtBubble(); 

            (Behaviour as Behaviours.CustomerBehaviour).SetTapHintTextActive(false);
            (Behaviour as Behaviours.CustomerBehaviour).InteractionCollider.enabled = false;

            SetMinigamesEnabled(true);

            Instances.CatInteractionInstance catInteraction = InteractionInstance as Instances.CatInteractionInstance;
            while (!InteractionInstance.InteractionHasConcluded && !InteractionInstance.InteractionIsSuspended)
            {
                // Same remaining-seconds formula as RunWaitForMinigame, so both coroutines agree
                // on when the session ends.
                long timeRemaining = (long)(catInteraction.InteractionStartTime + catInteraction.InteractionSuspendDuration + catInteraction.SessionTime - _timeManager.GetTime()).TotalSeconds;
                if (timeRemaining < SecondsBeforeFinishToDisableMinigames)
                {
                    SetMinigamesEnabled(false);
        
                    CanRunMinigame = false;
                }
                yield return 0;
            }

            SetMinigamesEnabled(false);
            // A concluded interaction then leads to paying or leaving; a suspended one is neither
            // active nor concluded, so DetermineNextAction falls through to walking to a random
            // point.
            SetCurrentAction(Enums.CustomerAction.Unsure);
        }

        public IEnumerator RunInteractWithKitten()
        {
            yield return 0;
        }

        /// <summary>
        /// A cat can be served only while this customer waits for service, is selected, has no
        /// interaction and the cat's level is at least the desired level. A specific-cat customer
        /// then accepts only that cat; otherwise a non-picky customer accepts any cat and a picky
        /// one needs the cat's first trait among its desired traits.
        /// </summary>
        public bool CanStartCatInteraction(Instances.CatInstance catInstance)
        {
            if(CurrentAction == Enums.CustomerAction.WaitForService && _customerInstance.Behaviour.IsSelected && InteractionInstance == null && DoesCatMeetsLevelRequirement(catInstance))
            {
                if (_customerInstance.DesiresSpecificCat)
                {
                    return catInstance.ItemID == _customerInstance.DesiredCatID;
                }
                else
                {
                    return !_customerInstance.IsPicky || _customerInstance.DesiredTraits.Contains((catInstance.Data as Data.CatItemData).Traits[0]);
                }
            }
            return false;
        }

        public bool IsScrollViewTarget()
        {
            if (_scrollViewManager.GetTargetCustomer() == (Behaviours.CustomerBehaviour)Behaviour)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the interaction with the world, customer and interaction managers, then for a
        /// VIP may unlock the served cat's first trait.
        /// </summary>
        public void StartCatInteraction(Instances.CatInstance catInstance)
        {
            _worldManager.NewInteraction();
            _customerManager.ResetCustomerArrivalDelay();
            _interactionManager.CreateNewCatInteraction(_customerInstance, catInstance);

            if (_customerInstance.IsVIPInstance)
            {
                var vipCustomer = _customerInstance as Instances.VIPCustomerInstance;
                var catTrait = (catInstance.Data as Data.CatItemData).Traits[0];
                // A VIP with nothing unlocked yet can only unlock its first desired trait. After
                // that any desired trait not yet unlocked counts: with desired [A, B] and none
                // unlocked, serving a B cat unlocks nothing and an A cat unlocks A; with A
                // unlocked, a B cat unlocks B.
                if(vipCustomer.UnlockedTraits.Length == 0)
                {
                    if (_customerManager.GetDesiredTraitsForCustomer(vipCustomer)[0] == catTrait)
                    {
                        UnlockNewCatTrait(catTrait);
                    }
                }
                else if (_customerManager.GetDesiredTraitsForCustomer(vipCustomer).Contains(catTrait) && !vipCustomer.UnlockedTraits.Contains(catTrait))
                {
                    UnlockNewCatTrait(catTrait);
                }
            }
        }
        
        /// <summary>
        /// Appends the trait to the VIP's unlocked list, advances the paragraph count up to a cap
        /// of 4 and, when a newly unlocked paragraph has not been revealed yet, plays feedback and
        /// opens the bio panel.
        /// </summary>
        void UnlockNewCatTrait(Enums.CatTrait catTrait)
        {
            if (!_customerInstance.IsVIPInstance)
            {
                Debug.Log("Can't unlock a trait for non-VIP customer.");
                return;
            }
            Debug.LogFormat("UNLOCKED TRAIT {0}", catTrait.ToString());
            var vipCustomerInstance = _customerInstance as Instances.VIPCustomerInstance;
            // The array is copied into a list, extended and stored back as a new array.
            var traitList = vipCustomerInstance.UnlockedTraits.ToList();
            traitList.Add(catTrait);
            vipCustomerInstance.UnlockedTraits = traitList.ToArray();

            if(vipCustomerInstance.NoParagraphsUnlocked < 4)
            {
                vipCustomerInstance.NoParagraphsUnlocked++;
            }

            //Don't need to do anything for the first trait, since it's shown as the initial reveal.
            if(vipCustomerInstance.NoParagraphsUnlocked > 1 && vipCustomerInstance.NoParagraphsUnlocked > vipCustomerInstance.NoFieldsRevealed && vipCustomerInstance.HasDoneFirstSession)
            {
                string localizedTraitName = _localizationManager.GetString(_resourceManager.GetLocalizationKeyFromCatTrait(catTrait));
                string text = string.Format(_localizationManager.GetString("VIP_TRAIT_DISCOVERED_FEEDBACK"), localizedTraitName);
                _vipTraitUnlockFeedback.PlayFeedback(text, _customerBehaviour.transform.position);
                // The delay lets the feedback play before the panel opens; HandleCustomerBioOpened
                // then reveals the new paragraph.
                _customerBehaviour.StartCoroutine(WaitToOpenBioPanel());
            }

            
        }

        //To wait before the Customer Bio Panel opens.
        IEnumerator WaitToOpenBioPanel()
        {
            yield return new WaitForSeconds(1.5f);
            _customerBehaviour.BioButton.OpenBioDialogue();
        }


        public bool TryStartKittenInteraction(Instances.KittenInstance kittenInstance)
        {
            return false;
        }
        
        /// <summary>
        /// Levels equal to the desired level also qualify.
        /// </summary>
        public bool DoesCatMeetsLevelRequirement(Instances.CatInstance catInstance)
        {
            if(catInstance.Level >= _customerInstance.DesiredLevel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the idle pose for the given number of seconds.
        /// </summary>
        IEnumerator RunWait(float waitTime)
        {
            Animator.SetMode(Enums.AnimationMode.Idle);
            yield return new WaitForSeconds(waitTime);
            CurrentAction = Enums.CustomerAction.Wait;
        }

        /// <summary>
        /// Pays one frame after entering this state, with any pending minigame offer cancelled,
        /// then leaves; a tap during that frame also pays through HandleBehaviourTap.
        /// </summary>
        IEnumerator RunWaitForReward()
        {
            //Destroy any running minigames 
            yield return 0;
            CanRunMinigame = false;
            Pay();
            SetCurrentAction(Enums.CustomerAction.Leave);
        }
       
        /// <summary>
        /// Walks to the door, plays the leaving animation once upon first entering the waiting
        /// area, and on arrival destroys any interaction, removes the customer and starts the door
        /// with the false flag before handing control back.
        /// </summary>
        public IEnumerator RunLeave()
        {
            HideThoughtBubble();
            (_customerInstance.Behaviour as Behaviours.CustomerBehaviour).SetDisplayLevelRenderer(false);

            BeginWalkToPoint(_navigationManager.GetDoorPosition());

            bool hasWavedGoodbye = false;
            while (!Behaviour.HasReachedTarget)
            {
                if (!hasWavedGoodbye && _waitingAreaBounds.IsPointInBounds(Behaviour.transform.position))
                {
                    Animator.SetMode(Enums.AnimationMode.Leaving);
                    hasWavedGoodbye = true;
                }

                yield return 0;
            }

            // The cast gives null for a non-cat interaction, and that null is what reaches
            // DestroyCatInteractionInstance.
            if (InteractionInstance != null)
            {
                var interaction = InteractionInstance as Instances.CatInteractionInstance;
                _interactionManager.DestroyCatInteractionInstance(interaction);
            }


            _customerManager.RemoveCustomer(Behaviour.ItemInstance as Instances.CustomerInstance);

            _doorAnimator.StartOpenDoor(0.8f, false);
                
            SetCurrentAction(Enums.CustomerAction.Unsure);
        }

        /// <summary>
        /// Reacts to a tap according to the current action, then, whatever the action, launches a
        /// pending minigame if one is offered.
        /// </summary>
        public void HandleBehaviourTap()
        {
            switch(CurrentAction)
            {
                case Enums.CustomerAction.WaitForService:
                    // Tapping restarts the waiting time, makes this customer the cat list's target
                    // and opens the cat list, or hides the list when it is already open.
                    _startedWaitingTime = _timeManager.GetTime();
                    _scrollViewManager.OpenCloseAllWindowsContainer();
                    _scrollViewManager.SetTargetCustomer(Behaviour as Behaviours.CustomerBehaviour);

                    //Do the app menus blocked the cat selection screen?
                    if (!_scrollViewManager.IsItemSelectionScrollviewOpen())
                    {
                        _menuManager.DeselectAllButtons(false);
                        _scrollViewManager.OpenScrollView(Enums.ItemType.Cats);
                    }
                    else
                    {
                        _scrollViewManager.HideScrollView(true);
                    }

                    if(_scrollViewManager.GetTargetCustomer() == Behaviour as Behaviours.CustomerBehaviour)
                    {
                        SetWaiting();
                    }
                    break;
                case Enums.CustomerAction.WaitForReward:
                    Pay();
                    break;
                case Enums.CustomerAction.InteractWithCat:
                    // With no minigame pending, a tap during the interaction briefly shows the
                    // timer and name tag for four seconds.
                    if (!CanRunMinigame)
                    {
                        float peekTime = 4f;
                        (Behaviour as Behaviours.CustomerBehaviour).CustomerTimer.PeekAtWidget(peekTime);
                        (Behaviour as Behaviours.CustomerBehaviour).NameTag.PeekAtWidget(peekTime);
                    }
                    break;
            }
            if(CanRunMinigame)
            {
                HideThoughtBubble();

                // Disable mini bounce to get this customer's attention
                _hintManager.SoftGuidance.RemoveTargetToGuideTowards(_customerInstance.Behaviour.transform);

                CanRunMinigame = false;

                // In furniture mode the offer is still consumed and the guidance removed, but no
                // minigame is created.
                if (!_furnitureManager.IsFurnitureModeActive())
                {
                    _minigameManager.CreateMinigame(_customerInstance, _pendingMinigame);
                }
            }
        }

        /// <summary>
        /// Shows the customer as selected: waiting pose, focused bubble and visible name tag.
        /// </summary>
        private void SetWaiting()
        {
            Animator.SetMode(Enums.AnimationMode.Waiting);
            BehaviourThoughtBubble.SetFocus(true);
            (Behaviour as Behaviours.CustomerBehaviour).NameTag.SetWidgetActive(true);
        }

        /// <summary>
        /// Hides the scroll view and, when this customer is still its target, restores the selected
        /// waiting pose.
        /// </summary>
        public void HandleBackButton()
        {
            _scrollViewManager.HideScrollView(true);
            if (_scrollViewManager.GetTargetCustomer() == Behaviour as Behaviours.CustomerBehaviour)
            {
                SetWaiting();
            }
        }
        
        public override void BehaviourHasReachedTarget()
        {
            Animator.SetAnimationSpeedModifier(1);
        }


        /// <summary>
        /// Clears selection visuals and the tap collider; only a customer waiting for service drops
        /// back to idle, so other actions keep their animation.
        /// </summary>
        public void Deselect()
        {
            (Behaviour as Behaviours.CustomerBehaviour).SetGlowActive(false);
            (Behaviour as Behaviours.CustomerBehaviour).IsSelected = false;
            (Behaviour as Behaviours.CustomerBehaviour).InteractionCollider.enabled = false;
            (Behaviour as Behaviours.CustomerBehaviour).NameTag.SetWidgetActive(false);
            _scrollViewManager.CloseCloseAllWindowsContainer();
            BehaviourThoughtBubble.SetFocus(false);
            if(CurrentAction == Enums.CustomerAction.WaitForService)
            {
                Animator.SetMode(Enums.AnimationMode.Idle);
            }
            
        }

        /// <summary>
        /// The base amount is paid by Pay and the bonus by RunPayBonus.
        /// </summary>
        public void SetRewardAmount(int baseAmount, int bonusAmount)
        {
            InteractionBaseReward = baseAmount;
            InteractionBonusReward = bonusAmount;
        }

        /// <summary>
        /// Marks the customer as paid, which moves DetermineNextAction from paying to leaving, and
        /// spawns the base heart collectible with the customer and cat details. Needs a cat
        /// interaction to be assigned.
        /// </summary>
        private void Pay()
        {
            bool triggerCustomerBio = false;
            // Four is the paragraph cap in UnlockNewCatTrait, so the bio is triggered only for a
            // VIP with every paragraph unlocked.
            if (_customerInstance.IsVIPInstance && (_customerInstance as Instances.VIPCustomerInstance).NoParagraphsUnlocked == 4)
            {
                triggerCustomerBio = true;
            }

            _customerInstance.Paid = true;
            Instances.CatInstance catInstance = (InteractionInstance as Instances.CatInteractionInstance)._catInstance;
            _collectibleManager.CreateCollectible(Enums.Currency.Hearts, InteractionBaseReward, 
                Behaviour.transform.position, false, _customerManager.GetCustomerParts(_customerInstance), catInstance.ItemID, _customerManager.GetCustomerName(_customerInstance), 
                (InteractionInstance as Instances.CatInteractionInstance).SessionTime,
                triggerCustomerBio);
            (Behaviour as Behaviours.CustomerBehaviour).CustomerTimer.SetWidgetActive(false);
        }

        private bool ShouldPayBonus()
        {
            return (!_customerInstance.PaidBonus && InteractionBonusReward > 0);
        }

        /// <summary>
        /// Pays the bonus at most once per customer, and only when a bonus above zero was set; the
        /// collectible spawns at the cat's orange heart and is locked to the orange heart sprite.
        /// </summary>
        public void RunPayBonus(Behaviours.CatBehaviour cat)
        {
            if(ShouldPayBonus())
            {
                Vector2 worldPos = cat.RewardHeartsRenderer.OrangeHeart.transform.position;
                CollectibleBehaviour collectibleBehaviour = _collectibleManager.CreateCollectible(Enums.Currency.Hearts, InteractionBonusReward, worldPos, true);
                collectibleBehaviour.CollectibleInstance.CatID = (cat.ItemInstance as Instances.CatInstance).ItemID;
                collectibleBehaviour.SetAmountTextForBonusHearts();
                collectibleBehaviour._itemIcon.sprite = _resourceManager.GetSpriteFromCurrency("HeartOrange");
                collectibleBehaviour.IconLock = true;

                _customerInstance.PaidBonus = true;
                    
            }
        }

        /// <summary>
        /// Turns the customer toward the cat and switches to the listening reaction; a repeat while
        /// already reacting does not restart it.
        /// </summary>
        public void CatActingPlayfulToThisCustomer(bool shouldFaceLeft)
		{
            (Animator as CustomerAnimator).SetFaceLeft(shouldFaceLeft);

            SetCurrentAction(Enums.CustomerAction.ReactToPlayfulCat);
        }

        /// <summary>
        /// Raises RespondingToPlayfulCat for exactly the length of the listening animation, then
        /// hands control back to Tick.
        /// </summary>
        IEnumerator RespondToPlayfulCat()
		{
            RespondingToPlayfulCat = true;
            yield return new WaitForSeconds((Animator as CustomerAnimator).PlayAnimationAndGetDuration("Talk_Listen"));
            RespondingToPlayfulCat = false;

            SetCurrentAction(Enums.CustomerAction.Unsure);

        }

        /// <summary>
        /// Reveals newly unlocked bio paragraphs when this VIP's own panel opens after its first
        /// session; recording the revealed count stops UnlockNewCatTrait from reopening the panel
        /// for the same paragraph.
        /// </summary>
        void HandleCustomerBioOpened(CustomerBioPanel bioPanel)
        {
            if (_customerInstance.IsVIPInstance && bioPanel.CustomerInstance == _customerInstance)
            {
                var vipInstance = _customerInstance as Instances.VIPCustomerInstance;
                if (vipInstance.NoFieldsRevealed < vipInstance.NoParagraphsUnlocked && vipInstance.HasDoneFirstSession)
                {
                    // Passes the index of the newest paragraph: with three paragraphs unlocked,
                    // fields up to index 2 fade in.
                    bioPanel.FadeInFields(vipInstance.NoParagraphsUnlocked-1);
                    vipInstance.NoFieldsRevealed = vipInstance.NoParagraphsUnlocked;
                }
            }
        }

        /// <summary>
        /// Rebinds the bubble to the head bone each time it is shown, and picky customers get a red
        /// attention icon to match their red trait text.
        /// </summary>
        public override void DisplayThoughtBubble()
        {
            base.DisplayThoughtBubble();
            BehaviourThoughtBubble.SetTargetBone(Behaviour.transform, Animator as CustomerAnimator, _customerHeadBoneName);

            if (_customerInstance.IsPicky)
            {
                (BehaviourThoughtBubble as Behaviours.ThoughtBubble).SetAttentionIconTint(Managers.ColourReference.GetColour(ColourEnum.UnaffordableRed));
            }
        }

        public void MoveInterrupt()
        {
            Behaviour.CancelMove();
        }

        public void AnimatorInterrupt()
        {
            Animator.SetMode(Enums.AnimationMode.Idle);
        }

        public void AIInterrupt()
        {
            CurrentAction = Enums.CustomerAction.Unsure;
        }

        /// <summary>
        /// Stops movement, resets the animation to idle and returns control to Tick, in that order.
        /// </summary>
        public void FullInterrupt()
        {
            MoveInterrupt();
            AnimatorInterrupt();
            AIInterrupt();
        }



        /// <summary>
        /// Non-VIP customers register for all five minigame types; asking to enable for a VIP
        /// deregisters instead, so VIPs never get minigames.
        /// </summary>
        public override void SetMinigamesEnabled(bool enabled)
        {
            if(enabled && !_customerInstance.IsVIPInstance)
            {
                _minigameManager.RegisterForMinigame(Enums.MinigameType.Coffee, _customerInstance);
                _minigameManager.RegisterForMinigame(Enums.MinigameType.MakeSalad, _customerInstance);
                _minigameManager.RegisterForMinigame(Enums.MinigameType.MakeSundae, _customerInstance);
                _minigameManager.RegisterForMinigame(Enums.MinigameType.MakeSmoothie, _customerInstance);
                _minigameManager.RegisterForMinigame(Enums.MinigameType.MakeWaffles, _customerInstance);
            }
            else
            {
                //Removes all performed minigames. Used when finishing other interactions 
                _minigameManager.DeregisterForAllMinigames(_customerInstance);
            }
        }

        /// <summary>
        /// The level widget is shown only for ordinary customers, since picky customers and VIPs
        /// shown as VIP state their wishes in the thought bubble instead.
        /// </summary>
        private bool ShouldDisplayLevelRenderer()
        {
            return (!_customerInstance.IsPicky && !_customerManager.VIPCustomerShouldAppearAsVIP(_customerInstance));
        }

        /// <summary>
        /// Removes the handlers Setup added for furniture and snapshot modes and deregisters
        /// minigames; with no Behaviour it returns without doing anything.
        /// </summary>
        public override void Unsubscribe()
        {
            if (Behaviour == null)
            {
                return;//Can happen if the whole scene is destroyed, e.g. on iOS sleep
            }
            _furnitureManager.OnFurnitureModeSet -= Behaviour.HandleFurnitureModeSet;
            _snapshotModeUIController.OnShown -= Behaviour.HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden -= Behaviour.HandleSnapshotModeExited;
            SetMinigamesEnabled(false);
        }

        /// <summary>
        /// Interrupts movement, animation and decisions and drops the interaction before the base
        /// class releases the AI.
        /// </summary>
        public override void Release()
        {
            FullInterrupt();
            InteractionInstance = null;
            base.Release();
        }
    }
}
