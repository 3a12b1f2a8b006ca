/*
 * Handles the pointer over a delivery reward card: vertical drags are passed to the injected
 * reward container as a distance from the press point, and a plain tap sets the container's
 * fast-forward flag.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.UI.Delivery
{
	public class DeliveryRewardFastForwardButtron : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IDragHandler,
		IPointerUpHandler
	{
		private DeliveryRewardContainer _deliveryRewardContainer;

		private Vector2 _startPosition = Vector2.zero;

		private bool _dragging;

		[Inject]
		private void Initialise(DeliveryRewardContainer deliveryRewardContainer)
		{
			this._deliveryRewardContainer = deliveryRewardContainer;
		}

		public void FastForwardRewardCard()
		{
			// _dragging is cleared only on the next press, so a tap that fires after a drag within
			// the same press does nothing.
			if (!this._dragging)
			{
				this._deliveryRewardContainer.FastForwardCard = true;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			this._dragging = false;
			this._startPosition = eventData.position;
		}

		public void OnDrag(PointerEventData eventData)
		{
			this._dragging = true;
			// Positive when the pointer has moved down from the press point: a press at y 500
			// dragged to 420 gives 80.
			float dragSpeed = this._startPosition.y - eventData.position.y;
			this._deliveryRewardContainer.HandleDrag(dragSpeed);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// Reports a distance of zero on release.
			this._deliveryRewardContainer.HandleDrag(0f);
		}
	}
}
