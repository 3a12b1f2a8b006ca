/*
 * Runs a kitten's behaviour as a coroutine-driven state machine. Tick only asks for a decision
 * while the action is Unsure. DetermineNextAction picks the first match in a fixed priority list,
 * and SetCurrentAction stops the previous coroutine and starts the one for the new action. Most
 * coroutines end by setting the action back to Unsure, which hands control back to Tick on a later
 * frame. A sprint counter shared by RunAround and RunWait makes the kitten alternate between
 * bursts of running and a rest.
 */
using System.Collections;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.AI
{
    public class KittenAI : CatAI
    {
        /// <summary>
        /// Zenject factory that builds a kitten AI from a kitten animator and behaviour; the other
        /// constructor dependencies are supplied by injection.
        /// </summary>
        public new class Factory : Factory<KittenAnimator, KittenBehaviour, KittenAI> { }
        
        private KittenBehaviour _kittenBehaviour;
        private KittenInstance _kittenInstance;

        /// <summary>
        /// Runs left before the kitten tires: RunAround counts it down and RunWait refills it.
        /// </summary>
        private int _sprintCount;

        public KittenAI(AnimatorBase animator, BehaviourBase behaviour, WorldManager worldManager,
            NavigationManager navigationManager, FurnitureManager furnitureManager,
            ThoughtBubbleManager thoughtBubbleManager, TimeManager timeManager,
            MinigameManager minigameManager, HintsManager hintManager,
            MinigameInitiatorManager minigameInitiatorManager, FurnitureRoot furnitureRoot)
            : base(animator, behaviour, worldManager, navigationManager, furnitureManager,
                thoughtBubbleManager, timeManager, minigameManager, hintManager,
                minigameInitiatorManager, furnitureRoot)
        {
            // Both casts throw InvalidCastException unless the behaviour is a KittenBehaviour
            // whose instance is a KittenInstance.
            _kittenBehaviour = (KittenBehaviour)Behaviour;
            _kittenInstance = (KittenInstance)_kittenBehaviour.ItemInstance;

            // Unity's integer Random.Range excludes the maximum, so the kitten gets 5 to 9 runs.
            _sprintCount = Random.Range(5, 10);
        }
        
        public override void Tick(float deltaTime)
        {
            // Only an Unsure action triggers a decision, so a running coroutine keeps control
            // until it resets the action itself.
            if (CurrentAction == CatAction.Unsure)
            {
                DetermineNextAction();
            }
        }
        
        public override void DetermineNextAction()
        {
            // Checks run in priority order, and the first match wins. Returning to the box
            // outranks even dragging, so a kitten being dragged still retreats once the event
            // ends.
            if (ShouldReturnToBox())
            {
                SetCurrentAction(CatAction.Retreat);
                return;
            }
            
            if (_catBehaviour.IsDragging)
            {
                SetCurrentAction(CatAction.Disabled);
                return;
            }

            // A tired kitten always rests before it considers the scratch post or another run.
            if (_isTired)
            {
                SetCurrentAction(CatAction.Wait);
                return;
            }
            
            if (WantsToScratchPost())
            {
                SetCurrentAction(CatAction.ScratchPost);
                return;
            }
            
            if (FindRandomValidPoint())
            {
                SetCurrentAction(CatAction.MoveToPoint);
                return;
            }

            // This is the fallback when no random point is found; the base decision runs only on
            // this path, after Wait has already started.
            SetCurrentAction(CatAction.Wait);
            
            base.DetermineNextAction();
        }

        public override void SetCurrentAction(CatAction action)
        {
            // Asking for the current action again does nothing, so a running coroutine is not
            // restarted.
            if (action != _currentAction)
            {
                if (_currentRunningCoroutine != null)
                {
                    // Only one action coroutine runs at a time, so the previous one is stopped
                    // before the switch.
                    Behaviour.StopCoroutine(_currentRunningCoroutine);
                }

                // Exit handling for the action being left: leaving UpOnSurface plays the jump-down
                // animation.
                switch (CurrentAction)
                {
                    case CatAction.Sleep:
                        break;
                    case CatAction.UpOnSurface:
                        Animator.SetMode(AnimationMode.Jumping_Down);
                        break;
                }
                
                CurrentAction = action;
                
                // MoveToCustomer, UpOnSurface, Pay and Leave start no coroutine here, so the
                // kitten holds that action until something outside calls SetCurrentAction or
                // resets it to Unsure.
                switch (CurrentAction)
                {
                    case CatAction.Retreat:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunReturnToBox());
                        break;
                    case CatAction.Disabled:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunDisable());
                        break;
                    case CatAction.MoveToPoint:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunAround());
                        break;
                    case CatAction.MoveToCustomer:
                        break;
                    case CatAction.InteractWithCustomer:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunInteractWithCustomer());
                        break;
                    case CatAction.ScratchPost:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunScratchPost());
                        break;
                    case CatAction.UpOnSurface:
                        break;
                    case CatAction.Pay:
                        break;
                    case CatAction.Leave:
                        break;
                    case CatAction.Wait:
                        _currentRunningCoroutine = Behaviour.StartCoroutine(RunWait());
                        break;
                }
            }
        }
        
        private IEnumerator RunAround()
        {
            // Each run picks a fresh random point in the world area.
            TargetPoint = _navigationManager.FindRandomPointInWorldArea();
            BeginRunToPoint(TargetPoint);

            while (!Behaviour.HasReachedTarget)
            {
                yield return null;
            }
            
            // Example: with 1 run left, this run brings the count to 0 and sets the tired flag, so
            // the next decision chooses Wait.
            _sprintCount--;
            
            if (_sprintCount == 0)
            {
                _isTired = true;
            }

            // The property is set directly rather than through SetCurrentAction, so this coroutine
            // is not stopped and simply ends; Tick makes the next decision.
            CurrentAction = CatAction.Unsure;
        }

        private IEnumerator RunWait()
        {
            Animator.SetMode(AnimationMode.Idle);
            // The rest lasts a fixed 3 seconds of scaled game time.
            const float waitTime = 3f;
            yield return new WaitForSeconds(waitTime);

            _isTired = false;
            // Refills the sprint budget with the same 5 to 9 range as the constructor.
            _sprintCount = Random.Range(5, 10);
            
            CurrentAction = CatAction.Unsure;
        }

        private bool ShouldReturnToBox()
        {
            TimedEventInstance curEventInstance = _worldManager.GetTimedEventInstanceForEventType(TimedEventType.KittenEvent);
            // Returns true both when no kitten event instance exists and when it exists but is
            // inactive.
            if (curEventInstance == null || !curEventInstance.IsEventActive)
            {
                return true;
            }

            return false;
        }
        
        private IEnumerator RunReturnToBox()
        {
            // Dragging is switched off for good on this path; nothing here turns it back on.
            _kittenBehaviour.DragEnabled = false;

            // The kitten heads to the world origin.
            Vector3 position = Vector3.zero;
            BeginWalkToPoint(position, true);
            
            // The action is not reset to Unsure afterwards, so the kitten stays in Retreat and
            // Tick makes no further decisions.
            while (!Behaviour.HasReachedTarget)
            {
                yield return null;
            }
        }
        
        private IEnumerator RunInteractWithCustomer()
        {
            // Dragging stays blocked for as long as the instance reports a customer interaction.
            _kittenBehaviour.DragEnabled = false;
            
            while (_kittenInstance.IsInCustomerInteraction)
            {
                yield return null;
            }

            _kittenBehaviour.DragEnabled = true;
            // The interaction is cleared before the kitten becomes Unsure again, because readers
            // such as snapshot checks treat a non-null InteractionInstance as being in an
            // interaction.
            InteractionInstance = null;

            // Writes the backing field directly, which skips SetCurrentAction's coroutine stop and
            // exit handling.
            _currentAction = CatAction.Unsure;
        }
        
        public override void Unsubscribe()
        {
            // Detaches the renderer toggle from furniture-mode changes so the manager no longer
            // calls into this kitten.
            _furnitureManager.OnFurnitureModeSet -= Behaviour.SetRenderersActive;
        }
    }
}
