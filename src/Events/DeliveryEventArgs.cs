/*
 * Event data carrying a delivery and its delivery type; both are set only by the constructors and
 * are read-only to handlers.
 */
using System;
using CatCafe.Enums;
using CatCafe.Instances;

namespace CatCafe.Events
{
    public class DeliveryEventArgs : EventArgs
    {
        public DeliveryInstance DeliveryInstance { get; private set; }
        public DeliveryType DeliveryType { get; private set; }

        /// <summary>
        /// Without an explicit type the delivery is reported as DeliveryType.Normal.
        /// </summary>
        public DeliveryEventArgs(DeliveryInstance deliveryInstance)
        {
            DeliveryInstance = deliveryInstance;
            DeliveryType = DeliveryType.Normal;
        }

        public DeliveryEventArgs(DeliveryInstance deliveryInstance, DeliveryType deliveryType)
        {
            DeliveryInstance = deliveryInstance;
            DeliveryType = deliveryType;
        }
        
    }
}
