/*
 * Forwards taps on a delivery slot's button and on its video hurry button to the DeliverySlot
 * given through SetDeliverySlot, and does nothing while no slot is set.
 */
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Delivery
{
	public class DeliverySlotButton : MonoBehaviour
	{
		private DeliverySlot _deliverySlot;

		private DeliveryContainer _deliveryContainer;

		public int mySlot
		{
			get
			{
				// Reads straight from the slot, so it needs SetDeliverySlot to have run first; the
				// setter discards any value.
				return this._deliverySlot.SlotIndex;
			}
			private set { }
		}

		[Inject]
		public void Initialise(DeliveryContainer deliveryContainer)
		{
			this._deliveryContainer = deliveryContainer;
		}

		public void SetDeliverySlot(DeliverySlot slot)
		{
			this._deliverySlot = slot;
		}

		public void TapDeliveryButton()
		{
			if (this._deliverySlot != null)
			{
				this._deliverySlot.HandleInput();
			}
		}

		public void TapVideoHurryButton()
		{
			if (this._deliverySlot != null)
			{
				this._deliverySlot.HandleHurryVideoInput();
			}
		}
	}
}
