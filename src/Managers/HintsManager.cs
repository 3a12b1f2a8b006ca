using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Gives the game's callers the scene's hint widgets in one place: the soft guidance arrows
    /// and circles, the drag hint from the scroll views and the tap hint, which lives under the
    /// HintsRoot whenever a waiting customer is not borrowing it.
    /// </summary>
    public class HintsManager
    {
        public SoftGuidance SoftGuidance { get; private set; }
        public DragHint DragHint { get; private set; }
        public TapHint TapHint { get; private set; }

        [Inject]
        private void Initialise(SoftGuidance softGuidance, DragHint dragHint, HintsRoot hintsRoot)
        {
            SoftGuidance = softGuidance;
            DragHint = dragHint;
            // The tap hint starts hidden, so inactive objects are searched too.
            TapHint = hintsRoot.GetComponentInChildren<TapHint>(true);
        }
    }
}
