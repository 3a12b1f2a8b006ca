/*
 * Requests Android external storage write permission through NoodlePermissionGranter and tracks
 * the result. The first request registers this manager's callback with the granter. Each request
 * stores one handler, which is called once with Granted or Denied and then cleared.
 * IsStoragePermissionGranted reports only the last result received here, and Unknown counts as not
 * granted. OpenSettings opens the system details screen for this app.
 */
using UnityEngine;

namespace CatCafe.Managers
{
    public class PermissionManager
    {
        public delegate void OnStoragePermissionRequestHandler(PermissionStatus permissionStatus);

        /// <summary>
        /// Unknown until the first callback, and never reset after that.
        /// </summary>
        PermissionStatus _currentPermissionStatus = PermissionStatus.Unknown;
        OnStoragePermissionRequestHandler _handleStoragePermissionRequest;
        bool _isInited = false;

        void Init()
        {
            NoodlePermissionGranter.PermissionRequestCallback = StoragePermissionRequestCallback;
            _isInited = true;
        }

        void StoragePermissionRequestCallback(bool granted)
        {
            if (granted)
                _currentPermissionStatus = PermissionStatus.Granted;
            else
                _currentPermissionStatus = PermissionStatus.Denied;

            HandlePermissionRequestResult(_currentPermissionStatus);
        }

        public bool IsStoragePermissionGranted()
        {
            if (_currentPermissionStatus == PermissionStatus.Granted)
                return true;

            return false;
        }

        public void RequestStoragePermission(OnStoragePermissionRequestHandler handler)
        {
            // Only one handler is kept: a second request before the first result arrives replaces
            // the first handler, which is then never called.
            _handleStoragePermissionRequest = handler;

            if (!_isInited)
                Init();

            NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE);
        }

        void HandlePermissionRequestResult(PermissionStatus permissionStatus)
        {
            if (_handleStoragePermissionRequest != null)
            {
                _handleStoragePermissionRequest(permissionStatus);
                // Cleared after one call, so a repeated callback without a new request logs an
                // error instead of calling the handler again.
                _handleStoragePermissionRequest = null;
            }
            else
                Debug.LogError("Storage permission request handler not set!");
        }

        public void OpenSettings()
        {
            using (AndroidJavaClass playerUnityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = playerUnityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    // The package name limits the settings screen to this app, through a
                    // "package:" URI.
                    string packageName = activity.Call<string>("getPackageName");

                    // The using blocks release each Java object reference when done.
                    using (AndroidJavaClass intenntObject = new AndroidJavaClass("android.net.Uri"))
                    using (AndroidJavaObject settingsObject = intenntObject.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                    using (AndroidJavaObject myObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", settingsObject))
                    {
                        myObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                        myObject.Call<AndroidJavaObject>("setFlags", 0x10000000);

                        activity.Call("startActivity", myObject);
                    }
                }
            }
        }
    }
}
