/*
 * Holds the serializable state of one customer: its generated details, arrival, pairing and
 * payment flags, and the cat level, traits or specific cat it wants. The DateTime and TimeSpan
 * timings are excluded from serialization and mirrored in numeric proxy fields. OnBeforeSerialize
 * fills those proxies and OnAfterDeserialize rebuilds the timings from them, each after calling
 * its base hook. A static comparison orders customers by desired level.
 */
using CatCafe.Enums;
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class CustomerInstance : ItemInstance
    {
        /* Procedurally generated instance details */
        public RandomCustomerInstance RandomCustomerInstance;
        /* Cat paired with this customer */
        [NonSerialized]
        public CatInstance PairedCatInstance;

        /* State */
        public bool HasRandomInstanceGenerated;
        public bool Arrived;
        public bool HasPaired;
        public bool Paid;
        public bool PaidBonus;

        /// <summary>
        /// True when the runtime object is a VIPCustomerInstance or a subclass of it. No stored
        /// flag backs it, so it always matches the object's actual type.
        /// </summary>
        public bool IsVIPInstance
        {
            get
            {
                return this is VIPCustomerInstance;
            }
        }

        /* Desired cat traits */
        public int DesiredLevel;
        public CatTrait[] DesiredTraits;
        /// <summary>
        /// Derived from DesiredCatID: a null and an empty ID both mean that no specific cat is
        /// wanted.
        /// </summary>
        public bool DesiresSpecificCat
        {
            get
            {
                return !String.IsNullOrEmpty(DesiredCatID);
            }
        }    
        public string DesiredCatID;

        /* Happiness flags */
        public bool IsPicky;

        /* Interaction timings */
        [NonSerialized]
        public DateTime ArriveTime;
        [NonSerialized]
        public DateTime SessionStartTime;
        [NonSerialized]
        public DateTime CurrentInteractionStartTime;
        [NonSerialized]
        public TimeSpan TotalInteractionTime;
        [NonSerialized]
        public TimeSpan NextInteractionTarget;
        [NonSerialized]
        public TimeSpan TotalSessionTargetTime;
        [NonSerialized]
        public TimeSpan MaxWaitTime;

        /* Serialized timings */
        public long ArriveTimeProxy;
        public long SessionStartTimeProxy;
        public long CurrentInteractionStartTimeProxy;
        public double TotalInteractionTimeProxy;
        public double NextInteractionTargetProxy;
        public double TotalSessionTargetTimeProxy;
        public double MaxWaitTimeProxy;

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();

            // ToBinary packs each DateTime's ticks and Kind into one long that DateTime.FromBinary
            // unpacks after deserialization.
            ArriveTimeProxy = ArriveTime.ToBinary();
            SessionStartTimeProxy = SessionStartTime.ToBinary();
            CurrentInteractionStartTimeProxy = CurrentInteractionStartTime.ToBinary();
            // TimeSpans are stored as total seconds in a double: a MaxWaitTime of 90 seconds
            // becomes 90.0, and TimeSpan.FromSeconds turns it back into 1:30.
            TotalInteractionTimeProxy = TotalInteractionTime.TotalSeconds;
            NextInteractionTargetProxy = NextInteractionTarget.TotalSeconds;
            TotalSessionTargetTimeProxy = TotalSessionTargetTime.TotalSeconds;
            MaxWaitTimeProxy = MaxWaitTime.TotalSeconds;
        }

        public override void OnAfterDeserialize()
        {
            // Base state is restored before this class rebuilds its own timings from their
            // proxies.
            base.OnAfterDeserialize();
            
            ArriveTime = DateTime.FromBinary(ArriveTimeProxy);
            SessionStartTime = DateTime.FromBinary(SessionStartTimeProxy);
            CurrentInteractionStartTime = DateTime.FromBinary(CurrentInteractionStartTimeProxy);
            TotalInteractionTime = TimeSpan.FromSeconds(TotalInteractionTimeProxy);
            NextInteractionTarget = TimeSpan.FromSeconds(NextInteractionTargetProxy);
            TotalSessionTargetTime = TimeSpan.FromSeconds(TotalSessionTargetTimeProxy);
            MaxWaitTime = TimeSpan.FromSeconds(MaxWaitTimeProxy);
        }

        /// <summary>
        /// Returns -1, 0 or 1, so it can serve as a Comparison for sorting by ascending desired
        /// level. For levels 3 and 5 it returns -1, which puts the level-3 customer first. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public static int CompareDesiredLevel(CustomerInstance a, CustomerInstance b)
        {
            if (a.DesiredLevel > b.DesiredLevel)
                return 1;
            else if (a.DesiredLevel < b.DesiredLevel)
                return -1;
            else
                return 0;
        }
    }
    
}
