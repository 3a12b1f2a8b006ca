/*
 * Drives one cat's autonomous behaviour in the café as a state machine built on coroutines. Tick
 * waits for interactions to load. Whenever the action is Unsure, it calls DetermineNextAction,
 * which runs a prioritised series of checks and hands the winner to SetCurrentAction.
 * SetCurrentAction stops the running coroutine and starts the one for the new action, and most
 * coroutines end by setting the action back to Unsure so the next tick chooses again. Customer
 * interactions, minigame requests and mini interactions break into this loop through the public
 * Start methods and tap handlers, which keep their own coroutine slots and flags. Furniture use is
 * coordinated through the Occupied flag on FurnitureInteraction points and the cat's renderer
 * sorting orders, and Setup must run after injection and after Animator and Behaviour are
 * assigned.
 */
using UnityEngine;
using CatCafe.Instances;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Animators;
using System.Collections;
using CatCafe.Data;
using System.Collections.Generic;
using System;
using Zenject;
using System.Linq;
using Runaway.Extensions;
using Spine;

namespace CatCafe.AI
{
    /// <summary>
    /// Holds the per-cat decision state; managers arrive through Zenject injection in Initialise.
    /// </summary>
    public class CatAI : AIBase
    {
        /// <summary>
        /// Destination for MoveToPoint; set by FindRandomValidPoint and by the BeginWalk and
        /// BeginRun methods before movement starts.
        /// </summary>
        public Vector2 TargetPoint;
        /// <summary>
        /// Interaction types a cat can sleep on, passed to UnoccupiedFurnitureInteractionPoints in
        /// RunSleepOnFurniture; they are the same two types WantsToSleepOnFurniture looks for.
        /// </summary>
        private static List<FurnitureInteractionType> _catSleepInteractionTypes = new List<FurnitureInteractionType>(){
                                                                                    FurnitureInteractionType.Sleeping,
                                                                                    FurnitureInteractionType.CatSleep_Backing,
                                                                                     };
        public Vector2 TargetOffset = new Vector2(-0.8f, 0.0f);

        /// <summary>
        /// Probabilities here are compared with UnityEngine.Random.value, which lies in 0..1, so
        /// 0.15 means about a 15% chance on each roll.
        /// </summary>
        public const float P_SCRATCH = .15f;
        public const float P_SLEEP_FURNITURE = .2f;
        const float P_INTERACTIVE_FURNITURE = .2f;

        public const float P_RUN = .2f;
        const float P_ACT_PLAYFUL = .2f;
        const float P_ACT_GOOFY = .3f;

        /// <summary>
        /// Measured on TimeManager's clock in RunWaitForMinigame, not in Unity frame time.
        /// </summary>
        const int MAX_SECS_TO_WAIT_FOR_MINIGAME = 25;

        /// <summary>
        /// Used by RunWait: with chance P_SLEEP the cat sleeps for SLEEP_FOR_SECONDS, otherwise it
        /// sits for SIT_IDLE_SECONDS.
        /// </summary>
        const float P_SLEEP = .2f;
        const float SLEEP_FOR_SECONDS = 30f;
        const float SIT_IDLE_SECONDS = 8f;

        /// <summary>
        /// Bounds for UnityEngine.Random.Range(float, float), which picks how long a scratch post
        /// or interactive furniture use lasts.
        /// </summary>
        const float FURNITURE_INTERACT_MIN_SECONDS = 40f;
        const float FURNITURE_INTERACT_MAX_SECONDS = 80f;

        /// <summary>
        /// Tick acts only when this is Unsure. Coroutines often write this field directly when they
        /// finish, so that the next Tick picks a new action without going through SetCurrentAction.
        /// </summary>
        protected CatAction _currentAction;

        /// <summary>
        /// Offset from a CatSleep_Backing point to where the cat stands before entering it and
        /// after leaving it: 0.8 units below the point.
        /// </summary>
        Vector2 SleepBackingOffsetVector = new Vector2(0f, -0.8f);
        public CatAction CurrentAction
        {
            get { return _currentAction; }
            set
            {
                _currentAction = value;
            }
        }
        /// <summary>
        /// Furniture point currently claimed by this cat; while it is set, the point's Occupied
        /// flag is true. FullInterrupt or StopInteractingWithFurniture clears it.
        /// </summary>
        public FurnitureInteraction TargetFurnitureInteraction;
        /// <summary>
        /// Non-null while the cat is in a customer interaction; DetermineNextAction puts it ahead
        /// of everything except dragging.
        /// </summary>
        public InteractionInstance InteractionInstance;

        #region Injected
        protected ThoughtBubbleManager _thoughtBubbleManager;
        protected CatBehaviour _catBehaviour;
        protected WorldManager _worldManager;
        protected NavigationManager _navigationManager;
        protected FurnitureManager _furnitureManager;
        protected TimeManager _timeManager;
        protected MinigameManager _minigameManager;
        protected CatInstance _catInstance;
        protected HintsManager _hintManager;
        protected MinigameInitiatorManager _minigameInitiatorManager;
        protected FurnitureRoot _furnitureRoot;
        protected CollectibleManager _collectibleManager;
        protected WorldBounds _worldBounds;
        protected SnapshotModeUIController _snapshotModeUIController;
        protected StartableManager _startableManager;
        protected InteractionManager _interactionManager;
        #endregion
        /// <summary>
        /// Coroutine for the current CatAction, which SetCurrentAction stops before starting the
        /// next. Minigame and mini-interaction waits live in separate fields, so changing action
        /// leaves them running.
        /// </summary>
        protected Coroutine _currentRunningCoroutine;
        protected Coroutine _minigameCoroutine;
        protected Coroutine _miniInteractionCoroutine;
        /// <summary>
        /// Pending mini interaction type; RunCompleteMiniInteraction reads it to choose the reward
        /// animation.
        /// </summary>
        protected MiniInteraction _currentMiniInteraction = MiniInteraction.None;
        /// <summary>
        /// False until SetCurrentAction first changes the action; Wander reads it to add a random
        /// delay to a first wander.
        /// </summary>
        bool _hasDoneInitialAction = false;
        /// <summary>
        /// Set by Wander and RunActGoofy and cleared by RunWait. While it is true,
        /// DetermineNextAction chooses Wait, so a wander or goofy act is followed by a rest unless
        /// the cat is dragged or joins a customer interaction first.
        /// </summary>
        protected bool _isTired = false;
        /// <summary>
        /// True while a minigame request is open and waiting for a tap. HandleBehaviourTap clears
        /// it, which also ends RunWaitForMinigame's loop.
        /// </summary>
        bool _canRunMinigame = false;
        /// <summary>
        /// True from StartWaitingForMiniInteraction until the mini interaction completes or
        /// expires; while set, taps are routed to HandleCollectibleChildTapped.
        /// </summary>
        bool _isWaitingForMiniInteraction = false;
        /// <summary>
        /// Skeleton bone named by _catHeadName, looked up in Setup; it is null if the skeleton has
        /// no such bone.
        /// </summary>
        Bone _catHead;
        string _catHeadName = "Head";
        protected CollectibleAI _hoveringCollectible;
        /// <summary>
        /// Minigame chosen in StartWaitingForMinigame; HandleBehaviourTap creates it when the cat
        /// is tapped.
        /// </summary>
        MinigameType _pendingMinigame;

        /// <summary>
        /// Called by the container and by the protected constructor, which passes null for the last
        /// five managers.
        /// </summary>
        [Inject]
        public void Initialise(WorldManager worldManager, NavigationManager navigationManager, FurnitureManager furnitureManager, ThoughtBubbleManager thoughtBubbleManager, TimeManager timeManager, MinigameManager minigameManager, HintsManager hintManager, MinigameInitiatorManager minigameInitiatorManager, FurnitureRoot furnitureRoot, CollectibleManager collectibleManager, WorldBounds worldBounds, SnapshotModeUIController snapshotModeUIController, StartableManager startableManager, InteractionManager interactionManager)
        {
            _worldManager = worldManager;
            _navigationManager = navigationManager;
            _furnitureManager = furnitureManager;
            _timeManager = timeManager;
            _minigameManager = minigameManager;
            _hintManager = hintManager;
            _minigameInitiatorManager = minigameInitiatorManager;
            _furnitureRoot = furnitureRoot;
            _collectibleManager = collectibleManager;
            _worldBounds = worldBounds;
            _snapshotModeUIController = snapshotModeUIController;
            _startableManager = startableManager;
            _interactionManager = interactionManager;

            _thoughtBubbleManager = thoughtBubbleManager;
        }

        /// <summary>
        /// Used when the container or Factory builds the AI; Animator and Behaviour must be
        /// assigned before Setup is called.
        /// </summary>
        public CatAI()
        {
        }

        /// <summary>
        /// For subclasses built by a factory with their animator and behaviour; the container's
        /// Initialise call afterwards sets the managers not passed here.
        /// </summary>
        protected CatAI(AnimatorBase animator, BehaviourBase behaviour, WorldManager worldManager, NavigationManager navigationManager, FurnitureManager furnitureManager, ThoughtBubbleManager thoughtBubbleManager, TimeManager timeManager, MinigameManager minigameManager, HintsManager hintManager, MinigameInitiatorManager minigameInitiatorManager, FurnitureRoot furnitureRoot)
        {
            Initialise(worldManager, navigationManager, furnitureManager, thoughtBubbleManager, timeManager, minigameManager, hintManager, minigameInitiatorManager, furnitureRoot, null, null, null, null, null);
            Animator = animator;
            Behaviour = behaviour;
            // Both casts throw InvalidCastException if the behaviour is not a CatBehaviour or its
            // item is not a CatInstance.
            _catBehaviour = (CatBehaviour)behaviour;
            _catInstance = (CatInstance)behaviour.ItemInstance;
        }

        /// <summary>
        /// Caches the cat-specific behaviour and instance, builds the thought bubble, finds the
        /// head bone, registers minigames and subscribes to furniture and snapshot events.
        /// Unsubscribe reverses these subscriptions.
        /// </summary>
        public void Setup()
        {
            _catBehaviour = (CatBehaviour)Behaviour;
            _catInstance = ((CatInstance)Behaviour.ItemInstance);

            BehaviourThoughtBubble = _thoughtBubbleManager.CreateEmptyThoughtBubble(Behaviour);
            BehaviourThoughtBubble.BoneOffset = new Vector2(0.3f, 1f);
            BehaviourThoughtBubble.BubbleOffset = new Vector2(P_ACT_GOOFY, 1.5f);
            BehaviourThoughtBubble.SetTarget(Behaviour.transform);
            // The bubble starts hidden; DisplayThoughtBubble shows it when a minigame request
            // begins.
            HideThoughtBubble();

            // Looks up the head bone by name in the Spine skeleton; the reward hearts and the
            // hovering collectible follow it.
            _catHead = ((CatAnimator)Animator).SkeletonAnimation.Skeleton.Bones.Where(i => i.Data.Name == _catHeadName).FirstOrDefault();

            _catBehaviour.RewardHeartsRenderer.StartFollowBehaviour(_catBehaviour, _catHead, new Vector2(0f, 1f));

            // Registers the cat for Brush, CleanPawPrints, GiveCatTreat and ThrowCatTreat from the
            // start.
            SetMinigamesEnabled(true);

            _furnitureManager.OnFurnitureModeSet += BehaviourThoughtBubble.HandleFurnitureModeSet;
            _furnitureManager.OnFurnitureModeSet += HandleFurnitureModeSet;

            _snapshotModeUIController.OnShown += Behaviour.HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden += Behaviour.HandleSnapshotModeExited;

            // Applies the furniture mode already in force at setup, so the behaviour matches it
            // without waiting for the next event.
            HandleFurnitureModeSet(_furnitureManager.IsFurnitureModeActive());
        }

        /// <summary>
        /// Decisions happen only while the action is Unsure. Any other action is left to its
        /// coroutine, which returns to Unsure when it is done.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            // Nothing runs until interactions have loaded, and a message is logged every frame
            // until then.
            if (!_interactionManager.InteractionsLoaded)
            {
                Debug.Log("Waiting for interactions to load");
                return;
            }
            if(CurrentAction == CatAction.Unsure)
            {
                DetermineNextAction();
            }
        }

        public void MoveInterrupt()
        {
            Behaviour.CancelMove();
        }

        /// <summary>
        /// Setting Unsure makes SetCurrentAction stop the current action coroutine and lets the
        /// next Tick choose again.
        /// </summary>
        public void AIInterrupt()
        {
            SetCurrentAction(CatAction.Unsure);
        }

        public void AnimatorInterrupt()
        {
            Animator.SetMode(AnimationMode.Idle);
        }

        /// <summary>
        /// Stops movement, the current action and the animation, then releases any claimed
        /// furniture point and stops the furniture's cat animation if the furniture is interactive.
        /// Unlike StopInteractingWithFurniture, it neither resets sorting orders nor re-enables
        /// minigames.
        /// </summary>
        public void FullInterrupt()
        {
            MoveInterrupt();
            AIInterrupt();
            AnimatorInterrupt();
            if (TargetFurnitureInteraction != null)
            {
                TargetFurnitureInteraction.Occupied = false;
                var component = TargetFurnitureInteraction.FurnitureBehaviour.GetComponent<InteractiveFurnitureBehaviour>();
                if (component != null)
                {
                    component.InteractiveFurnitureAnimator.StopCatInteraction();
                }
                TargetFurnitureInteraction = null;
            }
        }

        /// <summary>
        /// Checks run in priority order and each random check rolls on its own, so later options
        /// come up less often than their constants alone suggest. Example with a free sleeping
        /// spot: furniture interaction 0.2, sleeping 0.8 × 0.2 = 0.16, scratching 0.64 × 0.15 =
        /// 0.096 of decisions.
        /// </summary>
        public virtual void DetermineNextAction()
        {
            if (_catBehaviour.IsDragging)
            {
                SetCurrentAction(CatAction.Disabled);
            }
            else if (InteractionInstance != null)
            {
                SetCurrentAction(CatAction.InteractWithCustomer);
            }
            else if (_isTired)
            {
                SetCurrentAction(CatAction.Wait);
            }
            else if (WantsToInteractWithInteractiveFurniture())
            {
                SetCurrentAction(CatAction.InteractWithFurniture);
            }
            else if (WantsToSleepOnFurniture())
            {
                SetCurrentAction(CatAction.SleepOnFurniture);
            }
            else if (WantsToScratchPost())
            {
                SetCurrentAction(CatAction.ScratchPost);
            }
            else if (ShouldActPlayful())
            {
                SetCurrentAction(CatAction.ActPlayful);
            }
            else if (ShouldActGoofy())
            {
                SetCurrentAction(CatAction.ActGoofy);
            }
            else if (FindRandomValidPoint())
            {
                SetCurrentAction(CatAction.MoveToPoint);
            }
            else
            {
                SetCurrentAction(CatAction.Wait);
            }
        }

        /// <summary>
        /// Does nothing when the action is unchanged, so asking for the current action again does
        /// not restart its coroutine. Otherwise it stops the running action coroutine, plays a jump
        /// down when leaving UpOnSurface, and starts the coroutine for the new action. Actions
        /// without a case below, such as Unsure, start none.
        /// </summary>
        public virtual void SetCurrentAction(CatAction action)
        {
            if (action != _currentAction)
            {
                if (_currentRunningCoroutine != null)
                {
                    Behaviour.StopCoroutine(_currentRunningCoroutine);
                }

                switch (CurrentAction)
                {
                    case CatAction.UpOnSurface:
                        Animator.SetMode(AnimationMode.Jumping_Down);
                        break;
                    default:
                        break;
                }

                // The first switch reads the old action, so the field is replaced only here,
                // between the two switches.
                CurrentAction = action;
                switch (CurrentAction)
                {
                    case CatAction.Disabled:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunDisable());
                        break;
                    case CatAction.MoveToPoint:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(Wander());
                        break;
                    case CatAction.InteractWithCustomer:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunInteractWithCustomer());
                        break;
                    case CatAction.SleepOnFurniture:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunSleepOnFurniture());
                        break;
                    case CatAction.ScratchPost:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunScratchPost());
                        break;
                    case CatAction.ActPlayful:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunActPlayful());
                        break;
                    case CatAction.ActGoofy:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunActGoofy());
                        break;
                    case CatAction.Wait:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunWait());
                        break;
                    case CatAction.InteractWithFurniture:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunInteractWithFurniture());
                        break;
                    default:
                        break;
                }
                // Wander's check of this flag runs synchronously inside StartCoroutine above,
                // before the flag is set here. The initial delay therefore applies only when
                // MoveToPoint is the very first action.
                if (!_hasDoneInitialAction)
                {
                    _hasDoneInitialAction = true;
                }
            }
        }

        /// <summary>
        /// Picks a random point in the world area and stores it in TargetPoint for Wander; it
        /// returns true in every case.
        /// </summary>
        protected bool FindRandomValidPoint()
        {
            Vector2 point = _navigationManager.FindRandomPointInWorldArea();
            TargetPoint = point;
            return true;
        }

        protected bool WantsToScratchPost()
        {
            // About a 15% chance per call.
            return UnityEngine.Random.value < P_SCRATCH;
        }

        protected bool ShouldActPlayful()
        {
            // Only the first trait counts; a first trait other than Playful returns false without
            // rolling.
            if (((CatItemData)_catInstance.Data).Traits[0] != CatTrait.Playful)
            { return false; }
            return UnityEngine.Random.value <= P_ACT_PLAYFUL;
        }

        protected bool ShouldActGoofy()
        {
            // Returns false while tired or when the first trait is not Goofy; otherwise it
            // succeeds about 30% of the time.
            if ((_isTired) || (((CatItemData)_catInstance.Data).Traits[0] != CatTrait.Goofy))
            { return false; }
            return UnityEngine.Random.value <= P_ACT_GOOFY;
        }

        /// <summary>
        /// Rolls first, then needs at least one unoccupied Sleeping or CatSleep_Backing point among
        /// all FurnitureInteraction components under the furniture root. RunSleepOnFurniture then
        /// picks from the furniture manager's unoccupied points of those types.
        /// </summary>
        protected bool WantsToSleepOnFurniture()
        {
            if (UnityEngine.Random.value > P_SLEEP_FURNITURE)
            {
                return false;
            }
            foreach (var interaction in _furnitureRoot.GetComponentsInChildren<FurnitureInteraction>())
            {
                if (interaction.InteractionType == FurnitureInteractionType.Sleeping || interaction.InteractionType == FurnitureInteractionType.CatSleep_Backing)
                {
                    if (!interaction.Occupied)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected bool WantsToInteractWithInteractiveFurniture()
        {
            // About a 20% chance per call; whether a CatInteract point exists is checked later, in
            // RunInteractWithFurniture.
            return UnityEngine.Random.value <= P_INTERACTIVE_FURNITURE;
        }

        /// <summary>
        /// The shorter overloads default forceMove and nextBest to false.
        /// </summary>
        public void BeginWalkToPoint(Vector2 targetPoint)
        {
            BeginWalkToPoint(targetPoint, false);
        }

        public void BeginWalkToPoint(Vector2 targetPoint, bool forceMove)
        {
            BeginWalkToPoint(targetPoint, forceMove, false);
        }

        /// <summary>
        /// Refuses to move while the cat is on a customer's bone or its cat interaction is
        /// suspending or concluding, and then leaves TargetPoint unchanged. Otherwise it records
        /// the target, starts a walk at speed factor 1 and sets the walking animation; forceMove
        /// and nextBest go to Behaviour.BeginMoveToPoint as given.
        /// </summary>
        public void BeginWalkToPoint(Vector2 targetPoint, bool forceMove, bool nextBest)
        {
            var catInteraction = InteractionInstance as CatInteractionInstance;
            if (catInteraction != null)
            {
                if (((CatBehaviour)Behaviour).IsAttachedToCustomerBone || catInteraction.InteractionShouldSuspend || catInteraction.InteractionShouldConclude)
                { return; }
            }

            TargetPoint = targetPoint;
            Behaviour.BeginMoveToPoint(targetPoint, MovementType.Walk, forceMove, 1f, nextBest);

            Animator.SetMode(AnimationMode.Walking);
        }


        public void BeginRunToPoint(Vector2 targetPoint)
        {
            BeginRunToPoint(targetPoint, false);
        }

        public void BeginRunToPoint(Vector2 targetPoint, bool forceMove)
        {
            BeginRunToPoint(targetPoint, forceMove, false);
        }

        /// <summary>
        /// Same guard and steps as the walking version, but with MovementType.Run and the running
        /// animation.
        /// </summary>
        public void BeginRunToPoint(Vector2 targetPoint, bool forceMove, bool nextBest)
        {
            var catInteraction = InteractionInstance as CatInteractionInstance;
            if (catInteraction != null)
            {
                if (((CatBehaviour)Behaviour).IsAttachedToCustomerBone || catInteraction.InteractionShouldSuspend || catInteraction.InteractionShouldConclude)
                { return; }
            }

            TargetPoint = targetPoint;
            Behaviour.BeginMoveToPoint(targetPoint, MovementType.Run, forceMove, 1f, nextBest);

            Animator.SetMode(AnimationMode.Running);
        }

        /// <summary>
        /// Same guard. The behaviour then finds the nearest free spot; Walk gets the walking
        /// animation and any other movement type gets the running one.
        /// </summary>
        public void BeginMoveToClosestFreePoint(MovementType movementType, float movementSpeed)
        {
            var catInteraction = InteractionInstance as CatInteractionInstance;
            if (catInteraction != null)
            {
                if (((CatBehaviour)Behaviour).IsAttachedToCustomerBone || catInteraction.InteractionShouldSuspend || catInteraction.InteractionShouldConclude)
                { return; }
            }

            Behaviour.MoveToClosestFreeSpace(movementType, movementSpeed);

            Animator.SetMode(movementType == MovementType.Walk ? AnimationMode.Walking : AnimationMode.Running);
        }

        /// <summary>
        /// Snaps the cat onto the customer's stored position and turns off Brush and GiveCatTreat
        /// while the interaction runs. It then waits frame by frame until the interaction concludes
        /// or is suspended. On conclusion it clears InteractionInstance, restores those minigames
        /// and steps off an occupied spot. On suspension InteractionInstance stays set, so the next
        /// decision returns to this coroutine.
        /// </summary>
        IEnumerator RunInteractWithCustomer()
        {
            var customerItemInstance = InteractionInstance.GetCustomerInstance();
            Behaviour.transform.position = new Vector2(customerItemInstance.PositionX, customerItemInstance.PositionY);
            SetNonInteractionMinigamesEnabled(false);
            while (!InteractionInstance.InteractionHasConcluded && !InteractionInstance.InteractionIsSuspended)
            {
                yield return 0;
            }
            if (InteractionInstance.InteractionHasConcluded == true)
            {
                InteractionInstance = null;
                SetNonInteractionMinigamesEnabled(true);
                if (!_navigationManager.IsPointFree(Behaviour.transform.position))
                {
                    ((CatBehaviour)Behaviour).MoveToClosestFreeSpace();
                }
            }
            // Written directly rather than through SetCurrentAction so that this coroutine is not
            // stopped; Tick chooses the next action.
            _currentAction = CatAction.Unsure;
        }

        /// <summary>
        /// Holds the dragging animation until the drag ends, then hands control back to Tick.
        /// </summary>
        protected IEnumerator RunDisable()
        {
            Animator.SetMode(AnimationMode.Dragging);

            //dragging logic
            while (_catBehaviour.IsDragging)
            {
                yield return null;
            }

            _currentAction = CatAction.Unsure;
        }

        /// <summary>
        /// Picks a customer, runs and then walks to stand beside them, and plays the playful
        /// animation, with minigames off throughout. Eligible customers have desired traits, are
        /// unpaired, have a behaviour and are not selected; those wanting Playful are preferred. If
        /// no customer qualifies, the coroutine only re-enables minigames and returns to Unsure.
        /// </summary>
        protected IEnumerator RunActPlayful()
        {
            SetMinigamesEnabled(false);

            var possibleCustomerTargets = _worldManager.GetAllCustomersInWorld()
                                         .Where(i => i.DesiredTraits != null
                                               && !i.HasPaired
                                               && i.Behaviour != null
                                               && !i.Behaviour.IsSelected)
                                         .ToList();
            if (possibleCustomerTargets.Count > 0)
            {
                var playfulTargets = possibleCustomerTargets
                                     .Where(i => i.DesiredTraits.Contains(CatTrait.Playful))
                                     .ToList();
                CustomerInstance chosenCustomer = null;
                if (playfulTargets.Count > 0)
                {
                    chosenCustomer = playfulTargets.RandomItem();
                }
                // playfulTargets can be empty, which leaves chosenCustomer null; the fallback then
                // draws from the whole list, which is non-empty here.
                if (chosenCustomer == null)
                {
                    chosenCustomer = possibleCustomerTargets.RandomItem();
                }

                var customerAI = chosenCustomer.Behaviour.AI as CustomerAI;

                Vector2 customerLocation = chosenCustomer.Behaviour.transform.position;
                var viablePoints = GetViablePlayfulTargetPositions(customerLocation);
                if (!viablePoints.Any())
                {
                    SetCurrentAction(CatAction.Unsure);
                    yield break;
                }
                Vector2 currentPoint = GetNearestPointInList(Behaviour.transform.position, viablePoints);

                // Clamps the spot into world bounds. forceMove is on when the cat itself is out of
                // bounds, so it can still move back in.
                var worldBoundsPoint = _worldBounds.GetClosestInBoundsPoint(currentPoint);
                BeginRunToPoint(worldBoundsPoint, !_worldBounds.IsPointInBounds(Behaviour.transform.position));

                while (!Behaviour.HasReachedTarget)
                {
                    // If the customer pairs or is already responding to a playful cat,
                    // FullInterrupt sets Unsure, and SetCurrentAction stops this coroutine.
                    if (chosenCustomer.HasPaired || customerAI.RespondingToPlayfulCat)
                    {
                        FullInterrupt();
                    }
                    yield return null;
                }

                // Recomputed because the customer may have moved during the run; this second leg
                // is a forced walk to the final spot.
                customerLocation = chosenCustomer.Behaviour.transform.position;
                viablePoints = GetViablePlayfulTargetPositions(customerLocation);
                if (!viablePoints.Any())
                {
                    SetCurrentAction(CatAction.Unsure);
                    yield break;
                }
                currentPoint = GetNearestPointInList(Behaviour.transform.position, viablePoints);
                BeginWalkToPoint(currentPoint, true);

                while (!Behaviour.HasReachedTarget)
                {
                    if (chosenCustomer.HasPaired || customerAI.RespondingToPlayfulCat)
                    {
                        FullInterrupt();
                    }
                    yield return null;
                }

                // The cat faces the customer, and the customer is passed the opposite of the cat's
                // facing flag.
                bool facingLeft = customerLocation.x < Behaviour.transform.position.x;
                Animator.SetFaceLeft(facingLeft);
                (chosenCustomer.Behaviour.AI as CustomerAI).CatActingPlayfulToThisCustomer(!facingLeft);

                // Waits for the full length of the Pers_Playful animation before finishing.
                yield return new WaitForSeconds(((CatAnimator)Animator).PlayAnimationAndGetDuration("Pers_Playful"));
            }

            SetMinigamesEnabled(true);
            SetCurrentAction(CatAction.Unsure);
        }

        /// <summary>
        /// Candidate spots lie 0.65 units left and right of the customer and are kept only if the
        /// navigation manager reports them free. Example: a customer at (2, 1) gives (1.35, 1) and
        /// (2.65, 1). The list can be empty.
        /// </summary>
        List<Vector2> GetViablePlayfulTargetPositions(Vector2 customerLocation)
        {
            var viablePoints = new List<Vector2>();
            float deltaX = 0.65f;
            Vector2 leftPointFromCustomer = customerLocation + new Vector2(-deltaX, 0f);
            Vector2 rightPointFromCustomer = customerLocation + new Vector2(deltaX, 0f);
            if (_navigationManager.IsPointFree(leftPointFromCustomer))
            {
                viablePoints.Add(leftPointFromCustomer);
            }
            if (_navigationManager.IsPointFree(rightPointFromCustomer))
            {
                viablePoints.Add(rightPointFromCustomer);
            }
            return viablePoints;
        }

        /// <summary>
        /// Plays Pers_Goofy up to three times, dashing sideways each time; a step whose target is
        /// out of bounds is skipped without waiting. It marks the cat tired, so a rest follows.
        /// </summary>
        protected IEnumerator RunActGoofy()
        {
            _isTired = true;
            int goofyLoops = 3;
            float deltaX = 0.8f;
            float waitForMoveSeconds = P_ACT_GOOFY;

            for (int i = 0; i < goofyLoops; i++)
            {
                // The offset is negated whenever the animator reports facing left.
                deltaX = ((CatAnimator)Animator).GetIsFacingLeft() ? -deltaX : deltaX;
                Vector2 targetPoint = Behaviour.transform.position + new Vector3(deltaX, 0f);
                if (_worldBounds.IsPointInBounds(targetPoint))
                {
                    var animationTime = ((CatAnimator)Animator).PlayAnimationAndGetDuration("Pers_Goofy");
                    // Starts the run 0.3 s into the animation and then waits out the rest; a 1.2 s
                    // animation gives 0.3 s plus 0.9 s.
                    yield return new WaitForSeconds(waitForMoveSeconds);
                    Behaviour.BeginMoveToPoint(targetPoint, MovementType.Run, true, 1f);
                    yield return new WaitForSeconds(animationTime - waitForMoveSeconds);
                }
            }

            SetCurrentAction(CatAction.Unsure);
        }

        /// <summary>
        /// On the very first action it waits 0.5 to 2 s before moving. It then marks the cat tired,
        /// runs to TargetPoint with a 20% chance or walks there otherwise, and returns to Unsure on
        /// arrival.
        /// </summary>
        protected IEnumerator Wander()
        {
            if (!_hasDoneInitialAction)
            {
                float initialWaitSeconds = UnityEngine.Random.Range(.5f, 2f);
                yield return new WaitForSeconds(initialWaitSeconds);
            }
            _isTired = true;
            if (UnityEngine.Random.value < P_RUN)
            {
                BeginRunToPoint(TargetPoint);
            }
            else
            {
                BeginWalkToPoint(TargetPoint);
            }

            while (!Behaviour.HasReachedTarget)
            {
                yield return null;
            }
            _currentAction = CatAction.Unsure;
        }

        /// <summary>
        /// Sleeps for 30 s with a 20% chance, otherwise sits for 8 s, then returns to Unsure.
        /// Clearing _isTired at the start lets the next decision pick any action again.
        /// </summary>
        protected IEnumerator RunWait()
        {
            float waitSeconds;
            AnimationMode waitMode;
            if (UnityEngine.Random.value <= P_SLEEP)
            {
                waitSeconds = SLEEP_FOR_SECONDS;
                waitMode = AnimationMode.Sleeping;
            }
            else
            {
                waitSeconds = SIT_IDLE_SECONDS;
                waitMode = AnimationMode.Sitting_Floor;
            }

            _isTired = false;
            Animator.SetMode(waitMode);

            yield return new WaitForSeconds(waitSeconds);

            _currentAction = CatAction.Unsure;
        }

        /// <summary>
        /// Claims the nearest free CatScratch point, walks there, scratches for 40 to 80 s while
        /// standing on it, then releases the point. Minigames are off from the claim until
        /// StopInteractingWithFurniture. With no free point, it only returns to Unsure.
        /// </summary>
        protected IEnumerator RunScratchPost()
        {
            var possibleTargets = _furnitureManager.UnoccupiedFurnitureInteractionPoints(FurnitureInteractionType.CatScratch).ToList();
            if (possibleTargets.Any())
            {
                TargetFurnitureInteraction = FindNearestInteractionPoint(possibleTargets.ToArray());
                TargetFurnitureInteraction.Occupied = true;

                SetMinigamesEnabled(false);

                var targetPoint = TargetFurnitureInteraction.transform.position;
                BeginWalkToPoint(targetPoint, false);

                while (!Behaviour.HasReachedTarget)
                {
                    // If the target was cleared elsewhere, switching to Unsure stops this
                    // coroutine.
                    CheckTargetFurnitureInteractionIsValid();
                    yield return 0;
                }

                if (TargetFurnitureInteraction != null)
                {
                    // Faces left when the point sits to the right of its parent, that is, at a
                    // positive local x.
                    Animator.SetFaceLeft(TargetFurnitureInteraction.transform.localPosition.x > 0);

                    Animator.SetAnimation("Int_Scratch_Pole");
                }

                float interactForSeconds = UnityEngine.Random.Range(FURNITURE_INTERACT_MIN_SECONDS, FURNITURE_INTERACT_MAX_SECONDS);

                float timer = 0f;
                // Ends early if the target is cleared or the cat leaves the point.
                while (timer < interactForSeconds && TargetFurnitureInteraction != null && TargetFurnitureInteractionIsInProximity())
                {
                    timer += Time.deltaTime;
                    yield return null;
                }

                StopInteractingWithFurniture();
            }

            if (TargetFurnitureInteraction != null)
            {
                TargetFurnitureInteraction.Occupied = false;
            }

            SetMinigamesEnabled(true);
            SetCurrentAction(CatAction.Unsure);
        }

        private void CheckTargetFurnitureInteractionIsValid()
        {
            if (TargetFurnitureInteraction == null)
            {
                SetCurrentAction(CatAction.Unsure);
            }
        }

        /// <summary>
        /// True only when the cat's position matches the point within Mathf.Epsilon, which is in
        /// effect an exact match, so any nudge ends the furniture activity.
        /// </summary>
        private bool TargetFurnitureInteractionIsInProximity()
        {
            return (TargetFurnitureInteraction.transform.position - Behaviour.transform.position).magnitude <= Mathf.Epsilon;
        }

        /// <summary>
        /// Expects a free sleeping point, as WantsToSleepOnFurniture found. For CatSleep_Backing
        /// the cat first walks to the spot below the point, takes the furniture's sorting with
        /// offset 4, then force-walks in; for Sleeping it walks straight in and takes the sorting
        /// on arrival. It sleeps 20 to 39 whole seconds, because the int overload of Random.Range
        /// excludes its maximum, then walks out of a backing spot, releases the point and wanders.
        /// </summary>
        protected IEnumerator RunSleepOnFurniture()
        {
            SetMinigamesEnabled(false);

            var possibleTargets = _furnitureManager.UnoccupiedFurnitureInteractionPoints(_catSleepInteractionTypes);
            TargetFurnitureInteraction = possibleTargets.RandomItem();
            TargetFurnitureInteraction.Occupied = true;

            bool forceMove = false;
            switch (TargetFurnitureInteraction.InteractionType)
            {
                case FurnitureInteractionType.CatSleep_Backing:
                    BeginWalkToPoint((Vector2)TargetFurnitureInteraction.transform.position + SleepBackingOffsetVector, false);
                    while (!Behaviour.HasReachedTarget)
                    {
                        yield return null;
                    }
                    forceMove = true;
                    SetAnimatorReference(TargetFurnitureInteraction, 4);
                    break;
                case FurnitureInteractionType.Sleeping:
                    break;
                default:
                    break;
            }

            BeginWalkToPoint(TargetFurnitureInteraction.transform.position, forceMove, true);

            while (!Behaviour.HasReachedTarget)
            {
                CheckTargetFurnitureInteractionIsValid();
                yield return 0;
            }

            Animator.SetMode(AnimationMode.Sleeping);
            switch (TargetFurnitureInteraction.InteractionType)
            {
                case FurnitureInteractionType.Sleeping:
                    SetAnimatorReference(TargetFurnitureInteraction);
                    break;
                default:
                    break;
            }

            float timer = 0;
            float interactForSeconds = UnityEngine.Random.Range(20, 40);
            while (timer < interactForSeconds && TargetFurnitureInteraction != null)
            {
                timer += Time.deltaTime;
                // Being moved off the point releases it, which nulls the target and ends the loop.
                if (!TargetFurnitureInteractionIsInProximity())
                {
                    StopInteractingWithFurniture();
                }
                yield return null;
            }
            if (TargetFurnitureInteraction != null)
            {
                switch (TargetFurnitureInteraction.InteractionType)
                {
                    case FurnitureInteractionType.CatSleep_Backing:
                        BeginWalkToPoint((Vector2)TargetFurnitureInteraction.transform.position + SleepBackingOffsetVector, true);
                        while (!Behaviour.HasReachedTarget)
                        {
                            yield return null;
                        }
                        break;
                    case FurnitureInteractionType.Sleeping:
                        break;
                    default:
                        break;
                }
            }

            // Ends with a wander to a fresh random point instead of returning to Unsure.
            StopInteractingWithFurniture();
            FindRandomValidPoint();
            SetCurrentAction(CatAction.MoveToPoint);
        }

        /// <summary>
        /// Claims a random free CatInteract point, walks there, starts the furniture's cat
        /// animation and stays for 40 to 80 s while on the point, then stops the animation and
        /// releases the point. Whether or not a point exists, it ends by wandering to a random
        /// point.
        /// </summary>
        protected IEnumerator RunInteractWithFurniture()
        {
            var possibleTargets = _furnitureManager.UnoccupiedFurnitureInteractionPoints(FurnitureInteractionType.CatInteract);
            if (possibleTargets.Any())
            {
                TargetFurnitureInteraction = possibleTargets.RandomItem();
                Debug.LogFormat("Target Furniture Interaction: {0}", TargetFurnitureInteraction);
                Debug.LogFormat("Furniture Behaviour: {0}", TargetFurnitureInteraction.FurnitureBehaviour);
                // Expects the furniture to have an InteractiveFurnitureBehaviour; the animator
                // reference is kept so it can be stopped after the loop.
                InteractiveFurnitureAnimatorBase furnitureAnimator = TargetFurnitureInteraction.FurnitureBehaviour.GetComponent<InteractiveFurnitureBehaviour>().InteractiveFurnitureAnimator;
                TargetFurnitureInteraction.Occupied = true;
                bool forceMove = false;
                BeginWalkToPoint(TargetFurnitureInteraction.transform.position, forceMove, true);

                while (!Behaviour.HasReachedTarget)
                {
                    CheckTargetFurnitureInteractionIsValid();
                    yield return 0;
                }

                furnitureAnimator.StartCatInteraction(_catInstance);

                float interactForSeconds = UnityEngine.Random.Range(FURNITURE_INTERACT_MIN_SECONDS, FURNITURE_INTERACT_MAX_SECONDS);

                float timer = 0f;
                while (timer < interactForSeconds && TargetFurnitureInteraction != null && TargetFurnitureInteractionIsInProximity())
                {
                    timer += Time.deltaTime;
                    yield return null;
                }

                furnitureAnimator.StopCatInteraction();

                StopInteractingWithFurniture();
                yield return 0;

            }
            FindRandomValidPoint();
            SetCurrentAction(CatAction.MoveToPoint);
        }

        /// <summary>
        /// Sets the cat's ear, body and head renderers just above the furniture renderer's sorting
        /// order and stops the animator from updating them itself. Example: furniture order 10 with
        /// offset 4 gives ear 14, body 16, head 18; with no offset it gives 10, 12, 14.
        /// StopInteractingWithFurniture restores automatic ordering.
        /// </summary>
        private void SetAnimatorReference(FurnitureInteraction furnitureInteraction, int optionalOffset = 0)
        {
            var furnitureAnimator = furnitureInteraction.transform.parent.GetComponentInChildren<FurnitureAnimator>();
            var furnitureSortingOrder = furnitureAnimator.Renderer.sortingOrder;

            var catAnimator = (CatAnimator)Animator;
            catAnimator.ShouldUpdateRendererSortingOrder = false;
            catAnimator.LEarRenderer.sortingOrder = furnitureSortingOrder + optionalOffset;
            catAnimator.BaseRenderer.sortingOrder = furnitureSortingOrder + optionalOffset + 2;
            catAnimator.HeadRenderer.sortingOrder = furnitureSortingOrder + optionalOffset + 4;
        }

        /// <summary>
        /// Sets the animation for the target point's interaction type, faces left when the point
        /// has a positive local x, then clears the target without releasing its Occupied flag.
        /// </summary>
        private void StartNodeInteraction()
        {
            bool facingLeft = false;

            if (TargetFurnitureInteraction.transform.localPosition.x > 0)
            {
                facingLeft = true;
            }
            else
            {
                facingLeft = false;
            }

            AnimationMode targetAnimationMode = TargetFurnitureInteraction.GetCatAnimationFromInteractionType(TargetFurnitureInteraction.InteractionType);

            Animator.SetMode(targetAnimationMode);
            Animator.SetFaceLeft(facingLeft);

            TargetFurnitureInteraction = null;
        }

        /// <summary>
        /// Undoes all furniture state: default sorting layer, automatic sorting orders, no
        /// reference behaviour, point released, interactive furniture stopped and target cleared.
        /// It also re-enables all minigames, so callers that want them off must disable them again
        /// afterwards.
        /// </summary>
        private void StopInteractingWithFurniture()
        {
            Animator.SetSortingLayer("Default");
            ((CatAnimator)Animator).ShouldUpdateRendererSortingOrder = true;
            ((CatAnimator)Animator).ResetRendererSortingOrders();
            ((CatAnimator)Animator).ReferenceBehaviour = null;

            if (TargetFurnitureInteraction != null)
            {
                TargetFurnitureInteraction.Occupied = false;
                var component = TargetFurnitureInteraction.FurnitureBehaviour.GetComponent<InteractiveFurnitureBehaviour>();
                if (component != null)
                {
                    component.InteractiveFurnitureAnimator.StopCatInteraction();
                }
                TargetFurnitureInteraction = null;
            }
            SetMinigamesEnabled(true);
        }

        /// <summary>
        /// Marks the minigame manager as waiting, drops furniture use and any mini interaction,
        /// then branches by type. CleanPawPrints hands off to a minigame initiator and returns.
        /// Brush, ThrowCatTreat and CatToss make the cat stop, switch to WaitForMinigame and run
        /// the wait coroutine; any other type returns after the cleanup.
        /// </summary>
        public void StartWaitingForMinigame(MinigameType minigameType)
        {
            //Means that the cat isn't in the scene anymore
            if (Behaviour == null)
            {
                Debug.LogWarning("StartWaitingForMinigame Error: Behaviour is null");
                _minigameManager.SetMinigameWaitingToStart(false);
                return;
            }

            _minigameManager.SetMinigameWaitingToStart(true);

            StopInteractingWithFurniture();
            EndMiniInteraction();

            switch (minigameType)
            {
                case MinigameType.CleanPawPrints:
                    _minigameInitiatorManager.CreateMinigameInitiator(_catInstance);
                    return;
                case MinigameType.Brush:
                case MinigameType.ThrowCatTreat:
                case MinigameType.CatToss:
                    break;
                default:
                    return;
            }

            // The action change stops the current action coroutine. The wait runs in
            // _minigameCoroutine, so later action changes leave it running.
            MoveInterrupt();
            SetCurrentAction(CatAction.WaitForMinigame);

            _minigameCoroutine = Behaviour.StartCoroutine(RunWaitForMinigame(minigameType));
        }

        /// <summary>
        /// Picks one of three minigames at random, limited to CleanPawPrints while a customer
        /// interaction is active.
        /// </summary>
        public void StartWaitingForMinigame()
        {
            List<MinigameType> minigames = new List<MinigameType>() { MinigameType.CleanPawPrints, MinigameType.Brush, MinigameType.ThrowCatTreat };

            if (InteractionInstance != null)
            {
                minigames = new List<MinigameType>() { MinigameType.CleanPawPrints };
            }

            StartWaitingForMinigame(minigames.RandomItem());
        }

        /// <summary>
        /// Shows the alert bubble and the sad pose and points soft guidance at the cat. It then
        /// waits up to 25 s on TimeManager's clock until the request is tapped, the cat joins a
        /// customer interaction or the cat is dragged. Every exit cleans up the same way and
        /// returns to Unsure.
        /// </summary>
        IEnumerator RunWaitForMinigame(MinigameType minigameType)
        {
            _pendingMinigame = minigameType;

            DisplayThoughtBubble();
            Animator.SetMode(AnimationMode.Sad);
            _thoughtBubbleManager.SetThoughtBubbleAlert(BehaviourThoughtBubble);

            _hintManager.SoftGuidance.SetTargetToGuideTowards(_catInstance.Behaviour.transform);

            DateTime startWaitingTime = _timeManager.GetTime();
            TimeSpan duration = TimeSpan.FromSeconds(MAX_SECS_TO_WAIT_FOR_MINIGAME);
            TimeSpan timeRemaining = (startWaitingTime + duration) - _timeManager.GetTime();
            _canRunMinigame = true;
            // _canRunMinigame is cleared by HandleBehaviourTap when the player taps the cat.
            while (timeRemaining.TotalSeconds > 0 && InteractionInstance == null && !((CatBehaviour)Behaviour).IsDragging && _canRunMinigame)
            {
                timeRemaining = (startWaitingTime + duration) - _timeManager.GetTime();
                yield return null;
            }

            _hintManager.SoftGuidance.RemoveTargetToGuideTowards(_catInstance.Behaviour.transform);

            _minigameManager.SetMinigameWaitingToStart(false);
            _canRunMinigame = false;
            _minigameCoroutine = null;
            HideThoughtBubble();
            SetCurrentAction(CatAction.Unsure);
            yield return 0;
        }

        /// <summary>
        /// Ignored while a minigame is waiting to start. Otherwise it drops furniture use, records
        /// the type and resets the cat with FullInterrupt. PostScratch reuses the scratch-post
        /// action. Other types start the 10 s token wait in its own coroutine slot before switching
        /// to WaitForMiniInteraction, so that switch does not stop the wait.
        /// </summary>
        public void StartWaitingForMiniInteraction(MiniInteraction miniInteractionType)
        {
            // do not create a mini cat-toy interaction instance if the minigame is about to start
            if (_minigameManager.IsMinigameWaitingToStart)
            { return; }

            StopInteractingWithFurniture();
            _isWaitingForMiniInteraction = true;
            _currentMiniInteraction = miniInteractionType;
            FullInterrupt();

            if (miniInteractionType == MiniInteraction.PostScratch)
            {
                SetCurrentAction(CatAction.ScratchPost);
            }
            else
            {
                _miniInteractionCoroutine = Behaviour.StartCoroutine(RunWaitForMiniInteraction());
                SetCurrentAction(CatAction.WaitForMiniInteraction);
            }
        }

        /// <summary>
        /// Shows a sad pose and a one-token ghost collectible above the head, then waits up to 10 s
        /// of TimeManager time for a tap. A customer interaction, dragging or completion also ends
        /// the wait, and EndMiniInteraction then removes the collectible if it still exists.
        /// </summary>
        IEnumerator RunWaitForMiniInteraction()
        {
            Animator.SetMode(AnimationMode.Sad);
            CreateHoveringCollectible(Currency.Tokens, 1);

            DateTime startWaitingTime = _timeManager.GetTime();
            TimeSpan duration = TimeSpan.FromSeconds(10f);
            TimeSpan timeRemaining = (startWaitingTime + duration) - _timeManager.GetTime();
            //Waits while there is no customer interaction, the cat isn't dragged and is still waiting for the mini interaction
            while (timeRemaining.TotalSeconds > 0 && InteractionInstance == null && !((CatBehaviour)Behaviour).IsDragging && _isWaitingForMiniInteraction)
            {
                timeRemaining = (startWaitingTime + duration) - _timeManager.GetTime();
                yield return null;
            }

            EndMiniInteraction();
        }

        /// <summary>
        /// Runs when the hovering collectible is tapped: the cat meows, the token is collected and
        /// the reward animation for the pending type plays, then the action returns to Unsure. The
        /// wait is the Stretch animation's length, 2 s of kneading, or 3 s of scratching plus 0.5 s
        /// of idle.
        /// </summary>
        IEnumerator RunCompleteMiniInteraction()
        {
            _catBehaviour.Meow();
            // Cleared before any wait, so EndMiniInteraction called meanwhile does not reset the
            // action.
            _isWaitingForMiniInteraction = false;
            _hoveringCollectible.Collect((CollectibleBehaviour)_hoveringCollectible.Behaviour);
            _hoveringCollectible = null;

            float animationDuration = 0f;
            switch (_currentMiniInteraction)
            {
                case MiniInteraction.CatStretch:
                    animationDuration = ((CatAnimator)Animator).PlayAnimationAndGetDuration("Stretch");
                    break;
                case MiniInteraction.CatKnead:
                    ((CatAnimator)Animator).SetAnimation("Sit_Knead");
                    animationDuration = 2f;
                    break;
                case MiniInteraction.PostScratch:
                    ((CatAnimator)Animator).SetAnimation("INT_Scratch_Pole");
                    yield return new WaitForSeconds(3.0f);
                    ((CatAnimator)Animator).SetAnimation("Idle");
                    animationDuration = .5f;
                    break;
                default:
                    break;
            }

            yield return new WaitForSeconds(animationDuration);

            SetCurrentAction(CatAction.Unsure);
        }

        /// <summary>
        /// Stops the wait coroutine and destroys a hovering collectible that still exists. Only if
        /// a mini interaction was still pending does it clear the guidance and return to Unsure.
        /// </summary>
        void EndMiniInteraction()
        {
            if (_miniInteractionCoroutine != null)
            {
                Behaviour.StopCoroutine(_miniInteractionCoroutine);
            }
            if (_hoveringCollectible != null)
            {
                //Means that the collectible was expired and already destroyed
                if (_hoveringCollectible.Behaviour != null)
                {
                    GameObject.Destroy(_hoveringCollectible.Behaviour.gameObject);
                }
                _hoveringCollectible = null;
            }
            if (_isWaitingForMiniInteraction)
            {
                _isWaitingForMiniInteraction = false;
                _hintManager.SoftGuidance.RemoveTargetToGuideTowards(_catInstance.Behaviour.transform);
                SetCurrentAction(CatAction.Unsure);
            }

        }

        /// <summary>
        /// Places the ghost collectible 1.2 units above the cat, routes its taps back to this AI
        /// and makes it follow the head bone.
        /// </summary>
        void CreateHoveringCollectible(Currency collectibleCurrency, int value)
        {
            Vector2 _hoverOffset = new Vector2(0f, 1.2f);
            _hoveringCollectible = _collectibleManager.CreateGhostCollectible(collectibleCurrency, value, (Vector2)Behaviour.transform.position + _hoverOffset, false).AI as CollectibleAI;
            ((GhostCollectibleBehaviour)_hoveringCollectible.Behaviour).TapDelegate = this;
            ((GhostCollectibleBehaviour)_hoveringCollectible.Behaviour).SetTargetBone(Behaviour.transform, (CatAnimator)Animator, _catHeadName);
        }

        /// <summary>
        /// Scans the points in order for the one closest to the cat; among equally near points the
        /// first wins. It needs a non-empty array, since it reads points[0].
        /// </summary>
        public FurnitureInteraction FindNearestInteractionPoint(FurnitureInteraction[] points)
        {
            Vector2 currentPoint = Behaviour.transform.position;
            float nearestDist = Vector2.Distance(points[0].gameObject.transform.position, currentPoint);
            FurnitureInteraction nearestPoint = points[0];

            foreach (var p in points)
            {
                float distFromCurrentPoint = Vector2.Distance(p.gameObject.transform.position, currentPoint);

                if (distFromCurrentPoint < nearestDist)
                {
                    nearestDist = distFromCurrentPoint;
                    nearestPoint = p;
                }
            }
            return nearestPoint;
        }

        /// <summary>
        /// The same nearest-point search over plain positions, and it needs a non-empty list.
        /// Example: from (0, 0), with (1, 0) and (0.5, 0.5) on the list, it returns (0.5, 0.5), at
        /// a distance of about 0.71 against 1.
        /// </summary>
        public Vector2 GetNearestPointInList(Vector2 currentPoint, List<Vector2> potentialPoints)
        {
            Vector2 potentialCurrentPoint = potentialPoints[0];

            foreach (Vector2 point in potentialPoints)
            {
                if ((currentPoint - point).magnitude < (currentPoint - potentialCurrentPoint).magnitude)
                {
                    potentialCurrentPoint = point;
                }
            }

            return potentialCurrentPoint;
        }

        /// <summary>
        /// Ends any mini interaction, detaches from the furniture mode and snapshot events, and
        /// removes the animator and behaviour from startup registration.
        /// </summary>
        public override void Unsubscribe()
        {
            EndMiniInteraction();

            _furnitureManager.OnFurnitureModeSet -= HandleFurnitureModeSet;
            _furnitureManager.OnFurnitureModeSet -= Behaviour.SetRenderersActive;
            _furnitureManager.OnFurnitureModeSet -= BehaviourThoughtBubble.HandleFurnitureModeSet;

            _snapshotModeUIController.OnShown -= Behaviour.HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden -= Behaviour.HandleSnapshotModeExited;

            _startableManager.DeregisterForStartup((CatAnimator)Animator);
            _startableManager.DeregisterForStartup((CatBehaviour)Behaviour);
        }

        /// <summary>
        /// Tap priority: an open minigame request comes first, then a pending mini interaction;
        /// otherwise the cat's name widget shows for 4 s.
        /// </summary>
        public void HandleBehaviourTap()
        {
            if (_canRunMinigame)
            {
                HideThoughtBubble();
                _hintManager.SoftGuidance.RemoveTargetToGuideTowards(_catInstance.Behaviour.transform);
                _canRunMinigame = false;
                // In furniture mode the tap still closes the request, but no minigame is created.
                if (!_furnitureManager.IsFurnitureModeActive())
                {
                    _minigameManager.CreateMinigame(_catInstance, _pendingMinigame);
                }
            }
            else if (_isWaitingForMiniInteraction)
            {
                HandleCollectibleChildTapped();
            }
            else
            {
                ((CatBehaviour)Behaviour).CatNameRenderer.PeekAtWidget(4f);
            }
        }

        /// <summary>
        /// With a hovering collectible, the tap starts the completion coroutine in the action slot.
        /// Without one, as with PostScratch, it only clears the pending flag.
        /// </summary>
        public override void HandleCollectibleChildTapped()
        {
            if (_isWaitingForMiniInteraction)
            {
                if (_hoveringCollectible != null)
                {
                    ((GhostCollectibleBehaviour)_hoveringCollectible.Behaviour).StopFollowing();
                    _currentRunningCoroutine = Behaviour.StartCoroutine(RunCompleteMiniInteraction());
                }
                else
                {
                    _isWaitingForMiniInteraction = false;
                }
            }
        }

        /// <summary>
        /// Attaches the bubble to the head bone before the base class shows it.
        /// </summary>
        public override void DisplayThoughtBubble()
        {
            BehaviourThoughtBubble.SetTargetBone(Behaviour.transform, (CatAnimator)Animator, _catHeadName);

            base.DisplayThoughtBubble();
        }

        /// <summary>
        /// Toggles only Brush and GiveCatTreat, leaving CleanPawPrints available during customer
        /// interactions.
        /// </summary>
        public void SetNonInteractionMinigamesEnabled(bool enabled)
        {
            if (enabled)
            {
                _minigameManager.RegisterForMinigame(MinigameType.Brush, _catInstance);
                _minigameManager.RegisterForMinigame(MinigameType.GiveCatTreat, _catInstance);
            }
            else
            {
                _minigameManager.DeregisterForMinigame(MinigameType.Brush, _catInstance);
                _minigameManager.DeregisterForMinigame(MinigameType.GiveCatTreat, _catInstance);
            }
        }

        /// <summary>
        /// Enabling registers four minigames; disabling removes the cat from all minigames through
        /// a single call.
        /// </summary>
        public override void SetMinigamesEnabled(bool enabled)
        {
            if (enabled)
            {
                _minigameManager.RegisterForMinigame(MinigameType.Brush, _catInstance);
                _minigameManager.RegisterForMinigame(MinigameType.CleanPawPrints, _catInstance);
                _minigameManager.RegisterForMinigame(MinigameType.GiveCatTreat, _catInstance);
                _minigameManager.RegisterForMinigame(MinigameType.ThrowCatTreat, _catInstance);
            }
            else
            {
                _minigameManager.DeregisterForAllMinigames(_catInstance);
            }
        }

        /// <summary>
        /// Forwards furniture mode changes to the behaviour; subscribed in Setup and also called
        /// there once for the current mode.
        /// </summary>
        public void HandleFurnitureModeSet(bool furnitureModeActive)
        {
            Behaviour.HandleFurnitureModeSet(furnitureModeActive);
        }

        /// <summary>
        /// Zenject factory that creates CatAI instances through the container.
        /// </summary>
        public class Factory : Factory<CatAI>
        {
        }
    }
}
