// Replacement for Zenject's lifecycle interfaces and TickableManager (not the Zenject library):
// a context ticks its container's ITickables once a frame unless IsPaused, and calls IInitializable
// and System.IDisposable bindings when it starts and is destroyed.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public class TickableManager
    {
        private readonly DiContainer _container;
        private List<ITickable> _tickables;

        public bool IsPaused { get; set; }

        internal TickableManager(DiContainer container)
        {
            _container = container;
        }

        internal void Initialize()
        {
            _tickables = _container.ResolveAllLocal<ITickable>();
        }

        internal void Update()
        {
            if (IsPaused || _tickables == null)
            {
                return;
            }
            foreach (ITickable tickable in _tickables.ToArray())
            {
                tickable.Tick();
            }
        }
    }

    /// <summary>What a context runs for its container: initialise at start, tick, dispose at the end.</summary>
    internal class ContextKernel
    {
        private readonly DiContainer _container;
        private readonly TickableManager _tickableManager;
        private List<IDisposable> _disposables;

        public ContextKernel(DiContainer container)
        {
            _container = container;
            _tickableManager = new TickableManager(container);
            container.Bind<TickableManager>().FromInstance(_tickableManager).AsSingle();
        }

        public void Start()
        {
            _container.ResolveRoots();
            foreach (IInitializable initializable in _container.ResolveAllLocal<IInitializable>())
            {
                initializable.Initialize();
            }
            _disposables = _container.ResolveAllLocal<IDisposable>();
            _tickableManager.Initialize();
        }

        public void Tick()
        {
            _tickableManager.Update();
        }

        public void Dispose()
        {
            if (_disposables == null)
            {
                return;
            }
            foreach (IDisposable disposable in _disposables)
            {
                disposable.Dispose();
            }
            _disposables = null;
        }
    }
}
