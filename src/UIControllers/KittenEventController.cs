/*
 * Menu controller whose ShowMenu and HideMenu pass straight to UIMenuController, with an injection
 * hook that takes no dependencies. Its calls to show or hide the kitten event bar or button, or to
 * begin a countdown, change no state.
 */
using System;
using CatCafe.Managers;
using UnityEngine.SceneManagement;
using Zenject;

namespace CatCafe.UIControllers
{
    public class KittenEventController : UIMenuController
    {
        [Inject]
        public void Initialise()
        {
        }

        public void ShowKittenEventBar()
        {
        }

        public void HideKittenEventBar()
        {
        }

        public void ShowKittenEventButton()
        {
        }

        public void HideKittenEventButton()
        {
        }

        public void BeginEventCountdown(TimeSpan time)
        {
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
        }

        public override void HideMenu()
        {
            base.HideMenu();
        }

    }
}
