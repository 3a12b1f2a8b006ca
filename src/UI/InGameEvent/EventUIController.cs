/*
 * Scene controller for the in-game event UI. On injection it stores the event manager, registers
 * the "EventUI" scene with the back button manager passing 100, and sets SceneName.
 */
using UnityEngine;
using CatCafe.UIControllers;
using Zenject;
using CatCafe.Managers;
using CatCafe.Enums;

namespace CatCafe.UI.InGameEvent
{
    public class EventUIController : UISceneController
    {
        private const string EVENT_UI_SCENE_NAME = "EventUI";

        private IGEventManager _igEventManager;

        [Inject]
        void Initialize(IGEventManager igEventManager, BackButtonManager backButtonManager)
        {
            _igEventManager = igEventManager;
            InitialiseBackButton(backButtonManager, EVENT_UI_SCENE_NAME, 100);
            SceneName = EVENT_UI_SCENE_NAME;
        }
    }
}
