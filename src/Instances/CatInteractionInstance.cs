/*
 * Runs one session between a cat and a customer as a Unity coroutine. It works out the session
 * length and rewards, attaches the cat to the customer's skeleton and plays a match animation
 * pair. After that it keeps choosing the next customer/cat animation pair through a random state
 * machine keyed on CatInteractionState: each Run…StateLogic method fills _animationDict and may
 * change the state, ChooseNewAnimationPair picks from that dictionary, and RepositionCat and the
 * sorting-order helpers place and layer the cat. Every state change is reported to the shared
 * InteractionManager so concurrent interactions can avoid sharing a state. The loop stops on
 * timeout or suspension, CleanupInteraction plays a closing pair, and ResumeInteraction restarts a
 * suspended session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using CatTrait = CatCafe.Enums.CatTrait;

namespace CatCafe.Instances
{
    /// <summary>
    /// Time values are kept in NonSerialized DateTime/TimeSpan fields, each paired with a long or
    /// double proxy. OnBeforeSerialize and OnAfterDeserialize copy values between the two forms.
    /// </summary>
    [Serializable]
    public class CatInteractionInstance : InteractionInstance
    {
        /// <summary>
        /// Copied from the cat instance's ItemID in SetManagersAndObjects, so the serialized
        /// interaction can identify its cat without the NonSerialized _catInstance reference.
        /// </summary>
        public string CatID;
        [NonSerialized]
        public DateTime AnimationPairStartTime;
        /// <summary>
        /// DateTime.ToBinary form of AnimationPairStartTime, written in OnBeforeSerialize and read
        /// back with DateTime.FromBinary.
        /// </summary>
        public long AnimationPairStartTimeProxy;
        
        // The time at which this animation is expected to finish
        [NonSerialized]
        public DateTime AnimationPairFinishTime;
        /// <summary>
        /// Base session length before any suspension is added; the end time is InteractionStartTime
        /// + SessionTime + InteractionSuspendDuration.
        /// </summary>
        [NonSerialized]
        public TimeSpan SessionTime;
        /// <summary>
        /// SessionTime stored as total seconds; OnAfterDeserialize rebuilds it with
        /// TimeSpan.FromSeconds.
        /// </summary>
        public double SessionTimeProxy;
        /// <summary>
        /// Holds the customer-side (first) animation name of every pair started, plus the marker
        /// "Moved" after each walk. The state logic scans its tail through FindInAnimationHistory
        /// to limit how often an animation repeats.
        /// </summary>
        public List<String> AnimationHistory;
        
        // TRUE if the cat has done the Match animation already in this interaction ( it is only done once per interaction )
        public bool HasDoneMatchAnimation = false;
        /// <summary>
        /// Each probability below is compared against UnityEngine.Random.value, a float in [0,1],
        /// so 0.05 means about one roll in twenty succeeds.
        /// </summary>
        private const float P_MOVE = 0.05f;                // probability of moving at state transition
        private const float P_STANDING_PICKUP = 0.5f;      // probability of standing pickup at state transition
        private const float P_FLOOR_TRANSITION = 0.4f;     // probability of floor pickup at state transition
        private const float P_PUT_DOWN = 0.05f;            // probability of putting down at standing hold state
        private const float P_HOLD_TICK = 0.15f;           // probability of doing animation hold_tick
        /// <summary>
        /// Not const, because SetupPersonalitySpecifics overwrites it from the cat's first trait;
        /// 0.9 stays only when that trait matches none of the switch cases.
        /// </summary>
        private float P_FALL_ASLEEP = 0.9f;                // probability of sleeping during hold
        private const float P_GET_UP = 0.05f;              // probability of getting up from the floor
        private const float P_FLOOR_TICK = 0.15f;          // probability of doing animation floor_tick
        private const float P_REPEAT_ANIMATION = 0.5f;     // probability of repeating an animation that's already played
        private const float P_STOP_PATTING = 0.2f;         // probability of no longer patting and snuggling the cat
        private const float P_INTERACT_WITH_FURNITURE = 0.5f; // probability of walking to a furniture interaction point when deciding state
        private const float P_ACT_SNOBBY = 0.2f;            // probability of playing the snobby animation
        /// <summary>
        /// Set in SetManagersAndObjects; the animator, behaviour and AI references below are all
        /// reached through this instance's Behaviour.AI.
        /// </summary>
        [NonSerialized]
        public CatInstance _catInstance;
        [NonSerialized]
        private CatAnimator _catAnimator;
        [NonSerialized]
        private CatBehaviour _catBehaviour;
        [NonSerialized]
        private CatAI _catAI;
        
        // We need to use RendererSortingOrders and avoid updating a customer's sorting order
        // inulterior update loops while the CatInteractionInstance is running.
        // The CustomerInteractionInstance will take care of it.

        private ItemSelectionScrollViewManager _scrollViewManager;
        /// <summary>
        /// Used only to pick between the male and female perfect-match animation tables.
        /// </summary>
        private CustomerManager _customerManager;
        /// <summary>
        /// Current node of the state machine; always change it through SetInteractionState so the
        /// InteractionManager sees the same value.
        /// </summary>
        private CatInteractionState _interactionState;
        // This variable is used to store the number of loops that a cat has done a sleep animation for.
        private int sleepLoopCount = 0;
        
        // This variable is used to allow the CatAI to get to a new point before
        // applying a bone attachment to a target
        private bool _waitForCatToReposition = false;
        // This variable is used to decide whether both the cat and the customer need to be repositioned
        private bool _customerFacesLeft;
        // This variable stores the bone to which we attach the cat
        private Bone _attachingBone;
        // This dictionary is used to  choose a new base animation and dependant animation
        private Dictionary <String, String[]> _animationDict;
        /// <summary>
        /// Seat chosen by RunMoveLogic and marked Occupied there. Non-null steers Default and
        /// Standing_Hold into the Chair state, and the main loop clears it when the customer is
        /// farther than one navigation cell from the seat.
        /// </summary>
        private FurnitureInteraction _targetFurnitureInteraction = null;
        /// <summary>
        /// Computed by the InteractionManager at the start of RunInteraction and passed to the
        /// customer AI together with the bonus reward.
        /// </summary>
        public int InteractionBaseReward;
        public int InteractionBonusReward;
        // This variable is there to prevent the animations from cutting off
        // due to physics issues
        private float _attachmentDelay = 0.2f;
        
        
        /// <summary>
        /// Parameterless constructor for deserialization; the manager and behaviour references stay
        /// unset until SetManagersAndObjects is called.
        /// </summary>
        public CatInteractionInstance() { }

        /// <summary>
        /// The base constructor stores the shared managers and the customer; the cat-specific links
        /// are then made by SetManagersAndObjects.
        /// </summary>
        public CatInteractionInstance(InteractionManager interactionManager, NavigationManager navigationManager, TimeManager timeManager, FurnitureManager furnitureManager, DataManager dataManager, WorldBounds worldBounds, CustomerInstance customer, ItemSelectionScrollViewManager scrollViewManager, CustomerManager customerManager, CatInstance cat) :
            base(interactionManager, navigationManager, timeManager, furnitureManager, dataManager, worldBounds, customer)
        {
            SetManagersAndObjects(customer, cat, scrollViewManager, customerManager);
        }

        /// <summary>
        /// Links this interaction to its cat, chooses the session length and caches the cat's AI,
        /// animator and behaviour. It also sets CatAI.InteractionInstance to this object, so call
        /// it again after deserialization before running the coroutine.
        /// </summary>
        public void SetManagersAndObjects(CustomerInstance customerInstance, CatInstance catInstance, ItemSelectionScrollViewManager scrollViewManager, CustomerManager customerManager)
        {
            _scrollViewManager = scrollViewManager;
            _customerManager = customerManager;
            _catInstance = catInstance;
            CatID = catInstance.ItemID;
            // A deserialized instance may carry a null history (OnBeforeSerialize writes null for
            // an empty list), so a fresh list is created here; an existing history is kept.
            if (AnimationHistory == null)
            {
                AnimationHistory = new List<String>();
            }
            CatSessionData sessionData;
            // Customers who want a specific cat, or who are picky, are timed by the cat's level;
            // others are timed by the level they asked for. The first CatSessionDB row with that
            // level is used.
            if (customerInstance.DesiresSpecificCat || customerInstance.IsPicky)
            {
                sessionData =
                    _dataManager.CatSessionDB.Items
                        .Where(i => i.Level == catInstance.Level)
                        .FirstOrDefault();
            }
            else
            {
                sessionData =
                    _dataManager.CatSessionDB.Items
                        .Where(i => i.Level == customerInstance.DesiredLevel)
                        .FirstOrDefault();
            }
            var catData = (CatItemData)catInstance.Data;
            // Reads the base-class customer field rather than the parameter; the cast below
            // assumes every VIP customer is a VIPCustomerInstance.
            if (!_customerInstance.IsVIPInstance)
            {
                SessionTime = sessionData.GetSessionTimeForRarity(catData.Rarity);
            }
            else
            {
                var temp = (VIPCustomerInstance)_customerInstance;
                // A VIP gets the normal rarity-based length only while at most one paragraph is
                // unlocked and no first session has happened; every other VIP session lasts a
                // fixed 120 minutes.
                if (temp.NoParagraphsUnlocked <= 1 && !temp.HasDoneFirstSession)
                {
                    SessionTime = sessionData.GetSessionTimeForRarity(catData.Rarity);
                }
                else
                {
                    SessionTime = TimeSpan.FromMinutes(120);
                }
            }
            // These casts throw InvalidCastException if the cat's behaviour is not built from the
            // Cat* component types.
            _catAI = (CatAI)_catInstance.Behaviour.AI;
            _catAI.InteractionInstance = this;
            
            _catAnimator = (CatAnimator)_catAI.Animator;
            _catBehaviour = (CatBehaviour)_catAI.Behaviour;
            // Must run after _catInstance is set, because it reads the cat's data.
            SetupPersonalitySpecifics();
        }

        // Use this function to assign variables in this instance that depend on the cat's personality
        private void SetupPersonalitySpecifics()
        {
            // Only Traits[0] is considered; a cat with an empty trait list would throw here.
            var catData = (CatItemData)_catInstance.Data;
            var catTrait = catData.Traits[0];
            switch (catTrait)
            {
                case CatTrait.Friendly:
                    P_FALL_ASLEEP = 0.2f;
                    break;
                case CatTrait.Shy:
                    P_FALL_ASLEEP = 0.2f;
                    break;
                case CatTrait.Playful:
                    P_FALL_ASLEEP = 0.35f;
                    break;
                case CatTrait.Chill:
                    P_FALL_ASLEEP = 0.2f;
                    break;
                case CatTrait.Capricious:
                    P_FALL_ASLEEP = 0.5f;
                    break;
                case CatTrait.Curious:
                    P_FALL_ASLEEP = 0.5f;
                    break;
                case CatTrait.Gentle:
                    P_FALL_ASLEEP = 0.3f;
                    break;
                case CatTrait.Assertive:
                    P_FALL_ASLEEP = 0.25f;
                    break;
                case CatTrait.Goofy:
                    P_FALL_ASLEEP = 0.2f;
                    break;
                case CatTrait.Adventurous:
                    P_FALL_ASLEEP = 0.1f;
                    break;
                case CatTrait.Cuddly:
                    P_FALL_ASLEEP = 0.25f;
                    break;
                case CatTrait.Sleepy:
                    P_FALL_ASLEEP = 0.6f;
                    break;
                case CatTrait.Smart:
                    P_FALL_ASLEEP = 0.35f;
                    break;
            }
        }

        /// <summary>
        /// Main coroutine, started on the customer's behaviour; it is restarted by
        /// ResumeInteraction after a suspension. It sets up the pair, then polls once per frame
        /// until the session must conclude or suspend.
        /// </summary>
        public System.Collections.IEnumerator RunInteraction()
        {
            // Delay this interaction by one frame so that the CustomerInteractionInstance can finish its update loop first.
            yield return 0;
            // Trait matching decides between the "Perfect" and "Normal" match effect and animation
            // tables below.
            var catData = (CatItemData) _catInstance.Data;
            var wasTraitMatch = _interactionManager.DetermineTraitMatch(_customerInstance, catData);
            InteractionBaseReward = _interactionManager.GetFinalBaseRewardForInteraction(_customerInstance, _catInstance);
            InteractionBonusReward = _interactionManager.GetFinalBonusRewardForInteraction(_customerInstance, _catInstance);
            // The cat is no longer excess while it is in a session; CleanupInteraction sets the
            // flag back to true.
            _catInstance.IsExcessCat = false;
            _customerAI.SetRewardAmount(InteractionBaseReward, InteractionBonusReward);
            _customerAI.RunPayBonus(_catBehaviour);
            
            // The cat follows the bone named "Cat_Bone" in the customer's Spine skeleton; if no
            // bone has that name, null is passed to AttachToCustomerBone.
            var skeletonAnim = _customerBehaviour.GetComponentInChildren<SkeletonAnimation>();
            _attachingBone = skeletonAnim.Skeleton.Bones.Where(i => i.Data.Name == "Cat_Bone").FirstOrDefault();
            _catBehaviour.AttachToCustomerBone(_customerBehaviour, _attachingBone);
            
            _customerBehaviour.StartInteraction();
            _catBehaviour.StartInteraction();
            // Hands the customer the absolute end time, the same sum used by
            // GetTimeLeftInInteraction, so the timer shown matches when the loop stops.
            _customerBehaviour.SetInteractionTime(InteractionStartTime + SessionTime + InteractionSuspendDuration);
            _scrollViewManager.HideScrollView(true);
            _customerAI.SetCurrentAction(CustomerAction.InteractWithCat);
            _catAI.SetCurrentAction(CatAction.InteractWithCustomer);
            // Sorting orders are frozen during setup so the animators' own update loops do not
            // reorder cat and customer while they are being attached.
            LockRendererSortingOrders();
            // The cat is turned opposite to the customer so the two face each other.
            _customerFacesLeft = _customerAnimator.GetIsFacingLeft();
            _customerAnimator.SetFaceLeft(_customerFacesLeft);
            _catAnimator.SetFaceLeft(!_customerFacesLeft);
            // Disabling the animators' own ticks leaves animation choice entirely to this
            // coroutine until RevertBehaviourStatus resumes them.
            _customerAnimator.DisableAnimatorTicks();
            _catAnimator.DisableAnimatorTicks();
            // Checked once before the loop so an interaction resumed with no time left does not
            // start another pair.
            CheckShouldStopInteraction();
            while (!InteractionShouldConclude && !InteractionShouldSuspend)
            {
                // HasDoneMatchAnimation is serialized and is not reset on resume, so the match
                // pair plays once per interaction, not once per RunInteraction call.
                if (!HasDoneMatchAnimation)
                {
                    HasDoneMatchAnimation = true;
                    SetInteractionState(CatInteractionState.Initial);
                    AnimationPairStartTime = _timeManager.GetTime();
                    // Each pair is [customer animation, cat animation]; the key of the match table
                    // is the customer side and a random entry of its value array is the cat side.
                    List<string> matchAnimationPair = new List<string>();
                    if (wasTraitMatch)
                    {
                        string temp1, temp2;
                        if (_customerManager.GetCustomerIsMale(_customerInstance))
                        {
                            temp1 = _interactionManager.PerfectMatchAnimationPairsMale.Keys.ToList().RandomItem();
                            temp2 = _interactionManager.PerfectMatchAnimationPairsMale[temp1].RandomItem();
                        }
                        else
                        {
                            temp1 = _interactionManager.PerfectMatchAnimationPairsFemale.Keys.ToList().RandomItem();
                            temp2 = _interactionManager.PerfectMatchAnimationPairsFemale[temp1].RandomItem();
                        }
                        _customerBehaviour.TraitMatchEffect.PlayAnimationOneShot("Perfect");
                        matchAnimationPair.Add(temp1);
                        matchAnimationPair.Add(temp2);
                    }
                    else
                    {
                        var temp1 = _interactionManager.NormalMatchAnimationPairs.Keys.ToArray().RandomItem();
                        var temp2 = _interactionManager.NormalMatchAnimationPairs[temp1].RandomItem();
                        _customerBehaviour.TraitMatchEffect.PlayAnimationOneShot("Normal");
                        matchAnimationPair.Add(temp1);
                        matchAnimationPair.Add(temp2);
                    }
                    // StartCoroutine runs RepositionCat up to its first yield at once, so any
                    // reposition flags are set before the next line runs.
                    _catBehaviour.StartCoroutine(RepositionCat(matchAnimationPair));
                    UnlockRendererSortingOrders();
                    // The pair ends when its longer animation ends, e.g. customer 1.5 s and cat
                    // 2.2 s give a finish time 2.2 s after the start.
                    AnimationPairFinishTime = AnimationPairStartTime + TimeSpan.FromSeconds(BeginNewAnimationPair(matchAnimationPair));
                }
                // Nothing new is chosen until the current pair's finish time has passed; between
                // pairs the loop only checks the seat distance and the timer.
                if (_timeManager.GetTime() > AnimationPairFinishTime)
                {
                    bool shouldGetNewAnimation = false;
                    // Default and Standing_Hold walk with probability P_MOVE per finished pair, or
                    // always when the customer is outside the world bounds. Walking_Carry always
                    // walks, because entering that state means a carry was just chosen.
                    if(_interactionState == CatInteractionState.Default || _interactionState == CatInteractionState.Standing_Hold)
                    {
                        shouldGetNewAnimation = UnityEngine.Random.value <= P_MOVE;
                        // If the customer has gotten outside of the game's world area, move them back in
                        if (!_worldBounds.IsPointInBounds(_customerBehaviour.transform.position))
                        {
                            shouldGetNewAnimation = true;
                        }
                    }
                    else if(_interactionState == CatInteractionState.Walking_Carry)
                    {
                        shouldGetNewAnimation = true;
                    }
                    if (shouldGetNewAnimation)
                    {
                        // Yielding the nested IEnumerator pauses this loop until the walk
                        // finishes.
                        yield return RunMoveLogic();
                    }
                    // May return an empty list when the state logic only changed state, e.g.
                    // Initial → Default. The finish time then stays in the past, so the next frame
                    // chooses again, this time under the new state.
                    var chosenAnimations = ChooseNewAnimationPair();
                    if (chosenAnimations.Any())
                    {
                        _catBehaviour.StartCoroutine(RepositionCat(chosenAnimations));
                        // Layering is chosen from the cat's animation name (index 1), before the
                        // wait, so the reposition walk is already drawn in the right order.
                        LockRendererSortingOrders(chosenAnimations[1]);
                        // Waits while RepositionCat walks the cat into place; the flag is cleared
                        // by RepositionCat, or never set for animations that need no walk.
                        while (_waitForCatToReposition && !InteractionShouldConclude && !InteractionShouldSuspend)
                        {
                            CheckShouldStopInteraction();
                            yield return 0;
                        }
                        AnimationPairStartTime = _timeManager.GetTime();
                        AnimationPairFinishTime = AnimationPairStartTime + TimeSpan.FromSeconds(BeginNewAnimationPair(chosenAnimations));
                        // Add a tiny delay to prevent the animations from being cut off
                        yield return new WaitForSeconds(_attachmentDelay);
                        CheckShouldStopInteraction();
                        // Bone attachment is skipped once the session has concluded, so
                        // CleanupInteraction decides the final attachment.
                        if (!InteractionShouldConclude)
                        {
                            // Animations listed in CatIsFreeAnimations (matched by the
                            // customer-side name) let the cat move freely; all others lock it to
                            // the customer bone.
                            if (_interactionManager.CatIsFreeAnimations.Contains(chosenAnimations[0]))
                            {
                                _catBehaviour.UnlockBoneAttachment();
                            }
                            else
                            {
                                _catBehaviour.LockBoneAttachment();
                            }
                        }
                    }
                }
                // Runs every frame. If the customer strays more than one navigation cell from the
                // reserved seat, the seat target is dropped and the finish time is set to now, so
                // a new pair is chosen next frame from Standing_Hold.
                if (_targetFurnitureInteraction != null)
                {
                    var distanceToInteractionPoint = (_targetFurnitureInteraction.transform.position - _customerBehaviour.transform.position).magnitude;
                    if (distanceToInteractionPoint > _navigationManager.GetCellSize())
                    {
                        _targetFurnitureInteraction = null;
                        AnimationPairFinishTime = _timeManager.GetTime();
                        SetInteractionState(CatInteractionState.Standing_Hold);
                    }
                }
                CheckShouldStopInteraction();
                yield return 0;
            }
            // A suspended session hides the customer's timer widget; a concluded one leaves it to
            // the cleanup path.
            if (InteractionShouldSuspend)
            {
                _customerBehaviour.CustomerTimer.SetWidgetActive(false);
            }
            // Removed from the manager's state table before cleanup, so other interactions no
            // longer see this one's state.
            _interactionManager.InteractionStates.Remove(this);
            _customerBehaviour.StartCoroutine(CleanupInteraction());
        }

        // Returns the float duration of the longest animation in the animation pair
        private float BeginNewAnimationPair(List<string> animationPair)
        {
            // While suspending, no animation is started or recorded, and 0 makes the finish time
            // equal to the start time.
            if (InteractionShouldSuspend)
            {
                return 0;
            }
            // Only the customer-side name goes into the history, and the history lookups search by
            // these names.
            AnimationHistory.Add(animationPair[0]);
            var animationDurations = new List<float>();
            animationDurations.Add(_customerAnimator.PlayAnimationAndGetDuration(animationPair[0]));
            animationDurations.Add(_catAnimator.PlayAnimationAndGetDuration(animationPair[1]));
            return animationDurations.Max();
        }
        
        // Returns the float duration of the longest animation in the animation pair
        private float QueueNewAnimationPair(List<string> animationPair)
        {
            // Same contract as BeginNewAnimationPair but queues the animations after the current
            // ones instead of starting them now.
            if (InteractionShouldSuspend)
            {
                return 0;
            }
            AnimationHistory.Add(animationPair[0]);
            var animationDurations = new List<float>();
            animationDurations.Add(_customerAnimator.QueueAnimationAndGetDuration(animationPair[0]));
            animationDurations.Add(_catAnimator.QueueAnimationAndGetDuration(animationPair[1]));
            return animationDurations.Max();
        }

        // This function chooses a new pair of animations based on the internal probability.
        // For example, the probability of initiating a pick up, put down or floor pickup at a state transition,
        // the probability of a cat falling asleep during interaction etc.
        private List<string> ChooseNewAnimationPair()
        {
            string baseAnimation = "Idle";
            // A new dictionary on every call: state logic that only switches state leaves it
            // empty, and states with no case here (Walking_Carry) also leave it empty, so the
            // method returns an empty list.
            _animationDict = new Dictionary<string, string[]>();
            switch (_interactionState)
            {
                case CatInteractionState.Initial:
                    RunInitialStateLogic();
                    break;
                case CatInteractionState.Default:
                    RunDefaultStateLogic();
                    break;
                case CatInteractionState.Standing_Hold:
                    RunStandingHoldStateLogic();
                    break;
                case CatInteractionState.Floor_Sleep:
                case CatInteractionState.Standing_Sleep:
                case CatInteractionState.Chair_Sleep:
                    RunSleepStateLogic();
                    break;
                case CatInteractionState.Floor:
                    RunFloorStateLogic();
                    break;
                case CatInteractionState.Patting:
                    RunPattingStateLogic();
                    break;
                case CatInteractionState.Chair:
                    RunChairStateLogic();
                    break;
            }
            if (!_animationDict.Any())
            {
                return new List<string>();
            }
            bool gotNewAnimation = false;
            // Picks a random key; if another interaction is already playing it, the key is kept
            // with probability P_INTERACT_WITH_FURNITURE (0.5), otherwise the loop picks again. So
            // duplicates are less likely but still possible.
            while (!gotNewAnimation)
            {
                // The int overload of Random.Range excludes the upper bound, so every key index
                // from 0 to Count-1 can be picked.
                baseAnimation = _animationDict.Keys.ElementAt(UnityEngine.Random.Range(0, _animationDict.Count));
                gotNewAnimation = true;
                // If we chose an animation that is currently being run by another customer, reroll the result
                if (_interactionManager.AnimationIsPlaying(baseAnimation))
                {
                    gotNewAnimation = UnityEngine.Random.value < P_INTERACT_WITH_FURNITURE;
                }
            }
            // The cat-side animation is drawn at random from the array listed for the chosen
            // customer animation.
            var subAnimation = _animationDict[baseAnimation].RandomItem();
            return new List<string>() { baseAnimation, subAnimation };
        }

        /// <summary>
        /// Walks the pair to a new spot: a random world point, or with probability
        /// P_INTERACT_WITH_FURNITURE a free seat. How they walk depends on the state: side by side
        /// from Default/Initial, or carried from Standing_Hold/Walking_Carry. It returns once both
        /// arrive or the session must stop.
        /// </summary>
        private System.Collections.IEnumerator RunMoveLogic()
        {
            Vector2 randomPoint = _navigationManager.FindRandomPointInWorldArea();
            if (UnityEngine.Random.value <= P_INTERACT_WITH_FURNITURE)
            {
                var furnitureTypes = new List<FurnitureInteractionType>()
                {
                    FurnitureInteractionType.CustomerSit, FurnitureInteractionType.CustomerSit_Tall, FurnitureInteractionType.CustomerSit_Short
                };
                // Only the three customer-sit interaction types are candidates; if none is
                // unoccupied, the random point is kept and no seat is reserved.
                var unoccupiedFurnitureInteractionPoints = _furnitureManager.UnoccupiedFurnitureInteractionPoints(furnitureTypes);
                FurnitureInteraction pickedFurnitureInteraction = null;
                if (unoccupiedFurnitureInteractionPoints.Any())
                {
                    pickedFurnitureInteraction = unoccupiedFurnitureInteractionPoints[UnityEngine.Random.Range(0, unoccupiedFurnitureInteractionPoints.Count())];
                    _targetFurnitureInteraction = pickedFurnitureInteraction;
                    // The seat is reserved before walking so other interactions do not pick it. It
                    // is released in RunChairStateLogic or CleanupInteraction.
                    _targetFurnitureInteraction.Occupied = true;
                    randomPoint = pickedFurnitureInteraction.transform.position;
                }
            }
            switch (_interactionState)
            {
                // Side-by-side walking: the cat is detached and runs to the same point the
                // customer walks to.
                case CatInteractionState.Default:
                    _catBehaviour.UnlockBoneAttachment();
                    UnlockRendererSortingOrders();
                    _customerAI.BeginWalkToPoint(randomPoint);
                    _catAI.BeginRunToPoint(randomPoint);
                    break;
                case CatInteractionState.Initial:
                    _catBehaviour.UnlockBoneAttachment();
                    UnlockRendererSortingOrders();
                    _customerAI.BeginWalkToPoint(randomPoint);
                    _catAI.BeginRunToPoint(randomPoint);
                    break;
                case CatInteractionState.Standing_Hold:
                case CatInteractionState.Walking_Carry:
                    UnlockRendererSortingOrders();
                    // While carried, fixed offsets keep the customer's right arm above the cat and
                    // the cat's head and ear above its body. The cat animator follows the customer
                    // as ReferenceBehaviour in Carrying mode.
                    _customerAnimator.RArmOffset = 4;
                    _catAnimator.HeadRendererOffset = 5;
                    _catAnimator.LEarRendererOffset = 4;
                    _catAnimator.OffsetSortingOrder(3);
                    _catAnimator.ReferenceBehaviour = _customerBehaviour;
                    _catAnimator.SetMode(AnimationMode.Carrying);
                    _customerAI.BeginCarryToPoint(randomPoint);
                    SetInteractionState(CatInteractionState.Walking_Carry);
                    break;
            }
            // Loop while the cat / customer do not reach the target position
            while ((!_catBehaviour.HasReachedTarget || !_customerBehaviour.HasReachedTarget) && !InteractionShouldConclude && !InteractionShouldSuspend)
            {
                // We add this line to stop the Overture process from breaking the customer carry state
                if (_interactionState == CatInteractionState.Walking_Carry)
                {
                    _catAnimator.SetFaceLeft(!_customerAnimator.GetIsFacingLeft());
                }
                // We add this line to stop the Overture process from breaking the walking_default state
                if (_interactionState == CatInteractionState.Default || _interactionState == CatInteractionState.Initial)
                {
                    // A cat that arrives before the customer is switched to Idle once, facing
                    // toward the customer's side, and lifted 10 sorting steps.
                    if (_catBehaviour.HasReachedTarget)
                    {
                        if (_catAnimator.CurrentMode != AnimationMode.Idle)
                        {
                            if (_customerBehaviour.transform.position.x < _catBehaviour.transform.position.x)
                            {
                                _catAnimator.SetFaceLeft(true);
                            }
                            else
                            {
                                _catAnimator.SetFaceLeft(false);
                            }
                            _catAnimator.OffsetSortingOrder(10);
                            _catAnimator.SetMode(AnimationMode.Idle);
                        }
                    }
                }
                if (_customerBehaviour.HasReachedTarget)
                {
                    if (_customerAnimator.CurrentMode != AnimationMode.Idle)
                    {
                        _customerAnimator.SetMode(AnimationMode.Idle);
                    }
                }
                CheckShouldStopInteraction();
                yield return 0;
            }
            // A carry always ends in Standing_Hold, so the next choice runs
            // RunStandingHoldStateLogic, or the Chair branch if a seat was reserved.
            if (_interactionState == CatInteractionState.Walking_Carry)
            {
                SetInteractionState(CatInteractionState.Standing_Hold);
            }
            // Facing is recomputed because the walk may have turned the customer or left them next
            // to a world edge.
            UpdateCustomerFacing();
            // The "Moved" marker counts as an entry in the FindInAnimationHistory lookbacks,
            // pushing older animations out of the window.
            AnimationHistory.Add("Moved");
            _catAI.MoveInterrupt();
            _customerAI.MoveInterrupt();
            _customerAnimator.SetMode(AnimationMode.Idle);
            _customerFacesLeft = _customerAnimator.GetIsFacingLeft();
            // Ends the carry link and gives sorting back to the animator's defaults.
            _catAnimator.ReferenceBehaviour = null;
            _catAnimator.ResetRendererSortingOrders();
        }
        
        /// <summary>
        /// Decides how the session continues after the match pair: a standing pick-up
        /// (Walking_Carry, which forces a carried walk next) or Default.
        /// </summary>
        private void RunInitialStateLogic()
        {
            float realPickupProbability = P_FLOOR_TRANSITION;
            // The manager's table includes this interaction, which is still Initial here. Each
            // other interaction in Standing_Hold or Standing_Sleep lowers the chance by 0.1, e.g.
            // two of them turn 0.4 into 0.2; four or more make a pick-up impossible.
            foreach (var interactionState in _interactionManager.InteractionStates.Values)
            {
                if (interactionState == CatInteractionState.Standing_Hold || interactionState == CatInteractionState.Standing_Sleep)
                {
                    realPickupProbability = realPickupProbability - 0.1f;
                }
            }
            // At the beginning of the interaction, decide whether we pick up the cat from the ground or from
            // standing position
            if (UnityEngine.Random.value < realPickupProbability)
            {
                // We want to change the interaction state here because we want it to persist into the move section
                // of the loop
                _animationDict = _interactionManager.PickUpAnimationPairs;
                SetInteractionState(CatInteractionState.Walking_Carry);
            }
            else
            {
                SetInteractionState(CatInteractionState.Default);
            }
        }
        
        /// <summary>
        /// Chooses the next state from Default. A reserved seat wins outright; otherwise a standing
        /// or floor pick-up is tried, then patting, then a random choice among the three. Each
        /// option is skipped while another interaction holds the matching state.
        /// </summary>
        private void RunDefaultStateLogic()
        {
            // First, do a check on whether one of the CatStates has been in this state for a while already ( as the last animation played )
            var isIdle = !FindInAnimationHistory(_interactionManager.PutDownAnimationPairs.Keys.ElementAt(0), 3);
            var isIdle2 = !FindInAnimationHistory(_interactionManager.FloorPutDownAnimationPairs.Keys.ElementAt(0), 3);
            var shouldPickUp = false;
            // If the put down animation was played at least twice in the lookback period, force the CatState to return to standing
            if (_targetFurnitureInteraction != null)
            {
                _animationDict = _interactionManager.ChairSitAnimationPairs;
                SetInteractionState(CatInteractionState.Chair);
                return;
            }
            
            // A recent put-down blocks a new pick-up; otherwise the standing pick-up happens with
            // probability 0.5 and the floor pick-up with P_FLOOR_TRANSITION.
            if (isIdle)
            {
                isIdle = UnityEngine.Random.value <= .5f;
            }
            if (isIdle2)
            {
                isIdle2 = UnityEngine.Random.value <= P_FLOOR_TRANSITION;
            }
            // If the put down animation was not played at least twice in the lookback period, we can end the state
            // at any point
            if (isIdle)
            {
                if (!OtherInteractionIsInState(CatInteractionState.Standing_Hold) && !OtherInteractionIsInState(CatInteractionState.Standing_Sleep))
                {
                    SetInteractionState(CatInteractionState.Standing_Hold);
                    _animationDict = _interactionManager.PickUpAnimationPairs;
                    shouldPickUp = true;
                }
            }
            // The same thing applies to the the floor pick up
            if (isIdle2)
            {
                if (!OtherInteractionIsInState(CatInteractionState.Floor) && !OtherInteractionIsInState(CatInteractionState.Floor_Sleep))
                {
                    SetInteractionState(CatInteractionState.Floor);
                    _animationDict = _interactionManager.FloorPickUpAnimationPairs;
                    shouldPickUp = true;
                }
            }
            if (!shouldPickUp)
            {
                if (!OtherInteractionIsInState(CatInteractionState.Patting))
                {
                    shouldPickUp = true;
                    SetInteractionState(CatInteractionState.Patting);
                    _animationDict = _interactionManager.PattingPreAnimationPairs;
                }
            }
            // If none of those happened, pick one of the patting, floor or standing hold states at random
            if (!shouldPickUp)
            {
                // Random.Range(0, 3) gives 0, 1 or 2; index 0 (Default) is mapped to Patting. This
                // fallback ignores what other interactions are doing.
                var temp = UnityEngine.Random.Range(0, 3);
                var possibleStates = new CatInteractionState[]
                {
                    CatInteractionState.Default, CatInteractionState.Floor, CatInteractionState.Standing_Hold
                };
                switch (possibleStates[temp])
                {
                    case CatInteractionState.Default:
                        SetInteractionState(CatInteractionState.Patting);
                        _animationDict = _interactionManager.PattingPreAnimationPairs;
                        break;
                    case CatInteractionState.Floor:
                        SetInteractionState(CatInteractionState.Floor);
                        _animationDict = _interactionManager.FloorPickUpAnimationPairs;
                        break;
                    case CatInteractionState.Standing_Hold:
                        SetInteractionState(CatInteractionState.Standing_Hold);
                        _animationDict = _interactionManager.PickUpAnimationPairs;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Stays in Patting, playing patting pairs, unless three conditions all hold: the pre-pat
        /// animation is not among the last five entries, more than five seconds remain, and a
        /// P_STOP_PATTING roll passes. Then it plays the post-pat pair and returns to Default.
        /// </summary>
        private void RunPattingStateLogic()
        {
            var shouldSnuggle = !FindInAnimationHistory(
                _interactionManager.PattingPreAnimationPairs.Keys.ElementAt(0), 4);
            if (shouldSnuggle)
            {
                shouldSnuggle = !InteractionAlmostEnded();
            }
            if (shouldSnuggle)
            {
                shouldSnuggle = UnityEngine.Random.value <= P_STOP_PATTING;
            }

            if (shouldSnuggle)
            {
                SetInteractionState(CatInteractionState.Default);
                _animationDict = _interactionManager.PattingPostAnimationPairs;
                return;
            }

            _animationDict = _interactionManager.PattingAnimationPairs;
        }
        
        /// <summary>
        /// Stand-hold step. It may put the cat down (to Default), go to Chair when a seat is
        /// reserved, or play a held animation; a held animation may start standing sleep.
        /// </summary>
        private void RunStandingHoldStateLogic()
        {
            // Looks back over the last seven entries for the pick-up animation, so a cat just
            // picked up is held for a while before a put-down can be rolled.
            var shouldSwitchState = !FindInAnimationHistory(
                _interactionManager.PickUpAnimationPairs.Keys.ElementAt(0), 6);

            if (_targetFurnitureInteraction != null)
            {
                // Only the state changes here, so _animationDict stays empty and no pair plays
                // this round; the next choice runs RunChairStateLogic.
                SetInteractionState(CatInteractionState.Chair);
                return;
            }
            
            // Decides to put the cat down based on the chance to switch the state.
            if (shouldSwitchState)
            {
                shouldSwitchState = UnityEngine.Random.value <= P_PUT_DOWN;
            }
            // If any other interaction is bewteen the standing hold and standing sleep states, disable this interaction
            // and run the other one
            if (_interactionManager.OtherInteractionIsInState(this, CatInteractionState.Standing_Hold) ||
                _interactionManager.OtherInteractionIsInState(this, CatInteractionState.Standing_Sleep))
            {
                shouldSwitchState = true;
            }
            
            if (shouldSwitchState)
            {
                SetInteractionState(CatInteractionState.Default);
                _animationDict = _interactionManager.PutDownAnimationPairs;
                return;
            }
            
            // Choose to either do a holding tick or do a hold animation
            var shouldHoldTick = !FindInAnimationHistory(
                _interactionManager.HeldAnimationPairs.Keys.ElementAt(0), 4);
            // If the cat has played the tick animation 2 times, force it to play something else
            if (shouldHoldTick)
            {
                shouldHoldTick = UnityEngine.Random.value <= P_HOLD_TICK;
            }
            if (!shouldHoldTick)
            {
                _animationDict = _interactionManager.HeldDefaultAnimation;
                return;
            }
            
            // Choose whether to fall asleep or play a snoopy animation, and if we don't choose any of those
            // play a default hold animation
            if (UnityEngine.Random.value <= P_FALL_ASLEEP)
            {
                SetInteractionState(CatInteractionState.Standing_Sleep);
                sleepLoopCount = 5;
                _animationDict = _interactionManager.HoldSleepAnimationPairs;
            }
            else if (UnityEngine.Random.value < P_ACT_SNOBBY)
            {
                _animationDict = _interactionManager.SnobbyAnimationPairs;
            }
            else
            {
                _animationDict = _interactionManager.HeldAnimationPairs;
            }
        }
        
        /// <summary>
        /// Plays another sleep pair for the current sleep variant and counts down. With a count of
        /// 5, the entry pair plus five more calls give six sleep pairs; the fifth call returns to
        /// the matching awake state while still playing a sleep pair.
        /// </summary>
        private void RunSleepStateLogic()
        {
            var backInteractionState = CatInteractionState.Default;
            switch (_interactionState)
            {
                case CatInteractionState.Standing_Sleep:
                    _animationDict = _interactionManager.HoldSleepAnimationPairs;
                    backInteractionState = CatInteractionState.Standing_Hold;
                    break;
                case CatInteractionState.Floor_Sleep:
                    _animationDict = _interactionManager.FloorSleepAnimationPairs;
                    backInteractionState = CatInteractionState.Floor;
                    break;
                case CatInteractionState.Chair_Sleep:
                    _animationDict = _interactionManager.ChairSleepAnimationPairs;
                    backInteractionState = CatInteractionState.Chair;
                    break;
            }
            sleepLoopCount--;
            // The exact test for zero means the count must be set before entering a sleep state,
            // as every branch that enters sleep does.
            if (sleepLoopCount == 0)
            {
                SetInteractionState(backInteractionState);
            }
        }
        
        /// <summary>
        /// Floor step: get up, play a floor tick, fall asleep or keep a floor hold, tried in that
        /// order. The sleep roll is made up front and is used only when the first two are skipped.
        /// </summary>
        private void RunFloorStateLogic()
        {
            var shouldPutDown = !FindInAnimationHistory(_interactionManager.FloorPickUpAnimationPairs.Keys.ElementAt(0), 3);
            var shouldSwitchAnimation = !FindInAnimationHistory(_interactionManager.FloorPickUpAnimationPairs.Keys.ElementAt(0), 4);
            var fallAsleep = UnityEngine.Random.value <= P_FALL_ASLEEP;
            
            // Getting up requires the floor pick-up to be outside the last four entries, a
            // P_GET_UP roll, and no other interaction in Default.
            if (shouldPutDown && (UnityEngine.Random.value <= P_GET_UP) && !OtherInteractionIsInState(CatInteractionState.Default))
            {
                SetInteractionState(CatInteractionState.Default);
                _animationDict = _interactionManager.FloorPutDownAnimationPairs;
                return;
            }
            if (shouldSwitchAnimation)
            {
                shouldSwitchAnimation = UnityEngine.Random.value <= P_FLOOR_TICK;
                if (shouldSwitchAnimation)
                {
                    _animationDict = _interactionManager.FloorTickAnimationPairs;
                    return;
                }
            }
            if (fallAsleep)
            {
                SetInteractionState(CatInteractionState.Floor_Sleep);
                sleepLoopCount = 5;
                _animationDict = _interactionManager.FloorSleepAnimationPairs;
                return;
            }
            _animationDict = _interactionManager.FloorHoldAnimationPairs;
        }
        
        /// <summary>
        /// Seated step: after the sit animation it plays the transition pair. Otherwise it may
        /// stand up carrying the cat, play a chair tick, fall asleep or play a chair animation,
        /// tried in that order.
        /// </summary>
        private void RunChairStateLogic()
        {
            // A lookback of 0 checks only the most recent entry, so this is true right after the
            // sit animation was the last pair.
            var isDone = FindInAnimationHistory(
                _interactionManager.ChairSitAnimationPairs.Keys.ElementAt(0), 0);
            var hug = FindInAnimationHistory(
                _interactionManager.DefaultToChairTransitionAnimationPairs.Keys.ElementAt(0), 4);
            var tick = FindInAnimationHistory(
                _interactionManager.ChairTickAnimationPairs.Keys.ElementAt(0), 4);
            var shouldPickUp = !hug;
            var shouldTick = !tick;
            var fallAsleep = UnityEngine.Random.value <= P_FALL_ASLEEP;
            
            if (isDone)
            {
                _animationDict = _interactionManager.DefaultToChairTransitionAnimationPairs;
                return;
            }
            
            // Standing up releases the seat and switches to Walking_Carry, which makes the main
            // loop start a carried walk on the next pair.
            if (shouldPickUp)
            {
                shouldPickUp = UnityEngine.Random.value <= P_PUT_DOWN;
                if (shouldPickUp)
                {
                    _animationDict = _interactionManager.HeldDefaultAnimation;
                    // Assumes a seat is reserved; reaching Chair through Standing_Hold or Default
                    // requires one.
                    _targetFurnitureInteraction.Occupied = false;
                    _targetFurnitureInteraction = null;
                    SetInteractionState(CatInteractionState.Walking_Carry);
                    return;
                }
            }
            
            if (shouldTick)
            {
                shouldTick = UnityEngine.Random.value <= P_FLOOR_TICK;
                if (shouldTick)
                {
                    _animationDict = _interactionManager.ChairTickAnimationPairs;
                    return;
                }
            }
            
            if (fallAsleep)
            {
                SetInteractionState(CatInteractionState.Chair_Sleep);
                sleepLoopCount = 5;
                _animationDict = _interactionManager.ChairSleepAnimationPairs;
                return;
            }
            _animationDict = _interactionManager.ChairAnimationPairs;
        }

        private void LockRendererSortingOrders()
        {
            _catAnimator.ShouldUpdateRendererSortingOrder = false;
            _customerAnimator.ShouldUpdateRendererSortingOrder = false;
        }

        /// <summary>
        /// Freezes sorting and sets orders from the cat animation. For seat poses the customer is
        /// placed on the seat renderer's order. Pat animations then give cat base = customer + 2,
        /// ear + 2, head + 4 and customer right arm + 8; e.g. customer 100 gives cat 102, ear 104,
        /// head 106, arm 108. Other animations give cat 103, ear 107, head 109 and arm 105, so the
        /// arm lies between the cat's body and ear.
        /// </summary>
        private void LockRendererSortingOrders(string catAnimation)
        {
            LockRendererSortingOrders();
            if (_targetFurnitureInteraction != null)
            {
                var furniture = _targetFurnitureInteraction.transform.parent.GetComponent<FurnitureBehaviour>();
                if (furniture != null)
                {
                    // Only applies when the seat's parent has a FurnitureBehaviour; the customer's
                    // base order then matches the seat's renderer order.
                    _customerAnimator.BaseRenderer.sortingOrder = furniture.GetComponentInChildren<FurnitureAnimator>().Renderer.sortingOrder;
                }
            }

            var customerBaseSortingOrder = _customerAnimator.BaseRenderer.sortingOrder;
            switch (catAnimation)
            {
                case "Stand_Pat":
                case "Stand_Pat_2":
                case "Stand_Pat_Pre":
                case "Stand_Pat_Post":
                    _catAnimator.BaseRenderer.sortingOrder = customerBaseSortingOrder + 2;
                    SetCatRenderersRelativeToBaseRenderer(LEarOffset: 2, headOffset: 4);
                    SetCustomerRenderersRelativeToBaseRenderer(backOffset: _customerAnimator.BackOffset, LArmOffset: _customerAnimator.LArmOffset, RArmOffset: 8);
                    break;
                default:
                    _catAnimator.BaseRenderer.sortingOrder = customerBaseSortingOrder + 3;
                    SetCatRenderersRelativeToBaseRenderer(LEarOffset: 4, headOffset: 6);
                    SetCustomerRenderersRelativeToBaseRenderer(backOffset: _customerAnimator.BackOffset, LArmOffset: _customerAnimator.LArmOffset, RArmOffset: 5);
                    break;
            }
        }
        
        /// <summary>
        /// Resets both animators' orders before turning automatic updates back on, so no frozen
        /// offsets remain.
        /// </summary>
        private void UnlockRendererSortingOrders()
        {
            _catAnimator.ResetRendererSortingOrders();
            _customerAnimator.ResetRendererSortingOrders();
            _catAnimator.ShouldUpdateRendererSortingOrder = true;
            _customerAnimator.ShouldUpdateRendererSortingOrder = true;
        }

        /// <summary>
        /// The back and arm renderers are set relative to the base renderer's current order, so set
        /// the base renderer first.
        /// </summary>
        private void SetCustomerRenderersRelativeToBaseRenderer(int backOffset, int LArmOffset, int RArmOffset)
        {
            var customerBaseSortingOrder = _customerAnimator.BaseRenderer.sortingOrder;
            _customerAnimator.BackRenderer.sortingOrder = customerBaseSortingOrder + backOffset;
            _customerAnimator.LArmRenderer.sortingOrder = customerBaseSortingOrder + LArmOffset;
            _customerAnimator.RArmRenderer.sortingOrder = customerBaseSortingOrder + RArmOffset;
        }
        
        private void SetCatRenderersRelativeToBaseRenderer(int LEarOffset, int headOffset)
        {
            var catBaseSortingOrder = _catAnimator.BaseRenderer.sortingOrder;
            _catAnimator.LEarRenderer.sortingOrder = catBaseSortingOrder + LEarOffset;
            _catAnimator.HeadRenderer.sortingOrder = catBaseSortingOrder + headOffset;
        }
        
        // This coroutine is used to reposition the cat attempting to get closer to the customer if the animation
        // requires it
        private System.Collections.IEnumerator RepositionCat(List<string> animationPair)
        {
            // Reset on every call so animations needing no walk get no extra delay in
            // RunInteraction.
            _attachmentDelay = 0; 
            var catAnimation = animationPair[1];
            AnimationMode targetAnimationMode = AnimationMode.Idle;
            var shouldReposition = false;
            var jump = false;
            // The cat ends facing the customer, i.e. opposite to the facing stored in
            // _customerFacesLeft.
            var shouldFaceLeftAfterReposition = !_customerFacesLeft;
            
            Vector2 realTarget = Vector2.zero;
            float offsetX;
            switch (catAnimation)
            {
                case "Pair_Succes":
                    shouldReposition = true;
                    jump = true;
                    // The offset is mirrored by facing, so the cat lands on the side the customer
                    // faces: 0.8 units left of a left-facing customer, 0.8 units right otherwise.
                    if (_customerFacesLeft)
                    {
                        offsetX = -0.8f;
                    }
                    else
                    {
                        offsetX = 0.8f;
                    }
                    realTarget = (Vector2) _customerBehaviour.transform.position + new Vector2(offsetX, 0);
                    break;
                case "Stand_Pat_Pre":
                    _attachmentDelay = 0.2f;
                    shouldReposition = true;
                    _waitForCatToReposition = true;
                    targetAnimationMode = AnimationMode.Stand_Look_Down;
                    if (_customerFacesLeft)
                    {
                        offsetX = -0.7827563f;
                    }
                    else
                    {
                        offsetX = 0.7827563f;
                    }
                    realTarget = (Vector2) _customerBehaviour.transform.position + new Vector2(offsetX, 0);
                    break;
                case "Floor_Hold_Pick_Up":
                    _attachmentDelay = 0.2f;
                    shouldReposition = true;
                    _waitForCatToReposition = true;
                    targetAnimationMode = AnimationMode.Floor_Sit_Look_Down;
                    if (_customerFacesLeft)
                    {
                        offsetX = -0.75f;
                    }
                    else
                    {
                        offsetX = 0.75f;
                    }
                    realTarget = (Vector2) _customerBehaviour.transform.position + new Vector2(offsetX, 0);
                    break;
                case "Stand_Hold_Pick_Up":
                    _attachmentDelay = 0.2f;
                    shouldReposition = true;
                    _waitForCatToReposition = true;
                    targetAnimationMode = AnimationMode.Stand_Look_Down;
                    if (_customerFacesLeft)
                    {
                        offsetX = -0.38f;
                    }
                    else
                    {
                        offsetX = 0.38f;
                    }
                    realTarget = (Vector2) _customerBehaviour.transform.position + new Vector2(offsetX, 0);
                    break;
                case "Chair_Hold_Pick_Up":
                    _attachmentDelay = 0.2f;
                    shouldReposition = true;
                    _waitForCatToReposition = true;
                    targetAnimationMode = AnimationMode.Chair_Sit_Look_Down;
                    if (_customerFacesLeft)
                    {
                        offsetX = 0f;
                    }
                    else
                    {
                        offsetX = 0f;
                    }
                    realTarget = (Vector2) _customerBehaviour.transform.position + new Vector2(offsetX, 0);
                    break;
            }
            // This checks if the cat will be able to reach the end target before running the animations and
            // stops the cat from repositioning if true
            if ((realTarget - (Vector2) _catBehaviour.transform.position).magnitude < 0.1f)
            {
                shouldReposition = false;
                _waitForCatToReposition = false;
            }
            if (shouldReposition)
            {
                // The customer is put into the look-down pose for the coming animation while the
                // cat comes over.
                _customerAnimator.SetMode(targetAnimationMode);
                _catAnimator.OffsetSortingOrder(5);
                _catBehaviour.UnlockBoneAttachment();
                if (jump)
                {
                    _catBehaviour.JumpToPoint(realTarget);
                }
                else
                {
                    // Walking is awaited here inside this coroutine; the main loop waits on
                    // _waitForCatToReposition, which is cleared only at the end after a further
                    // 0.25 s settle.
                    if (_waitForCatToReposition)
                    {
                        _catAI.BeginWalkToPoint(realTarget, true);
                        while (!_catBehaviour.HasReachedTarget && !InteractionShouldConclude && !InteractionShouldSuspend)
                        {
                            CheckShouldStopInteraction();
                            yield return 0;
                        }
                    }
                }
                _catAnimator.SetFaceLeft(shouldFaceLeftAfterReposition);
                _catAnimator.SetMode(AnimationMode.Idle);
                yield return new WaitForSeconds(0.25f);
                _waitForCatToReposition = false;
            }
            yield return 0;
        }

        // This function is used to update the facing direction of the customer after an interruption
        private void UpdateCustomerFacing()
        {
            _customerFacesLeft = _customerAnimator.GetIsFacingLeft();
            float offset = 1;
            // This checks will work only if the customer has moved somewhere
            if (!_worldBounds.IsPointInBounds((Vector2)_customerBehaviour.transform.position + new Vector2(offset, 0)))
            {
                _customerFacesLeft = true;
            }
            else if (!_worldBounds.IsPointInBounds((Vector2)_customerBehaviour.transform.position + new Vector2(-offset, 0)))
            {
                _customerFacesLeft = false;
            }
            _customerAnimator.SetFaceLeft(_customerFacesLeft);
            _catAnimator.SetFaceLeft(!_customerFacesLeft);
        }

        /// <summary>
        /// Mirrors a customer-relative offset for a left-facing customer, e.g. (0.8, 0) becomes
        /// (-0.8, 0), then jumps the cat there.
        /// </summary>
        private void SetCatRelativePosition(Vector2 positionRelativeToCustomer)
        {
            if (_customerFacesLeft)
            {
                positionRelativeToCustomer.x = -positionRelativeToCustomer.x;
            }
            _catBehaviour.JumpToPoint((Vector2)_customerBehaviour.transform.position + positionRelativeToCustomer);
        }
        
        // This function checks if the asked animation is among the last lookbackCount + 1 entries of the history.
        private bool FindInAnimationHistory(String animationToFind, int lookbackCount)
        {
            // Example: with 10 entries and lookbackCount 3, the range starts at index 6 with count
            // 4, covering the last four entries. With 2 entries, the start clamps to 0 and both
            // are searched. An empty history always returns false.
            if (AnimationHistory.Any())
            {
                var listBottomRange = AnimationHistory.Count - 1 - lookbackCount;
                if (listBottomRange < 0)
                {
                    listBottomRange = 0;
                }
                var listTopRange = AnimationHistory.Count - listBottomRange;
                var list = AnimationHistory.GetRange(listBottomRange, listTopRange);
                if (list.Contains(animationToFind))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Negative once the session has run over; suspension time is added so time spent suspended
        /// does not use up the session. E.g. a 30 min session suspended for 5 min ends 35 min after
        /// InteractionStartTime.
        /// </summary>
        public TimeSpan GetTimeLeftInInteraction()
        {
            return InteractionStartTime + SessionTime + InteractionSuspendDuration - _timeManager.GetTime();
        }
        
        // Flags the interaction to conclude once its session time has run out.
        private void CheckShouldStopInteraction()
        {
            if (GetTimeLeftInInteraction() <= TimeSpan.Zero)
            {
                // Only ever sets the flag; nothing here clears it.
                InteractionShouldConclude = true;
            }
        }

        /// <summary>
        /// Undoes the interaction setup: ends the cat's interaction mode, resumes both animators'
        /// coroutines and returns sorting to automatic.
        /// </summary>
        public void RevertBehaviourStatus()
        {
            _catBehaviour.EndInteraction();
            _catAnimator.ResumeCoroutines();
            _customerAnimator.ResumeCoroutines();
            _catBehaviour.UnlockBoneAttachment();
            UnlockRendererSortingOrders();
        }
        
        /// <summary>
        /// Runs after the main loop. It plays the closing pair for the current state, using the
        /// first key and its first cat animation, and waits for that pair, or for the pair still
        /// running, to finish. Then it restores the behaviours and marks the interaction suspended
        /// or concluded.
        /// </summary>
        public System.Collections.IEnumerator CleanupInteraction()
        {
            _catBehaviour.LockBoneAttachment();
            _catInstance.IsExcessCat = true;
            var finalAnimationPair = new List<string>();
            // Default, Initial and Walking_Carry have no closing pair here, so the loop below only
            // waits out the current pair.
            switch (_interactionState)
            {
                case CatInteractionState.Standing_Hold:
                case CatInteractionState.Standing_Sleep:
                    var baseAnimation = _interactionManager.PutDownAnimationPairs.Keys.ElementAt(0);
                    finalAnimationPair.Add(baseAnimation);
                    finalAnimationPair.Add(_interactionManager.PutDownAnimationPairs[baseAnimation][0]);
                    break;
                case CatInteractionState.Floor:
                case CatInteractionState.Floor_Sleep:
                    var baseAnimation2 = _interactionManager.FloorPutDownAnimationPairs.Keys.ElementAt(0);
                    finalAnimationPair.Add(baseAnimation2);
                    finalAnimationPair.Add(_interactionManager.FloorPutDownAnimationPairs[baseAnimation2][0]);
                    break;
                case CatInteractionState.Patting:
                    var baseAnimation3 = _interactionManager.PattingPostAnimationPairs.Keys.ElementAt(0);
                    finalAnimationPair.Add(baseAnimation3);
                    finalAnimationPair.Add(_interactionManager.PattingPostAnimationPairs[baseAnimation3][0]);
                    break;
                case CatInteractionState.Chair:
                case CatInteractionState.Chair_Sleep:
                    var baseAnimation4 = _interactionManager.ChairPutDownAnimationPairs.Keys.ElementAt(0);
                    finalAnimationPair.Add(baseAnimation4);
                    finalAnimationPair.Add(_interactionManager.ChairPutDownAnimationPairs[baseAnimation4][0]);
                    // Frees the reserved seat when the session ends seated.
                    _targetFurnitureInteraction.Occupied = false;
                    break;
            }

            if (finalAnimationPair.Count == 2)
            {
                AnimationPairFinishTime = _timeManager.GetTime() + TimeSpan.FromSeconds(BeginNewAnimationPair(finalAnimationPair));
            }

            while (AnimationPairFinishTime - _timeManager.GetTime() > TimeSpan.Zero)
            {
                yield return 0;
            }
            RevertBehaviourStatus();
            // Suspension is checked first and records SuspendStartTime, which ResumeInteraction
            // uses to measure the pause.
            if (InteractionShouldSuspend)
            {
                InteractionIsSuspended = true;
                SuspendStartTime = _timeManager.GetTime();
            }
            else if (InteractionShouldConclude)
            {
                InteractionHasConcluded = true;
            }
        }

        // Use this function to resume a suspended interaction
        public void ResumeInteraction()
        { 
            // The pause length is added to InteractionSuspendDuration, e.g. suspended at minute 20
            // and resumed at minute 26 extends the end time by 6 minutes.
            ResumeTime = _timeManager.GetTime();
            InteractionShouldSuspend = false;
            InteractionIsSuspended = false;
            InteractionSuspendDuration += ResumeTime - SuspendStartTime;
            _customerAI.InteractionInstance = this;
            // The match pair is not replayed because HasDoneMatchAnimation is still true.
            _customerBehaviour.StartCoroutine(RunInteraction());
        }
        
        // Use these 3 functions to set interaction states and prevent 
        // other interactions from starting at the same time ( for example CatState = standing, CattState = Standing )
        // used INSTEAD OF CatState and CatState properties
        private bool OtherInteractionIsInState(CatInteractionState newInteractionState)
        {
            // Delegates to the manager's table, passing this instance so its own state is not
            // counted.
            return _interactionManager.OtherInteractionIsInState(this, newInteractionState);
        }

        private bool InteractionAlmostEnded()
        {
            // True when five seconds or less remain, including after the end time has passed.
            return InteractionStartTime + SessionTime + InteractionSuspendDuration - _timeManager.GetTime() <=
                   TimeSpan.FromSeconds(5);
        }

        private void SetInteractionState(CatInteractionState newInteractionState)
        {
            // The manager is told first, then the local state is set, so OtherInteractionIsInState
            // checks elsewhere see the new state.
            _interactionManager.InteractionEnteredState(this, newInteractionState);
            _interactionState = newInteractionState;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // AnimationPairFinishTime has no proxy and is not rebuilt here.
            AnimationPairStartTime = DateTime.FromBinary(AnimationPairStartTimeProxy);
            SessionTime = TimeSpan.FromSeconds(SessionTimeProxy);
            InteractionStartTime = DateTime.FromBinary(InteractionStartTimeProxy);
            SuspendStartTime = DateTime.FromBinary(SuspendStartTimeProxy);
            ResumeTime = DateTime.FromBinary(ResumeTimeProxy);
            InteractionSuspendDuration = TimeSpan.FromSeconds(InteractionSuspendDurationProxy);
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            AnimationPairStartTimeProxy = AnimationPairStartTime.ToBinary();
            SessionTimeProxy = SessionTime.TotalSeconds;
            InteractionStartTimeProxy = InteractionStartTime.ToBinary();
            SuspendStartTimeProxy = SuspendStartTime.ToBinary();
            ResumeTimeProxy = ResumeTime.ToBinary();
            InteractionSuspendDurationProxy = InteractionSuspendDuration.TotalSeconds;
            // Only the last history entry is kept, or null when the history is empty;
            // SetManagersAndObjects replaces a null history with a new list.
            AnimationHistory = AnimationHistory.Count > 0 ? AnimationHistory.GetRange(AnimationHistory.Count - 1, 1) : null;
        }
    }
}
