using CatCafe.Managers;
using Zenject;

namespace CatCafe.UIControllers
{
    /// <summary>
    /// Loads the settings UI scene over the game, where SettingsUIBehaviour runs; the back button
    /// closes it while it is shown.
    /// </summary>
    public class SettingsUIController : UISceneController
    {
        private const string SETTINGS_UI_SCENE_NAME = "SettingsUI";

        [Inject]
        void Initialize(BackButtonManager backButtonManager)
        {
            InitialiseBackButton(backButtonManager, SETTINGS_UI_SCENE_NAME, 100);
            SceneName = SETTINGS_UI_SCENE_NAME;
        }
    }
}
