/*
 * Base canvas that registers itself with StartableManager when injected, so subclasses can
 * override GameStarted, which does nothing here.
 */
using UnityEngine;
using Zenject;
using CatCafe.Interfaces;
using CatCafe.Managers;

namespace CatCafe.UI.Canvases
{
    public class BaseGameCanvas : MonoBehaviour, IGameStartable
    {
        [Inject]
        protected virtual void Initialise(StartableManager startableManager)
        {
            startableManager.RegisterForStartup(this);
        }

        public virtual void GameStarted() {}
    }
}
