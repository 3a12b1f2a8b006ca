// Stand-in for UnityEngine.EventSystems.EventSystem: the enabled one is `current`; selecting an object
// tells the old selection it was deselected and the new one it was selected, as Unity does. No input
// module: pointers arrive only through EngineStandIn.Click.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var data = new BaseEventData(this);
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null)
                foreach (var handler in old.GetComponents<IDeselectHandler>()) handler.OnDeselect(data);
            if (selected != null)
                foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(data);
        }
    }
}
