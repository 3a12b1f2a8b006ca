using System;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Data
{
    [Serializable]
    public class DeliveryItemData : ItemData
    {
        #region Serialized fields
        #pragma warning disable CS0649   // Field is never assigned to
        #pragma warning disable CS0414   // Field is assigned but its value is never used
        /// <summary>
        /// Serialized pack definition. Fields are filled by deserialization, so the
        /// unassigned-field warnings are suppressed.
        /// </summary>
        public string PackID;
        public int Rarity;
        public int Time;
        public int BurntInOrder;
        public DeliveryType DeliveryType;
        public String[] Contents;
        /// <summary>
        /// This is only meaningful for pool deliveries.
        /// </summary>
        public int PoolQuantity;                // For pool deliveries, we need to track how many kittens total are in the pool.
        public int XP;
        #pragma warning restore CS0649   // Field is never assigned to
        #pragma warning restore CS0414   // Field is assigned but its value is never used
        #endregion
    }
}
