using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Gives the game's callers the hint widgets that live under the scene's HintsRoot: the soft
    /// guidance arrows and circles, the drag hint from the scroll views and the tap hint that a
    /// customer borrows while it waits.
    /// </summary>
    public class HintsManager
    {
        public SoftGuidance SoftGuidance { get; private set; }
        public DragHint DragHint { get; private set; }
        public TapHint TapHint { get; private set; }

        [Inject]
        private void Initialise(HintsRoot hintsRoot)
        {
            // Inactive hints count too: each one starts hidden until something shows it.
            SoftGuidance = hintsRoot.GetComponentInChildren<SoftGuidance>(true);
            DragHint = hintsRoot.GetComponentInChildren<DragHint>(true);
            TapHint = hintsRoot.GetComponentInChildren<TapHint>(true);
        }
    }
}
