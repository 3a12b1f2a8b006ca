/*
 * Runs the UI scene for the active in-game event, holding two panels and showing one: the double
 * reward panel for the three basket event types, the regular panel otherwise. Animation and
 * cleanup calls go to whichever panel is active. The UI asks to close when the event finishes or
 * when the shown panel requests it.
 */
using System.Collections;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;
using Zenject;

namespace CatCafe.UI.InGameEvent
{
	public class EventUISceneBehaviour : UIBehaviour
	{
		private IGEventManager _igEventManager;

		private RegularEventUIBehaviour _regularEventPanel;

		private DoubleRewardEventPanel _doubleRewardEventPanel;

		[Inject]
		private void Initialize(IGEventManager igEventManager)
		{
			this._igEventManager = igEventManager;
		}

		private void Awake()
		{
			// Subscribed here and removed in OnDestroy.
			this._igEventManager.OnEventFinished += this.HandleEventFinished;
			// The true argument finds panels that start inactive; both are hidden before
			// SetPanelForEventType shows one.
			this._regularEventPanel = base.GetComponentInChildren<RegularEventUIBehaviour>(true);
			this._regularEventPanel.gameObject.SetActive(false);
			this._doubleRewardEventPanel = base.GetComponentInChildren<DoubleRewardEventPanel>(true);
			this._doubleRewardEventPanel.gameObject.SetActive(false);
			this.SetPanelForEventType();
		}

		public void HandleEventFinished(IGEventData ActiveIGEvent)
		{
			this.TriggerOnRequestCloseUI();
		}

		public void OnDestroy()
		{
			// Unsubscribing both panels is harmless for the one never subscribed, since removing
			// an absent delegate leaves the event unchanged.
			this._doubleRewardEventPanel.OnRequestClosePanel -= this.TriggerOnRequestCloseUI;
			this._regularEventPanel.OnRequestClosePanel -= this.TriggerOnRequestCloseUI;
			this._igEventManager.OnEventFinished -= this.HandleEventFinished;
		}

		public void SetPanelForEventType()
		{
			IGEventType eventType = this._igEventManager.ActiveIGEvent.EventType;
			if (eventType == IGEventType.RewardBasket ||
				eventType == IGEventType.RewardAllInOneBasket ||
				eventType == IGEventType.RewardDoubleBasket)
			{
				this._doubleRewardEventPanel.gameObject.SetActive(true);
				this._regularEventPanel.gameObject.SetActive(false);
				// Only the shown panel's close request is subscribed.
				this._doubleRewardEventPanel.OnRequestClosePanel += this.TriggerOnRequestCloseUI;
				return;
			}

			this._regularEventPanel.gameObject.SetActive(true);
			this._doubleRewardEventPanel.gameObject.SetActive(false);
			this._regularEventPanel.OnRequestClosePanel += this.TriggerOnRequestCloseUI;
		}

		public override IEnumerator AnimateIn(UIMenuController controller = null)
		{
			// activeInHierarchy is false when this scene object is itself inactive, and then
			// neither panel animates.
			if (this._regularEventPanel.gameObject.activeInHierarchy)
			{
				// Yielding the panel's enumerator makes this coroutine wait for that panel's
				// animation.
				yield return this._regularEventPanel.AnimateIn(null);
			}
			else if (this._doubleRewardEventPanel.gameObject.activeInHierarchy)
			{
				yield return this._doubleRewardEventPanel.AnimateIn(null);
			}

			yield break;
		}

		public override IEnumerator AnimateOut(UIMenuController controller = null)
		{
			if (this._regularEventPanel.gameObject.activeInHierarchy)
			{
				yield return this._regularEventPanel.AnimateOut(null);
			}
			else if (this._doubleRewardEventPanel.gameObject.activeInHierarchy)
			{
				yield return this._doubleRewardEventPanel.AnimateOut(null);
			}

			yield break;
		}

		public override void CleanUpBeforeCloseUI()
		{
			// Only one panel is cleaned up, checked in the same order as the animations.
			if (this._regularEventPanel.gameObject.activeInHierarchy)
			{
				this._regularEventPanel.CleanUpBeforeCloseUI();
				return;
			}

			if (this._doubleRewardEventPanel.gameObject.activeInHierarchy)
			{
				this._doubleRewardEventPanel.CleanUpBeforeCloseUI();
			}
		}
	}
}
