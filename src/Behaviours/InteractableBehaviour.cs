/*
 * Turns the pointer events an EventTrigger reports on this object into five overridable hooks.
 * Subclasses react to taps and drags by overriding methods instead of wiring triggers themselves.
 * Start adds one trigger entry per event type. Each entry's listener casts the event data to
 * PointerEventData and passes it through a private forwarding method to the matching virtual hook.
 * The base version of each hook does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CatCafe.Behaviours
{
	/// <summary>
	/// The attribute makes Unity add a Collider2D and an EventTrigger alongside this component, so
	/// GetComponent in Start finds a trigger to register on.
	/// </summary>
	[RequireComponent(typeof (Collider2D), typeof (EventTrigger))]
	public class InteractableBehaviour : MonoBehaviour
	{
		private EventTrigger _eventTrigger;

		/// <summary>
		/// Subclasses that override Start must call base.Start, or no entries are added and none of
		/// the hooks ever fire. Entries are appended to the trigger's list, so any entries set up
		/// in the editor keep firing as well.
		/// </summary>
		protected virtual void Start()
		{
			_eventTrigger = GetComponent<EventTrigger>();

			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerDown;
			// The cast relies on the event system passing PointerEventData for pointer and drag
			// trigger types.
			entry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
			_eventTrigger.triggers.Add(entry);


			// Despite the variable name, this entry handles PointerUp, which ends a tap.
			EventTrigger.Entry exitEntry = new EventTrigger.Entry();
			exitEntry.eventID = EventTriggerType.PointerUp;
			exitEntry.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });
			_eventTrigger.triggers.Add(exitEntry);


			EventTrigger.Entry dragEntry = new EventTrigger.Entry();
			dragEntry.eventID = EventTriggerType.Drag;
			dragEntry.callback.AddListener((data) => { OnPointerDragDelegate((PointerEventData)data); });
			_eventTrigger.triggers.Add(dragEntry);

			EventTrigger.Entry beginDragEntry = new EventTrigger.Entry();
			beginDragEntry.eventID = EventTriggerType.BeginDrag;
			beginDragEntry.callback.AddListener((data) => { OnPointerBeginDragDelegate((PointerEventData)data); });
			_eventTrigger.triggers.Add(beginDragEntry);

			EventTrigger.Entry endDragEntry = new EventTrigger.Entry();
			endDragEntry.eventID = EventTriggerType.EndDrag;
			endDragEntry.callback.AddListener((data) => { OnPointerEndDragDelegate((PointerEventData)data); });
			_eventTrigger.triggers.Add(endDragEntry);
		}

		private void OnPointerDownDelegate(PointerEventData data)
		{
			OnTapStart(data);
		}

		private void OnPointerUpDelegate(PointerEventData data)
		{
			OnTapEnd(data);
		}

		private void OnPointerDragDelegate(PointerEventData data)
		{
			OnDrag(data);
		}

		private void OnPointerBeginDragDelegate(PointerEventData data)
		{
			OnBeginDrag(data);
		}

		private void OnPointerEndDragDelegate(PointerEventData data)
		{
			OnEndDrag(data);
		}

		/// <summary>
		/// A subclass overrides only the hooks it needs; the rest stay empty.
		/// </summary>
		public virtual void OnTapStart(PointerEventData data) {}

		public virtual void OnTapEnd(PointerEventData data) {}

		public virtual void OnDrag(PointerEventData data) {}

		public virtual void OnBeginDrag(PointerEventData data) {}

		public virtual void OnEndDrag(PointerEventData data) {}

	}
}
