/*
 * Serializable record pairing a delivery ID with a pooled count. The one-argument constructor
 * starts the count at one, and the two-argument constructor takes the count as given.
 */
using System;

namespace CatCafe.Instances
{
    [Serializable]
    public class PooledEarnedDeliveryInstance
    {
        public string DeliveryID;
        public int PoolQuantity;

        public PooledEarnedDeliveryInstance() { }

        public PooledEarnedDeliveryInstance(string deliveryID)
        {
            DeliveryID = deliveryID;
            PoolQuantity = 1;
        }

        public PooledEarnedDeliveryInstance(string deliveryID, int poolQuantity)
        {
            DeliveryID = deliveryID;
            PoolQuantity = poolQuantity;
        }
    }
}
