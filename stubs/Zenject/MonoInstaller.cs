// Replacement for Zenject's MonoInstaller (not the Zenject library): a component whose
// InstallBindings adds bindings to the Container of the context on the same object.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        public virtual void InstallBindings()
        {
        }

        internal void InstallInto(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }
    }

    public class MonoInstaller<TDerived> : MonoInstaller
    {
    }
}
