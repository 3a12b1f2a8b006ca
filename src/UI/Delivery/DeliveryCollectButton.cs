/*
 * Forwards a collect tap to the DeliverySlot found above this button.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using DG.Tweening;
using UnityEngine;

namespace CatCafe.UI.Delivery
{
	public class DeliveryCollectButton : MonoBehaviour
	{
		private DeliverySlot _deliverySlot;

		private void Start()
		{
			// The search starts at the parent, so a DeliverySlot on this object itself is skipped.
			this._deliverySlot = base.transform.parent.GetComponentInParent<DeliverySlot>();
		}

		public void TapDeliveryCollectButton()
		{
			this._deliverySlot.CollectDelivery();
		}
	}
}
