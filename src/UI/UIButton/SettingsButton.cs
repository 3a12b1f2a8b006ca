using CatCafe.Managers;
using CatCafe.UIControllers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.UIButton
{
    /// <summary>
    /// Opens the settings UI scene through the menu manager, as the menu bar opens its scenes. The
    /// settings scene closes itself, by its close button or the back button.
    /// </summary>
    public class SettingsButton : MonoBehaviour
    {
        private MenuManager _menuManager;
        private SettingsUIController _settingsUIController;

        [Inject]
        void Initialise(MenuManager menuManager, SettingsUIController settingsUIController)
        {
            _menuManager = menuManager;
            _settingsUIController = settingsUIController;
        }

        public void OnSettingsButtonClickedHandler()
        {
            _menuManager.ShowUIScene(_settingsUIController);
        }
    }
}
