/*
 * Serializable state for earned deliveries: a version number, a delivery count, a first-time setup
 * flag, two pooled-delivery lists and the current delivery provider.
 */
using System;
using System.Collections.Generic;

namespace CatCafe.Instances
{
    [Serializable]
    public class EarnedDeliveryTrackerInstance
    {
        public int DeliveryVersionNumber;

        public int NumDeliveries;
        
        /// <summary>
        /// Defaults to true for newly created instances.
        /// </summary>
        public bool firstTimeDeliverySetup = true;

        public List<PooledEarnedDeliveryInstance> EarnedDeliveryPool = new List<PooledEarnedDeliveryInstance>();
        
        public List<PooledEarnedDeliveryInstance> BurntInDeliveryPool = new List<PooledEarnedDeliveryInstance>();
        
        public DeliveryProvider EarnedDeliveries = new DeliveryProvider();
    }
}
