/*
 * Serializable event-tracking state: the current event's ID, its currency amount, the completion
 * count, the indices of claimed rewards and several flags. EventBoosterCreateTime is not saved
 * directly; OnBeforeSerialize packs it into a long with ToBinary and OnAfterDeserialize restores
 * it with FromBinary.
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

namespace CatCafe.Instances
{
    [System.Serializable]
    public class IGEventTrackerInstance : ISerializationCallbackReceiver
    {
        public string CurrentEventID;

        public int CurrentEventCurrencyQuantity;

        public int NumCompletions;

        public List<int> RewardsClaimedIndices;

        public bool PlayerAlreadyOwnedUniqueMaxTierReward;

        public bool EventPackHasBeenCreated;

        public bool EventBoosterActive;

        [NonSerialized]
        public DateTime EventBoosterCreateTime;

        [SerializeField]
        public long EventBoosterCreateTimeProxy;

        // Represents the current event (and its active rewards), along with the user's progress towards that event.
        public IGEventTrackerInstance()
        {
            // Created here so a new tracker starts with an empty list, not null.
            RewardsClaimedIndices = new List<int>();
        }

        public void OnAfterDeserialize()
        {
            EventBoosterCreateTime = DateTime.FromBinary(EventBoosterCreateTimeProxy);
        }

        public void OnBeforeSerialize()
        {
            EventBoosterCreateTimeProxy = EventBoosterCreateTime.ToBinary();
        }
    }
}
