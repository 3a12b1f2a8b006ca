/*
 * Provides a Zenject factory that builds a delivery behaviour and links it to its delivery
 * instance.
 */
using CatCafe.Instances;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
    public class DeliveryBehaviour : BehaviourBase
    {
        public class Factory : Factory<DeliveryBehaviour>
        {
            [Inject]
            public void Initialise() { }

            /// <summary>
            /// The instance is handed the new behaviour before it is returned, so callers get an
            /// object already linked to its data.
            /// </summary>
            public DeliveryBehaviour Create(DeliveryInstance deliveryInstance)
            {
                DeliveryBehaviour deliveryBehaviour = base.Create();

                deliveryInstance.SetBehaviour(deliveryBehaviour, false);

                return deliveryBehaviour;
            }
        }
    }
}
