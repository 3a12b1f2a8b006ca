/*
 * Keeps the timestamps used for scheduling, plus the amount of time cheated. Unity does not
 * serialize DateTime or TimeSpan, so each value is paired with a serialized proxy. DateTimes are
 * packed with ToBinary and restored with FromBinary, and the TimeSpan is stored as total seconds.
 * A timestamp that was never set packs to 0 and comes back as DateTime.MinValue. Any new timestamp
 * needs its proxy handled in both callbacks, or it will silently reset on load.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class ScheduleInstance : ISerializationCallbackReceiver
    {
        [NonSerialized] 
        public TimeSpan TimeCheated;
        /// <summary>
        /// Total seconds of the cheated TimeSpan, stored as a double.
        /// </summary>
        public double TimeCheatedProxy;
        
        [NonSerialized] 
        public DateTime LastFreeChestTime;
        public long _lastFreeChestTimeProxy;

        [NonSerialized] 
        public DateTime LastCustomerDueToFinishNotificationTime;
        public long _lastCustomerDueToFinishNotificationTimeProxy;
    
        [NonSerialized] 
        public DateTime LastVIPArrivalTime;
        public long _lastVIPCustomerArrivalTimeProxy;
    
        [NonSerialized] 
        public DateTime LastVideoMinigamePlayTime;
        /// <summary>
        /// Unlike its neighbours, this proxy has no Proxy suffix; renaming it would change the
        /// serialized key.
        /// </summary>
        public long _lastVideoMinigamePlayTime;

        [NonSerialized] 
        public DateTime LastUniqueCustomerArrivalTime;
        public long _lastUniqueCustomerArrivalTimeProxy;
    
        [NonSerialized]
        public DateTime NextTieredIAPTime;
        public long _nextTieredIAPTimeProxy;

        [NonSerialized]
        public DateTime LastSnapshotIncentivisedShareTime;
        public long _lastSnapshotIncentivisedShareTimeProxy;
        
        public void OnAfterDeserialize()
        {
            // Restores the typed values from their proxies after Unity fills the serialized
            // fields.
            LastFreeChestTime = DateTime.FromBinary(_lastFreeChestTimeProxy);
            LastVideoMinigamePlayTime = DateTime.FromBinary(_lastVideoMinigamePlayTime);
            TimeCheated = TimeSpan.FromSeconds(TimeCheatedProxy);
            LastCustomerDueToFinishNotificationTime = DateTime.FromBinary(_lastCustomerDueToFinishNotificationTimeProxy);
            LastVIPArrivalTime = DateTime.FromBinary(_lastVIPCustomerArrivalTimeProxy);
            LastUniqueCustomerArrivalTime = DateTime.FromBinary(_lastUniqueCustomerArrivalTimeProxy);
            NextTieredIAPTime = DateTime.FromBinary(_nextTieredIAPTimeProxy);
            LastSnapshotIncentivisedShareTime = DateTime.FromBinary(_lastSnapshotIncentivisedShareTimeProxy);
        }

        public void OnBeforeSerialize()
        {
            // Packs the typed values into their proxies just before Unity writes the serialized
            // fields.
            _lastFreeChestTimeProxy = LastFreeChestTime.ToBinary();
            _lastVideoMinigamePlayTime = LastVideoMinigamePlayTime.ToBinary();
            TimeCheatedProxy = TimeCheated.TotalSeconds;
            _lastCustomerDueToFinishNotificationTimeProxy = LastCustomerDueToFinishNotificationTime.ToBinary();
            _lastVIPCustomerArrivalTimeProxy = LastVIPArrivalTime.ToBinary();
            _lastUniqueCustomerArrivalTimeProxy = LastUniqueCustomerArrivalTime.ToBinary();
            _nextTieredIAPTimeProxy = NextTieredIAPTime.ToBinary();
            _lastSnapshotIncentivisedShareTimeProxy = LastSnapshotIncentivisedShareTime.ToBinary();
        }
    }
}
