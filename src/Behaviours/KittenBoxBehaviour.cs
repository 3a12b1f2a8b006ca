/*
 * Moves a kitten box item through a fixed state sequence that is stored on its KittenBoxInstance.
 * The box slides in to a random world point from 10 units to its left, waits for customers,
 * releases kittens, then slides 10 units further left and destroys itself. Each public
 * Play*Sequence method writes the new state before it starts any movement.
 * HandleReachedDestination reads that state when a move finishes and picks the next step, so the
 * write must come first. Start replays the open or closed box animation that matches whatever
 * state the instance already holds. The nested Factory attaches the instance, AI and animator that
 * every cast here relies on.
 */
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.Instances;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
	public class KittenBoxBehaviour : BehaviourBase
	{
		/// <summary>
		/// Horizontal offset used for both slides: the box starts 10 units left of its target and
		/// leaves 10 units left of where it stopped.
		/// </summary>
		public readonly Vector2 SlideOffset = new Vector2(-10, 0);
		public Vector2 KittenBoxTargetLocation;

		private KittenBehaviour.Factory _kittenBehaviourFactory;
		private WorldManager _worldManager;
		private NavigationManager _navigationManager;

		[Inject]
		private void Initialise(KittenBehaviour.Factory kittenFactory, WorldManager worldManager, NavigationManager navigationManager)
		{
			_kittenBehaviourFactory = kittenFactory;
			_worldManager = worldManager;
			_navigationManager = navigationManager;
		}

		protected override void Awake()
		{
			base.Awake();
			// Subscribed once here, so every finished BeginMoveToPoint ends up in
			// HandleReachedDestination.
			OnDestinationReached += HandleReachedDestination;
			// Sets the speed for the run movement type, which both slide moves pass.
			MovementTypesToSpeeds[MovementType.Run] = 5.0f;
		}

		protected override void Start()
		{
			base.Start();
			// The as-casts assume ItemInstance is a KittenBoxInstance and AI is a KittenBoxAI, as
			// the Factory sets them.
			switch ((ItemInstance as KittenBoxInstance).KittenBoxState)
			{
				case KittenBoxState.TransitionIn:
					(this.AI as KittenBoxAI).PlayCloseBoxAnimation();
					break;
				case KittenBoxState.KittenModeInProgress:
					(this.AI as KittenBoxAI).PlayOpenBoxAnimation();
					break;
				case KittenBoxState.WaitingForKittens:
					(this.AI as KittenBoxAI).PlayOpenBoxAnimation();
					break;
				case KittenBoxState.TransitionOut:
					(this.AI as KittenBoxAI).PlayCloseBoxAnimation();
					break;
				default:
					break;
			}
		}

		private void HandleReachedDestination()
		{
			switch ((ItemInstance as KittenBoxInstance).KittenBoxState)
			{
				case KittenBoxState.TransitionIn:
					// The arrival slide has finished, so the coroutine now polls the customers
					// before anything else happens.
					StartCoroutine(WaitForCustomersReady());
					break;

				case KittenBoxState.TransitionOut:
					DestroySelf();
					break;

				case KittenBoxState.KittenModeInProgress:
				case KittenBoxState.WaitingForKittens:
				default:
					break;
			}
		}

		/// <summary>
		/// Polls once per frame until each customer's CustomerAI reports ReadyForKittenMode. It
		/// walks the customer list taken once when the coroutine starts. With no customers it ends
		/// after one frame. It only waits and starts nothing itself.
		/// </summary>
		private IEnumerator WaitForCustomersReady()
		{
			List<CustomerInstance> allCustomers = _worldManager.GetAllCustomersInWorld();
			bool allCustomersReady = false;
			while(allCustomersReady == false)
			{
				allCustomersReady = true;
				foreach(var customerInstance in allCustomers)
				{
					if((customerInstance.Behaviour.AI as CustomerAI).ReadyForKittenMode == false)
					{
						allCustomersReady = false;
					}
				}
				yield return 0;
			}
		}

		public void PlayArriveSequence()
		{
			(ItemInstance as KittenBoxInstance).KittenBoxState = KittenBoxState.TransitionIn;
			this.KittenBoxTargetLocation = _navigationManager.FindRandomPointInWorldArea();
			// Example: a target of (3, 4) gives a start of (-7, 4), so the box runs 10 units to
			// the right onto the target.
			Vector2 startPosition = KittenBoxTargetLocation + SlideOffset;
			transform.position = startPosition;
			this.BeginMoveToPoint(KittenBoxTargetLocation, MovementType.Run, true, 1.0f);
		}

		public void PlayStartKittenEventSequence()
		{
			(ItemInstance as KittenBoxInstance).KittenBoxState = KittenBoxState.KittenModeInProgress;
			(this.AI as KittenBoxAI).PlayOpenBoxAnimation();
			// Each kitten gets a new instance marked as in the world and spawns on the box's
			// current position.
			for(int i = 0; i < (ItemInstance as KittenBoxInstance).NumberOfKittens; ++i)
			{
				var kitten = new KittenInstance();
				kitten.IsInWorld = true;
				var kittenBehaviour = _kittenBehaviourFactory.Create(kitten);
				kittenBehaviour.transform.position = transform.position;
			}
		}

		public void PlayEndKittenEventSequence()
		{
			(ItemInstance as KittenBoxInstance).KittenBoxState = KittenBoxState.WaitingForKittens;
			// WaitingForKittens is overwritten at once by the TransitionOut state that
			// PlayLeaveSequence sets.
			this.PlayLeaveSequence();
		}

		public void PlayLeaveSequence()
		{
			(ItemInstance as KittenBoxInstance).KittenBoxState = KittenBoxState.TransitionOut;
			(this.AI as KittenBoxAI).PlayCloseBoxAnimation();
			// The offset is taken from the current position, not from KittenBoxTargetLocation.
			Vector2 removeTarget = (Vector2)transform.position + SlideOffset;
			BeginMoveToPoint(removeTarget, MovementType.Run, true,1.0f);
		}

		public void DestroySelf()
		{
			Destroy(this.gameObject);
		}

		public class Factory : Factory<KittenBoxBehaviour>
		{
			[Inject]
			private void Initialise()
			{
			}

			public KittenBoxBehaviour Create(KittenBoxInstance kittenBoxInstance)
			{
				var behaviour = base.Create();
				behaviour.ItemInstance = kittenBoxInstance;
				// need to assign the behaviour for now. We don't want 
				// to register it while we are loading the world stuff
				// because we don't have the behaviour connected to world
				kittenBoxInstance.SetBehaviour(behaviour, false);
				behaviour.AI = new KittenBoxAI();

				var kittenBoxAnimator = behaviour.GetComponentInChildren<KittenBoxAnimator>();
				behaviour.AI.Animator = kittenBoxAnimator;

				return behaviour;
			}
		}
	}
}
