/*
 * Holds the shared state of one customer's interaction. It keeps serialized flags for whether the
 * interaction has concluded or been suspended, and the requests to do either. Timestamps are held
 * twice, as DateTime or TimeSpan fields that are not serialized and as long or double Proxy fields
 * that are. It also keeps references to managers and to the customer's AI, animator and behaviour.
 * These references are filled only by SetManagersAndObjects, which must run before the location
 * accessors because they read _customerBehaviour.
 */
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Managers;
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class InteractionInstance : ItemInstance
    {
        /// <summary>
        /// The ID of the customer instance that is involved in this interaction
        /// </summary>
        public string CustomerID;
        /// <summary>
        /// When saved interactions are reloaded, InteractionManager links the cat's AI back to the
        /// interaction only if this flag is false, though it restarts the interaction's coroutine
        /// either way.
        /// </summary>
        public bool InteractionHasConcluded;
        public bool InteractionShouldConclude;
        public bool InteractionIsSuspended;
        public bool InteractionShouldSuspend;
        /// <summary>
        /// This value is not serialized; the Proxy field beside it is the serialized form of the
        /// same time.
        /// </summary>
        [NonSerialized]
        public DateTime InteractionStartTime;
        public long InteractionStartTimeProxy;
        [NonSerialized]
        public DateTime SuspendStartTime;
        public long SuspendStartTimeProxy;
        [NonSerialized]
        public DateTime ResumeTime;
        public long ResumeTimeProxy;
        [NonSerialized]
        public TimeSpan InteractionSuspendDuration;
        public double InteractionSuspendDurationProxy;

        /// <summary>
        /// These references are set only through SetManagersAndObjects, so they stay null after the
        /// parameterless constructor.
        /// </summary>
        protected CustomerInstance _customerInstance;
        protected CustomerAnimator _customerAnimator;
        protected CustomerBehaviour _customerBehaviour;
        protected CustomerAI _customerAI;
        protected InteractionManager _interactionManager;
        protected FurnitureManager _furnitureManager;
        protected TimeManager _timeManager;
        protected DataManager _dataManager;
        protected WorldBounds _worldBounds;
        protected NavigationManager _navigationManager;

        /// <summary>
        /// Leaves every reference null; InitializeLoadedCatInteractionInstances calls
        /// SetManagersAndObjects on reloaded instances before running them.
        /// </summary>
        public InteractionInstance()
        {
        }

        public InteractionInstance(InteractionManager interactionManager, NavigationManager navigationManager, TimeManager timeManager, FurnitureManager furnitureManager, DataManager dataManager, WorldBounds worldBounds, CustomerInstance customer)
        {
            // This must come first, because the start time below reads _timeManager, which is
            // assigned in this call.
            SetManagersAndObjects(customer, interactionManager, navigationManager, timeManager, furnitureManager, dataManager, worldBounds);
            InteractionHasConcluded = false;
            InteractionStartTime = _timeManager.GetTime();
        }

        /// <summary>
        /// Besides storing references, this links the customer's AI back to this interaction, so
        /// calling it on a second interaction for the same customer replaces that link.
        /// </summary>
        public void SetManagersAndObjects(CustomerInstance customerInstance, InteractionManager interactionManager, NavigationManager navigationManager, TimeManager timeManager, FurnitureManager furnitureManager, DataManager dataManager, WorldBounds worldBounds)
        {
            _customerInstance = customerInstance;
            CustomerID = customerInstance.InstanceID;
            _interactionManager = interactionManager;
            _navigationManager = navigationManager;
            _timeManager = timeManager;
            _furnitureManager = furnitureManager;
            _dataManager = dataManager;
            _worldBounds = worldBounds;
            // These casts throw InvalidCastException if the customer's AI, animator or behaviour
            // is not of the Customer type.
            _customerAI = (CustomerAI)_customerInstance.Behaviour.AI;
            _customerAI.InteractionInstance = this;
            _customerAnimator = (CustomerAnimator)_customerAI.Animator;
            _customerBehaviour = (CustomerBehaviour)_customerAI.Behaviour;
        }

        public void SuspendInteraction()
        {
            InteractionShouldSuspend = true;
        }

        public Vector2 GetInteractionLocation()
        {
            // The implicit conversion from Vector3 drops the z coordinate; InteractionManager uses
            // this point as a spawn position.
            return _customerBehaviour.transform.position;
        }

        public Transform GetCustomerTransform()
        {
            return _customerBehaviour.transform;
        }

        public CustomerInstance GetCustomerInstance()
        {
            return _customerInstance;
        }
    }
}
