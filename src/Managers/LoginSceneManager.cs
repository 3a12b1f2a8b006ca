/*
 * Gives the login scene its back-button behaviour: on start it registers a quit action with the
 * injected BackButtonManager under a fixed key, forwards each Escape press to that manager, and
 * removes the action again when destroyed.
 */
using CatCafe.UI;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class LoginSceneManager : MonoBehaviour
    {
        [Inject] private BackButtonManager _backButtonManager = null;

        const string QuitActiionKey = "LOGIN_QUIT";

        void Start()
        {
            _backButtonManager.AddBackButtonAction(QuitActiionKey, QuitGame, 1);
        }

        void Update()
        {
            // Unity reports the Android back button as KeyCode.Escape, so this covers both.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                _backButtonManager.TriggerBackButton();
            }
        }

        void OnDestroy()
        {
            _backButtonManager.RemoveBackButtonAction(QuitActiionKey);
        }

        private bool QuitGame()
        {
            // On Android the app is sent to the background rather than terminated.
            if(Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
            else
            {
                Application.Quit();
            }
            return true;
        }
    }
}
