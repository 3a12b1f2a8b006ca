/*
 * Debug hook that asks the injected event manager to start a fake event.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Tests
{
    public class EventTests : MonoBehaviour
    {
        [Inject]
        IGEventManager _iGEventManager;

        public void StartFakeEvent()
        {
            _iGEventManager.StartFakeDebugEvent();
        }
    }
}
