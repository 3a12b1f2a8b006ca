/*
 * Start button of a delivery slot: Start gives its CustomButton the start-basket sound, and a tap
 * hands input to the slot set through SetDeliverySlot.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Delivery
{
	public class DeliveryStartButton : MonoBehaviour
	{
		private DeliverySlot _deliverySlot;

		private DeliveryContainer _deliveryContainer;

		private StatisticsManager _statsManager;

		private CustomButton _button;

		public int mySlot
		{
			get
			{
				// Reads from the slot, so it needs SetDeliverySlot to have run; the setter
				// discards any value.
				return this._deliverySlot.SlotIndex;
			}
			private set { }
		}

		[Inject]
		public void Initialise(DeliveryContainer deliveryContainer, StatisticsManager statsManager)
		{
			this._deliveryContainer = deliveryContainer;
			this._statsManager = statsManager;
		}

		private void Start()
		{
			this._button = base.GetComponent<CustomButton>();
			this._button.SetAudioEvent(AudioEvent.StartDeliveryBasket);
		}

		public void SetDeliverySlot(DeliverySlot slot)
		{
			this._deliverySlot = slot;
		}

		public void OnTap()
		{
			// There is no null check here, so SetDeliverySlot must be called before the button can
			// be tapped.
			this._deliverySlot.HandleInput();
		}
	}
}
