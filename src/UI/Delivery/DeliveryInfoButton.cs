/*
 * Toggles the enclosing delivery slot's extra info on tap, after setting its button's sound to the
 * short slide-in audio event.
 */
using CatCafe.Enums;
using CatCafe.UI.UIButton;
using DG.Tweening;
using UnityEngine;

namespace CatCafe.UI.Delivery
{
	public class DeliveryInfoButton : MonoBehaviour
	{
		private CustomButton _button;

		private DeliverySlot _deliverySlot;

		private void Start()
		{
			// The search starts at the parent, skipping this object.
			this._deliverySlot = base.transform.parent.GetComponentInParent<DeliverySlot>();
			this._button = base.GetComponent<CustomButton>();
			this._button.SetAudioEvent(AudioEvent.SlideInShort);
		}

		public void TapDeliveryInfoButton()
		{
			this._deliverySlot.ToggleMoreInfo();
		}
	}
}
