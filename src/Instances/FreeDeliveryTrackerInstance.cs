/*
 * Tracks the current free deliveries and when the last one arrived, storing the DateTime as a long
 * proxy because Unity's serializer cannot store DateTime directly.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class FreeDeliveryTrackerInstance : ISerializationCallbackReceiver
    {

        /// <summary>
        ///  holds information about the free/non-deletable deliveries
        /// </summary>
        [NonSerialized]
        public DateTime LastDeliveryArrivedTime;

        /// <summary>
        /// Holds the DateTime.ToBinary form, which keeps the DateTime kind so the value round-trips
        /// exactly.
        /// </summary>
        public long LastDeliveryArrivedTimeProxy;

        public void OnAfterDeserialize()
        {
            // Rebuilds the DateTime from the proxy after Unity finishes deserializing.
            this.LastDeliveryArrivedTime = DateTime.FromBinary(LastDeliveryArrivedTimeProxy);
        }

        public void OnBeforeSerialize()
        {
            // Refreshes the proxy just before serializing, so the saved value matches
            // LastDeliveryArrivedTime at that moment.
            this.LastDeliveryArrivedTimeProxy = LastDeliveryArrivedTime.ToBinary();
        }

        public DeliveryProvider CurrentDeliveries = new DeliveryProvider();
        
    }
}
