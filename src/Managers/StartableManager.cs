using CatCafe.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Holds startables and tickables for the scene and delays Zenject ticking until the game
    /// starts.
    /// </summary>
    public class StartableManager : MonoBehaviour
    {
        private IList<IGameStartable> _startables = new List<IGameStartable>();
        private Queue<IGameStartable> _startablesToAdd = new Queue<IGameStartable>();
        private Queue<IGameStartable> _startablesToRemove = new Queue<IGameStartable>();

        private IList<IGameTickable> _tickables = new List<IGameTickable>();
        private Queue<IGameTickable> _tickablesToRemove = new Queue<IGameTickable>();
        private Queue<IGameTickable> _tickablesToAdd = new Queue<IGameTickable>();

        private TickableManager _tickableManager;

        private bool _isGameStarted;
        private bool _isGameStartInProgress;

        private bool _hasChanges;

        [Inject]
        private void Initialise(TickableManager tickableManager)
        {
            _tickableManager = tickableManager;

            // Zenject tickables stay paused from injection until GameStarted unpauses them.
            _tickableManager.IsPaused = true;
        }

        /// <summary>
        /// Only new registrations made while this runs are started here; later calls are not
        /// guarded and run every startable again.
        /// </summary>
        public void GameStarted()
        {
            _isGameStartInProgress = true;

            // Startables registered or deregistered while this runs are queued rather than changing the list mid-iteration.
            // The deregistration queue lets an object drop out of startup while it is being processed.
            foreach (var startable in _startables)
            {
                startable.GameStarted();
            }

            // Startables added dynamically get placed in this queue and processed after every Startable has had a chance to Start()
            while (_startablesToAdd.Count > 0)
            {
                // get the next Startable
                var toStart = _startablesToAdd.Dequeue();

                // and add it to the "startables" - this will make it get involved in the deregistration stage
                _startables.Add(toStart);

                // and fire its startup immediately
                toStart.GameStarted();
            }

            // Startables removed dynamically get placed in this queue and processed after every Startable has had a chance to Start()
            while (_startablesToRemove.Count > 0)
            {
                // get the next Startable
                var toRemove = _startablesToRemove.Dequeue();

                // and remove it from the "startables"
                _startables.Remove(toRemove);
            }

            // The flag is cleared before unpausing so registrations from here on are handled
            // directly rather than queued.
            _isGameStartInProgress = false;

            _tickableManager.IsPaused = false;
            _isGameStarted = true;
        }

        /**
         * Whether or not the game is currently started.
         */
        public bool IsGameStarted()
        {
            return _isGameStarted;
        }

        /*
         * Registers a startable so it'll have GameStarted() called when 
         * the game is initialized.  If the game is already initialized by 
         * the time you call this, GameStarted() will be called immediately
         */
        public void RegisterForStartup(IGameStartable startable)
        {
            if (_startables.Contains(startable) == false)
            {
                if(_isGameStartInProgress)
                {
                    _startablesToAdd.Enqueue(startable);
                }
                else
                {
                    _startables.Add(startable);

                    // Late registrations are started immediately so they never miss the start.
                    if (_isGameStarted)
                    {
                        startable.GameStarted();
                    }
                }
            }
        }

        /*
         * Deregisters an object to not get involved in startup procedures
         */
        public void DeregisterForStartup(IGameStartable startable)
        {
            // Unknown startables are ignored, including one still waiting in the add queue.
            if (_startables.Contains(startable))
            {
                if (_isGameStartInProgress)
                {
                    _startablesToRemove.Enqueue(startable);
                }
                else
                {
                    _startables.Remove(startable);
                }
            }
        }

        public void RegisterForTickUpdates(IGameTickable tickable)
        {
            // Only the live list and the removal queue are checked, so the same tickable can be
            // queued twice in one frame and then ticked twice.
            if (_tickables.Contains(tickable) == false || _tickablesToRemove.Contains(tickable))
            {
                _tickablesToAdd.Enqueue(tickable);
                _hasChanges = true;
            }
        }

        public void UnregisterForTickUpdates(IGameTickable tickable)
        {
            // Removals are always queued, even for unknown tickables; removing a missing item from
            // the list has no effect.
            _tickablesToRemove.Enqueue(tickable);
            _hasChanges = true;
        }

        private void Update()
        {
            if (_hasChanges == true)
            {
                // Additions are applied before removals, so a tickable registered and unregistered
                // in the same frame ends up removed.
                while (_tickablesToAdd.Count > 0)
                {
                    _tickables.Add(_tickablesToAdd.Dequeue());
                }

                while (_tickablesToRemove.Count > 0)
                {
                    _tickables.Remove(_tickablesToRemove.Dequeue());
                }

                _hasChanges = false;
            }

            // Tickables are registered before start but only ticked after GameStarted; the list is
            // changed only at the top of Update, never during the loop.
            if(_isGameStarted)
            {
                foreach (var tickable in _tickables)
                {
                    tickable.Tick();
                }
            }
        }
    }
}
