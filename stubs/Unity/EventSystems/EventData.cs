// Stand-in for UnityEngine.EventSystems event data (BaseEventData, PointerEventData): plain holders
// of what the pointer or the caller sets.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool dragging { get; set; }
        public Camera pressEventCamera { get; internal set; }
    }
}
