/*
 * A scene component that holds build and debug switches set in the Unity inspector. Developer-only
 * switches are kept in private serialized fields and exposed through read-only properties that
 * return true only when the EnableDeveloperFeatures master flag is also on, so clearing that flag
 * turns them all off at once. IsProductionSetupCorrect and GetDebugOptionsSet read the raw fields
 * instead, so they still report a switch that is ticked while the master flag hides it.
 * BuildNumber picks the iOS or Android number for the running platform.
 */
using UnityEngine;
using Zenject;

namespace CatCafe.Injection
{
    public class GlobalSettings : MonoBehaviour
    {
        /// <summary>
        /// Raw inspector values; other code should read them through the gated properties below,
        /// which also require EnableDeveloperFeatures.
        /// </summary>
        [SerializeField]
        bool _devMenuEnabled = false;
        [SerializeField]
        bool _devKeyShortcutsEnabled = false;
        [SerializeField]
        bool _freePurchases = false;
        [SerializeField]
        bool _showDetailedErrors = false;

        [Tooltip("Simulate behaviour of an iOS build")]
        public bool SimulateIOSBuild = false;

        [Tooltip("Stops the rate game dialog from showing.")]
        public bool DisableRateGamePopup = false;

        [SerializeField]
        bool _useStagingServer = false;

        /// <summary>
        /// Gated differently from the other raw switches; see AmazonBuild.
        /// </summary>
        [Tooltip("Makes the game use the Amazon dlc numbers etc.")] [SerializeField]
        private bool _amazonBuild = false;

        [HideInInspector]
        public bool DevMenuEnabled { get { return EnableDeveloperFeatures && _devMenuEnabled; } }
        [HideInInspector]
        public bool DevKeyShortcutsEnabled { get { return EnableDeveloperFeatures && _devKeyShortcutsEnabled; } }
        [HideInInspector]
        public bool FreePurchases { get { return EnableDeveloperFeatures && _freePurchases; } }
        [HideInInspector]
        public bool ShowDetailedErrors { get { return EnableDeveloperFeatures && _showDetailedErrors; } }
        /// <summary>
        /// True whenever any setting differs from its production value, such as a developer switch,
        /// notifications or DLC download off, local saving or a language override. Developer
        /// switches are read through their gated properties, so with EnableDeveloperFeatures off
        /// only the ungated settings can make this true.
        /// </summary>
        [HideInInspector]
        public bool ShowBuildInformation { get { return EnableDeveloperFeatures || DevMenuEnabled || DevKeyShortcutsEnabled || FreePurchases || ShowDetailedErrors || SimulateIOSBuild || !Notifications || SaveLocally || !DownloadDLC || DisableRateGamePopup || UseStagingServer || OverrideLanguage; } }
        [HideInInspector]
        public bool UseStagingServer { get { return EnableDeveloperFeatures && _useStagingServer; } }
        /// <summary>
        /// Needs the _amazonBuild box ticked and either the master developer flag or an Android
        /// runtime, so on iOS or in the editor with developer features off this is false.
        /// </summary>
        [HideInInspector]
        public bool AmazonBuild { get { return (EnableDeveloperFeatures || Application.platform == RuntimePlatform.Android) && _amazonBuild; } }

        [Tooltip("Set to the same as PlayerSettings.iOS.buildNumber")]
        [Header("Build Numbers")]
        public int iosBuildNumber = 23;
        [Tooltip("Set to the same as PlayerSettings.Android.bundleVersionCode")]
        public int androidVersionCode = 22;

        /// <summary>
        /// Only Android uses androidVersionCode; every other platform, the editor included, falls
        /// back to iosBuildNumber. With the defaults an Android device gets 22 and the editor gets
        /// 23.
        /// </summary>
        public int BuildNumber
        {
            get
            {
                // The -1 is always overwritten, because the switch has a default branch.
                int usedBuildNumber = -1;
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        usedBuildNumber = androidVersionCode;
                        break;
                    default: //Fallback to iOS build number for any other platform
                        usedBuildNumber = iosBuildNumber;
                        break;
                }
                return usedBuildNumber;
            }
        }

        [Header("Analytics")]
        [Tooltip("Silences analytics sent from the editor")]
        public bool MuteEditorAnalytics = true;

        /// <summary>
        /// Reads the raw fields rather than the gated properties, so a developer switch left ticked
        /// fails the check even when EnableDeveloperFeatures is off. Returns true only when every
        /// listed setting has its production value: developer switches, iOS simulation, rate popup
        /// suppression, staging and language override off, and notifications, DLC download and
        /// remote saving on.
        /// </summary>
        public bool IsProductionSetupCorrect()
        {
            return (EnableDeveloperFeatures ||
            _devMenuEnabled ||
            _devKeyShortcutsEnabled ||
            _freePurchases ||
            _showDetailedErrors ||
            SimulateIOSBuild ||
            !Notifications ||
            SaveLocally ||
            !DownloadDLC ||
            DisableRateGamePopup ||
            _useStagingServer ||
            OverrideLanguage) ? false : true;
        }

        public string GetDebugOptionsSet()
        {
            // One label is appended per non-production setting, each ending in a comma and space,
            // so the text ends with a trailing separator, or is just this prefix when nothing is
            // set.
            string res = "Debug options: ";
            res += EnableDeveloperFeatures ? "Enable Developer Features, " : "";
            res += _devMenuEnabled ? "Dev Menu Enabled, " : "";
            res += _devKeyShortcutsEnabled ? "Dev Key Shortcuts Enabled, " : "";
            res += _freePurchases ? "Free Purchases, " : "";
            res += _showDetailedErrors ? "Show Detailed Errors, " : "";
            res += SimulateIOSBuild ? "Simulate IOS Build, " : "";
            // The Notifications and Download DLC labels appear when those features are turned off.
            res += !Notifications ? "Notifications, " : "";
            res += SaveLocally ? "Save Locally, " : "";
            res += !DownloadDLC ? "Download DLC, " : "";
            res += DisableRateGamePopup ? "Disable Rate Game Popup, " : "";
            res += _useStagingServer ? "Use Staging Server, " : "";
            res += OverrideLanguage ? "Override Language, " : "";

            return res;
        }

        [Header("General")]
        [Tooltip("Master flag for all developer features. Overrides: DevMenuEnabled, ShowBuildInformation and ShowDetailedErrors.")]
        public bool EnableDeveloperFeatures = true;

        [Tooltip("Enable Notifications")]
        public bool Notifications = true;

        [Tooltip("Save data to device, or save data to server")]
        public bool SaveLocally = true;

        [Tooltip("If true will download manifest and other encrypted jsons fromDLC server and override jsons included in build. If false, willuse ONLY jsons included in build.")]
        public bool DownloadDLC = true;

        [Tooltip("How frequently, in seconds, the game state is saved.")]
        public float SaveFrequency = 30;

        [Tooltip("How frequently, in seconds, the server is queried to see if the player has any mail.")]
        public float CheckMailFrequency = 30;

        [Header("Localization")]
        [Tooltip("Should override language")]
        public bool OverrideLanguage = false;
        [Tooltip("Set override language")]
        public SystemLanguage Language;
    }
}
