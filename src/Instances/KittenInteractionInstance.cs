/*
 * Runs one customer's session with up to MAX_KITTENS kittens. Each added kitten gets an entry at
 * the same index in six parallel lists and its own coroutine, started on the customer's behaviour.
 * The coroutine pays a token reward, moves the kitten to the customer, fixes both draw orders,
 * waits INTERACTION_DURATION_MS of TimeManager time and then removes the kitten. The customer's
 * animation mode follows the kitten count, and when the last kitten leaves the interaction is
 * marked concluded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;
using System.Collections;


namespace CatCafe.Instances
{
    [Serializable]
    public class KittenInteractionInstance : InteractionInstance
    {
        /// <summary>
        /// Public static and writable, so a change affects every interaction; the value 3 matches
        /// the three kitten modes in UpdateCustomerAnimation.
        /// </summary>
        public static int MAX_KITTENS = 3;
        /// <summary>
        /// 5000 ms is 5 s per kitten, measured in TimeManager time.
        /// </summary>
        public static double INTERACTION_DURATION_MS = 5000;
        public static int REWARD_PER_INTERACTION = 2;

        // Serialized fields
        public List<string> InteractingKittenIDs;

        /// <summary>
        /// Entry i is the TimeManager time when kitten i joined, kept index-aligned with
        /// InteractingKittenIDs.
        /// </summary>
        [NonSerialized]
        public List<System.DateTime> KittenInteractionStartTimes;

        [SerializeField]
        public List<double> KittenInteractionStartTimesProxy;

        // Managers and objects
        [NonSerialized]
        List<KittenInstance> _kittenInstances;

        [NonSerialized]
        List<KittenBehaviour> _kittenBehaviours;

        [NonSerialized]
        List<KittenAI> _kittenAIs;

        [NonSerialized]
        List<KittenAnimator> _kittenAnimators;

        CollectibleManager _collectibleManager;

        public KittenInteractionInstance
        (
            InteractionManager interactionManager,
            TimeManager timeManager,
            FurnitureManager furnitureManager,
            DataManager dataManager,
            CollectibleManager collectibleManager,
            WorldBounds worldBounds,
            CustomerInstance customer,
            KittenInstance kitten
        ) : base
        (
            interactionManager, null, timeManager, furnitureManager, dataManager, worldBounds, customer
        )
        {
            List<KittenInstance> kittens = new List<KittenInstance>();
            kittens.Add(kitten);

            SetManagersAndObjects(kittens, collectibleManager);
        }

        public void SetManagersAndObjects(List<KittenInstance> kittens, CollectibleManager collectibleManager)
        {
            _collectibleManager = collectibleManager;
            
            // Resets every list first, so the given kittens replace any tracked before; kittens
            // past MAX_KITTENS are logged and skipped.
            InteractingKittenIDs = new List<string>();
            KittenInteractionStartTimes = new List<DateTime>();
                        
            _kittenInstances = new List<KittenInstance>();
            _kittenBehaviours = new List<KittenBehaviour>();
            _kittenAIs = new List<KittenAI>();
            _kittenAnimators = new List<KittenAnimator>();

            for (int k = 0; k < kittens.Count; k++)
            {
                AddKittenToInteraction(kittens[k]);
            }
        }

        public void AddKittenToInteraction(KittenInstance kitten)
        {
            // Can we add this kitten?
            if (_kittenInstances.Count >= MAX_KITTENS)
            {
                Debug.LogWarning("Cannot add any more kittens to this interaction.");
                return;
            }

            // Appended to every list, so the new kitten's index is Count - 1; with no duplicate
            // check, IndexOf finds a twice-added kitten at its first index.
            _kittenInstances.Add(kitten);            
            InteractingKittenIDs.Add(kitten.InstanceID);

            // Precondition: Behaviour must be a KittenBehaviour whose AI is a KittenAI; otherwise
            // the as-cast gives null and the next line throws.
            KittenBehaviour kittenBehaviour = kitten.Behaviour as KittenBehaviour;
            KittenAI kittenAI = kittenBehaviour.AI as KittenAI;
            KittenAnimator kittenAnimator = kittenAI.Animator as KittenAnimator;

            _kittenBehaviours.Add(kittenBehaviour);
            _kittenAIs.Add(kittenAI);
            _kittenAnimators.Add(kittenAnimator);

            // Assign this interaction to kitten
            kittenAI.InteractionInstance = this;

            // Recorded before the coroutine starts, because the coroutine reads this time by index
            // straight away.
            KittenInteractionStartTimes.Add(_timeManager.GetTime());

            // StartCoroutine runs RunKittenInteraction up to its first yield before returning, so
            // every list entry above must already be in place.
            _customerBehaviour.StartCoroutine(RunKittenInteraction(kitten));
        }

        public void RemoveKittenFromInteraction(KittenInstance kitten)
        {
            // Precondition: the kitten must be tracked; otherwise IndexOf returns -1 and RemoveAt
            // throws ArgumentOutOfRangeException.
            int index = _kittenInstances.IndexOf(kitten);

            // Removing the same index from all six lists keeps them aligned; removing B from [A,
            // B, C] moves C from index 2 to 1.
            _kittenInstances.RemoveAt(index);            
            InteractingKittenIDs.RemoveAt(index);
            _kittenBehaviours.RemoveAt(index);
            _kittenAIs.RemoveAt(index);
            _kittenAnimators.RemoveAt(index);
            KittenInteractionStartTimes.RemoveAt(index);

            kitten.IsInCustomerInteraction = false;

            if (_kittenInstances.Count == 0)
            {
                InteractionHasConcluded = true;
                Debug.LogFormat("Kitten interaction concluded at {0}", _timeManager.GetTime());
            }

            // Because we've potentially shifted a kitten's position in kitten instances, we need to call this on all involved kittens
            foreach(KittenInstance kittenInstance in _kittenInstances)
            {
                UpdateKittenAnimation(kittenInstance);
            }
        }

        public IEnumerator RunKittenInteraction(KittenInstance kitten)
        {
            // Looks this kitten up once and copies its objects and start time into locals, so
            // later removals that shift indices do not change what this coroutine uses.
            int index = _kittenInstances.IndexOf(kitten);
            Debug.LogFormat("This kitten index: {0}", index);

            KittenBehaviour kittenBehaviour = _kittenBehaviours[index];
            KittenAI kittenAI = _kittenAIs[index];
            KittenAnimator kittenAnimator = _kittenAnimators[index];

            System.DateTime thisInteractionStartTime = KittenInteractionStartTimes[index]; 

            kitten.IsInCustomerInteraction = true;

            kittenAI.FullInterrupt();
            // The REWARD_PER_INTERACTION tokens (2) are created at the kitten's position when it
            // joins, not when it leaves.
            _collectibleManager.CreateCollectible(Currency.Tokens, REWARD_PER_INTERACTION, kittenBehaviour.transform.position, true);
            kittenBehaviour.JumpToPoint(_customerBehaviour.transform.position);
            kittenAI.SetCurrentAction(CatAction.InteractWithCustomer);

            LockCustomerRendererSortingOrder();
            LockKittenRendererSortingOrder(kittenAnimator, _kittenAnimators.IndexOf(kittenAnimator));

            // The kitten faces the opposite way to the customer: a left-facing customer gives
            // SetFaceLeft(false).
            kittenAnimator.SetFaceLeft(!_customerAnimator.GetIsFacingLeft());
            UpdateCustomerAnimation();
            UpdateKittenAnimation(kitten);

            // Polls once per frame; yield return 0 waits one frame, and the end test uses
            // TimeManager time rather than frame count.
            while(!ShouldInteractionFinish(thisInteractionStartTime))
            {
                yield return 0;
            }

            // Removal lowers the count, so the next mode fits the kittens left: going from 2 to 1
            // gives Interacting_Kitten_A, and from 1 to 0 gives WaitForKitten.
            UnlockKittenRendererSortingOrder(kittenAnimator);
            RemoveKittenFromInteraction(kitten);

            UpdateCustomerAnimation();
            
            // The customer stays locked while any kitten remains, since those kittens' orders were
            // set relative to it.
            if(InteractionHasConcluded)
            {
                UnlockCustomerRendererSortingOrder();
            }
        }

        // Animation and sorting
        private void UpdateCustomerAnimation()
        {            
            switch(_kittenInstances.Count)
            {
                case 1:
                _customerAnimator.SetMode(AnimationMode.Interacting_Kitten_A);
                break;

                case 2:
                _customerAnimator.SetMode(AnimationMode.Interacting_Kitten_B);
                break;

                case 3:
                _customerAnimator.SetMode(AnimationMode.Interacting_Kitten_C);
                break;

                default:
                _customerAnimator.SetMode(AnimationMode.WaitForKitten);
                break;
            }
        }

        private void UpdateKittenAnimation(KittenInstance kitten)
        {
            int index = _kittenInstances.IndexOf(kitten);
            KittenAnimator kittenAnimator = _kittenAnimators[index];
            
            switch(index)
            {                
                   case 0:
                   break;
                   
                   case 1:
                   break;

                   case 2:
                   break;
                                   
            }
        }

        private void LockCustomerRendererSortingOrder()
        {
            _customerAnimator.ShouldUpdateRendererSortingOrder = false;
   
            // Example: a customer base order of 120 gives the right arm 123, above a locked
            // kitten's base at 121 and head at 122.
            int currentSortingOrder = _customerAnimator.BaseRenderer.sortingOrder;

            // Workaround: quick fix to allow the arm to pat the kitten's head
            _customerAnimator.RArmRenderer.sortingOrder = currentSortingOrder + 3;
        }

        private void LockKittenRendererSortingOrder(KittenAnimator kittenAnimator, int index)
        {
            // Every kitten gets the same two offsets from the customer's base order, so several
            // kittens share orders; the ear renderer is not changed here.
            kittenAnimator.ShouldUpdateRendererSortingOrder = false;

            int currentSortingOrder = _customerAnimator.BaseRenderer.sortingOrder;

            kittenAnimator.BaseRenderer.sortingOrder = currentSortingOrder + 1;
            kittenAnimator.HeadRenderer.sortingOrder = currentSortingOrder + 2;
        }

        private void UnlockKittenRendererSortingOrder(KittenAnimator kittenAnimator)
        {
            kittenAnimator.ShouldUpdateRendererSortingOrder = true;
        }

        private void UnlockCustomerRendererSortingOrder()
        {
            _customerAnimator.ShouldUpdateRendererSortingOrder = true;
        }

        // Interaction length
        private bool ShouldInteractionFinish(DateTime kittenInteractionStartTime)
        {
            // True once start + 5000 ms is at or before now: a kitten joining at time t finishes
            // on the first check at t + 5 s or later.
            if ((kittenInteractionStartTime + TimeSpan.FromMilliseconds(INTERACTION_DURATION_MS)) <= _timeManager.GetTime())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }  
}
