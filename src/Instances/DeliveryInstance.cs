/*
 * Holds the saved state of one delivery as public flags and IDs, plus fields that exist only at
 * runtime. Unity's JsonUtility cannot store a DateTime, so the open start time is packed into a
 * long before serialization. After deserialization it is rebuilt from that long, so the value
 * survives a JSON round trip.
 */
using CatCafe.Data;
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class DeliveryInstance : ItemInstance
    {
        public string DeliveryID;
        public bool TimerIsCountingDown;
        public bool IsOpenable;
        public int SlotIndex;
        public bool IsEventBasket;
        public bool HasBeenHurried;
        public string PackID;
        public int DeliverySlot;
        public bool IsOpening;
        public bool IsFreeDelivery;
        public bool IsReadyToOpen;
        public bool IsStored;
        public bool IsInstantBasket;

        /// <summary>
        /// Excluded from serialization, so a loaded instance does not carry this reference back
        /// with it.
        /// </summary>
        [NonSerialized]
        public DeliveryItemData DeliveryItemData;
        [NonSerialized]
        public DateTime DeliveryOpenStartTime;

        // Helpers for JsonUtility
        public long DeliveryOpenStartTimeProxy;

        /// <summary>
        /// Parameterless constructor for serializers that create the object first and fill its
        /// fields afterwards.
        /// </summary>
        public DeliveryInstance() { }

        public DeliveryInstance(DeliveryItemData deliveryItemData, int slotIndex = 0)
        {
            DeliveryItemData = deliveryItemData;
            this.SlotIndex = slotIndex;
            if (deliveryItemData != null)
            {
                DeliveryID = deliveryItemData.ID;
                // DeliveryID and PackID both take the item's ID; with null data both stay null.
                PackID = deliveryItemData.ID;
            }
            TimerIsCountingDown = false;
        }

        /// <summary>
        /// Called before this class is serialized
        /// </summary>
        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            // ToBinary keeps the DateTime Kind together with the ticks, so FromBinary in
            // OnAfterDeserialize restores the same value, local or UTC.
            DeliveryOpenStartTimeProxy = DeliveryOpenStartTime.ToBinary();
        }
        /// <summary>
        /// Called after this class is deserialized
        /// </summary>
        public override void OnAfterDeserialize()
        {
            // The base call runs first so the parent's own restore steps still happen.
            base.OnAfterDeserialize();
            DeliveryOpenStartTime = DateTime.FromBinary(DeliveryOpenStartTimeProxy);
        }
    }
}
