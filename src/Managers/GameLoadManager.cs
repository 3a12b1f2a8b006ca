/*
 * Drives startup from the settings download to the main scene load through a chain of callbacks,
 * raising an event at each stage for progress display. StartGameLoadSequence fetches platform
 * settings, and on success the build number is checked and DLC is downloaded or skipped. The
 * player is then logged in from a local account file, from accounts registered to the device, or
 * as a new user. After login the saved game loads, account information is written locally, and the
 * main scene loads once privacy terms are accepted. Some stages halt until public methods such as
 * StartDLCDownload, StartNewGame or RecoverAccount are called.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System;
using UnityEngine;
using Zenject;
using CatCafe.Data;

namespace CatCafe.Managers
{
    public class GameLoadManager
    {
        public event EventHandler OnGameLoadStarted;
        public event EventHandler OnDownloadingPlatformSettings;
        /// <summary>
        /// Raised for a null or failed response, an empty body, or parsed data that reports errors
        /// or maintenance mode.
        /// </summary>
        public event EventHandler<CatCafe.Events.PlatformSettingsErrorEventArgs> OnGetPlatformSettingsError;
        public event EventHandler OnLoggingIn;
        public event EventHandler OnDownloadingDLC;
        public event EventHandler OnDownloadingDLCComplete;
        public event EventHandler OnRetrievingAccountsForDevice;
        public event EventHandler OnGameDataDownloading;
        public event EventHandler OnValidatingGameData;
        public event EventHandler OnGameSceneLoading;
        public event EventHandler OnGameVersionInvalid;
        public event EventHandler OnGameVersionBehind;
        /// <summary>
        /// Carries GDPRAccepted as its callback, and the load continues only when a subscriber
        /// invokes it.
        /// </summary>
        public event EventHandler<CatCafe.Events.GDPRAcceptanceRequiredEventArgs> OnGDPRAcceptanceRequired;
        /// <summary>
        /// Raised when the device has at least one registered account. The sequence then halts
        /// until RecoverAccount or StartNewGame is called.
        /// </summary>
        public event EventHandler OnAccountsFoundForDevice;

        private const string MAIN_SCENE_NAME = "MainScene";
        private const string LOGIN_SCENE_NAME = "LoginScene";

        /// <summary>
        /// Set when the main scene starts loading and never cleared here, so GameSceneLoading stays
        /// true afterwards.
        /// </summary>
        private UnityEngine.AsyncOperation _gameSceneLoad;
        private UnityEngine.AsyncOperation _loginSceneLoad;

        /// <summary>
        /// Returns the AsyncOperation progress, or 0 before the load has started.
        /// </summary>
        public float GameSceneLoadProgress
        {
            get { return (_gameSceneLoad != null ? _gameSceneLoad.progress : 0.0f); }
        }
        public float LoginSceneLoadProgress
        {
            get { return (_loginSceneLoad != null ? _loginSceneLoad.progress : 0.0f); }
        }
        public bool GameSceneLoading
        {
            get
            {
                return _gameSceneLoad != null;
            }
        }

        private UPlatform.PlatformServer<CatCafe.Instances.WorldInstance, CatCafePublicData> _platformServer;
        private DLCManager _dlcManager;
        private CatCafe.Injection.GlobalSettings _globalSettings;
        private LoginManager _loginManager;
        private PlayerAccountManager _playerAccountManager;
        private PersistenceManager _persistenceManager;
        private DataManager _dataManager;
        private PlatformSettingsManager _platformSettingsManager;
        private AnalyticsManager _analyticsManager;
        /// <summary>
        /// Called by Zenject with all dependencies, and every other method dereferences the fields
        /// it sets.
        /// </summary>
        [Inject]
        private void Initialize(DLCManager dlcManager, CatCafe.Injection.GlobalSettings globalSettings, LoginManager loginManager, PlayerAccountManager playerAccountManager, PersistenceManager persistenceManager, UPlatform.PlatformServer<CatCafe.Instances.WorldInstance, CatCafePublicData> platformServer, DataManager dataManager, PlatformSettingsManager platformSettingsManager, AnalyticsManager analyticsManager)
        {
            _dlcManager = dlcManager;
            _globalSettings = globalSettings;
            _loginManager = loginManager;
            _playerAccountManager = playerAccountManager;
            _persistenceManager = persistenceManager;
            _platformServer = platformServer;
            _dataManager = dataManager;
            _platformSettingsManager = platformSettingsManager;
            _analyticsManager = analyticsManager;
        }

        public void StartGameLoadSequence()
        {
            // Each call adds another handler to the process-wide static ServicePointManager
            // callback rather than replacing the one before.
            ServicePointManager.ServerCertificateValidationCallback += delegate (System.Object o, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
            {
                // Only accept valid, signed certificates.
                return errors == System.Net.Security.SslPolicyErrors.None;
            };
            // Start process with getting platform settings
            GetPlatformSettings(HandleGetPlatformSettingsSuccess);
        }
        /// <summary>
        /// Skips the local and device account lookups and logs in as a fresh user. It is also
        /// reached automatically when the device has no accounts.
        /// </summary>
        public void StartNewGame()
        {
            // Set the login action and login
            _loginManager.LoginNewUser(HandleLoggedIn);
        }
        public void StartFacebookGame()
        {
            if(OnLoggingIn != null)
            {
                OnLoggingIn(this, null);
            }
            // Set the login action and login
            _loginManager.LoginFacebook(HandleLoggedIn);
        }
        /// <summary>
        /// Resumes the sequence after OnAccountsFoundForDevice, using a chosen account.
        /// </summary>
        public void RecoverAccount(CatCafe.Instances.AccountInformationInstance accountInformation)
        {
            // Set the login action and login
            _loginManager.Login(accountInformation, HandleLoggedIn);
        }

        /// <summary>
        /// Only starts loading the login scene and keeps the login state, unlike Logout.
        /// </summary>
        public void Restart()
        {
            // Load Login Scene
            _loginSceneLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(LOGIN_SCENE_NAME);
        }

        public void Logout()
        {
            _loginManager.Logout();
            // Load Login Scene
            _loginSceneLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(LOGIN_SCENE_NAME);
        }

        /// <summary>
        /// The minimum version is checked before the recommended one, so a build below both raises
        /// only OnGameVersionInvalid. Either event ends the chain, and after OnGameVersionBehind
        /// the caller can continue by calling StartDLCDownload.
        /// </summary>
        private void HandleGetPlatformSettingsSuccess()
        {
            if (!IsBuildNumberValid())
            {
                if(OnGameVersionInvalid != null)
                {
                    OnGameVersionInvalid(this, new EventArgs());
                }

                return;
            }
            else if (!IsBuildNumberUpToDate())
            {
                if (OnGameVersionBehind != null)
                {
                    OnGameVersionBehind(this, new EventArgs());
                }

                return;
            }

            StartDLCDownload();
        }
        /// <summary>
        /// Public so the sequence can resume after a version warning. With DownloadDLC off it goes
        /// straight to HandleDLCDownloadedSuccess and never raises OnDownloadingDLC.
        /// </summary>
        public void StartDLCDownload()
        {
            if (_globalSettings.DownloadDLC)
            {
                Debug.Log("Toggle 'DownloadDLC' set to true - downloading DLC");
                // Start process with downloading and applying DLC
                _dlcManager.RetrieveManifestAndRequiredDLC(false, HandleDLCDownloadedSuccess);
                // Raised after the download request is issued, not before it.
                if (OnDownloadingDLC != null)
                {
                    OnDownloadingDLC(this, new EventArgs());
                }
            }
            else // Start loading the game if 'DownloadDLC' is false
            {
                Debug.Log("Toggle 'DownloadDLC' set to false - skipping DLC download");
                HandleDLCDownloadedSuccess();
            }
        }
        /// <summary>
        /// There are three outcomes. An already logged-in user goes straight to loading game data,
        /// and a user with a local account file is logged in with it. Otherwise the accounts
        /// registered to the device are requested. DLC strings are loaded first, replacing built-in
        /// strings that have matching keys.
        /// </summary>
        private void HandleDLCDownloadedSuccess()
        {
            if(OnDownloadingDLCComplete != null)
            {
                OnDownloadingDLCComplete(this, System.EventArgs.Empty);
            }

            // Load DLC LocalText.json file - overwrites local strings with same keys
            _dataManager.LoadDLCStringsIfExistsInManifest();
            // If the user isn't logged in yet...
            if (!_loginManager.LoggedIn)
            {
                // Load the existing login details stored locally
                CatCafe.Instances.AccountInformationInstance instance = _loginManager.LoadLocalAccountInformation();
                // If local login information exists...
                if (_loginManager.LocalAccountInformationExists() == true)
                {
                    // Set the login action and login
                    if (OnLoggingIn != null)
                    {
                        OnLoggingIn(this, null);
                    }
                    // The instance was loaded before the existence check. It is non-null here
                    // because LoadLocalAccountInformation returns null only when that same check
                    // fails.
                    _loginManager.Login(instance, HandleLoggedIn);
                }
                else // Try to find any accounts on this device...
                {
                    if (OnRetrievingAccountsForDevice != null)
                    {
                        OnRetrievingAccountsForDevice(this, null);
                    }
                    Debug.Log("Getting accounts registered to device.");
                    _playerAccountManager.GetAccountsRegisteredToDevice(HandleDeviceAccountsRetrieved);
                }
            }
            else // The user is already logged in...
            {
                HandleLoggedIn();
            }
        }


        /// <summary>
        /// Records acceptance and saves the game before the main scene starts loading. It is also
        /// the callback handed out in OnGDPRAcceptanceRequired.
        /// </summary>
        private void GDPRAccepted()
        {
            _playerAccountManager.AcceptPrivacyTerms();
            _persistenceManager.SaveUserGame(null);
            if(OnGameSceneLoading != null)
            {
                OnGameSceneLoading(this, new EventArgs());
            }
            // Load main scene
            _gameSceneLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(MAIN_SCENE_NAME);
        }

        private void GameDataValidated()
        {
            // Account information is written locally only after the game data has loaded, so the
            // next start can log in from it.
            _loginManager.SaveLocalAccountInformation(_playerAccountManager.AccountInformation);
            // If player has already accepted the privacy terms, start the game...
            if (_playerAccountManager.PrivacyTermsAccepted)
            {
                GDPRAccepted();
            }
            else // Otherwise, request the player to agree to the privacy terms...
            {
                OnGDPRAcceptanceRequired(this, new CatCafe.Events.GDPRAcceptanceRequiredEventArgs(GDPRAccepted));
                // Analytics records that the privacy prompt was shown.
                _analyticsManager.LogAnalytic(Enums.TrackedEvent.PreGDPR, null);
            }
        }

        /// <summary>
        /// No validation happens here; it raises OnValidatingGameData and moves straight on.
        /// </summary>
        private void HandleGameDataLoaded()
        {
            if(OnValidatingGameData != null)
            {
                OnValidatingGameData(this, new EventArgs());
            }

            GameDataValidated();
        }

        private void HandleLoggedIn()
        {
            if (OnGameDataDownloading != null)
            {
                OnGameDataDownloading(this, new EventArgs());
            }

            // Every login path joins here, and the saved game is loaded before validation and
            // scene loading.
            _persistenceManager.LoadGame(HandleGameDataLoaded);
        }

        private void HandleDeviceAccountsRetrieved(List<UserData<CatCafePublicData>> accounts)
        {
            // An empty list starts a new game without asking the player, while a non-empty list
            // halts the chain.
            if (accounts.Count == 0)
            {
                StartNewGame();
            }
            // Otherwise, trigger abstract event...
            else
            {
                if(OnAccountsFoundForDevice != null)
                {
                    OnAccountsFoundForDevice(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// For example, BuildNumber 12 with MinVersion 10 and RecommendedVersion 14 passes this
        /// check but fails IsBuildNumberUpToDate, so OnGameVersionBehind is raised. An equal build
        /// number passes both checks.
        /// </summary>
        private bool IsBuildNumberValid()
        {
            return _globalSettings.BuildNumber >= _platformSettingsManager.MinVersion;
        }

        private bool IsBuildNumberUpToDate()
        {
            return _globalSettings.BuildNumber >= _platformSettingsManager.RecommendedVersion;
        }

        private void GetPlatformSettings(System.Action onGetSettingsSuccessful)
        {
            Debug.Log("Get platform settings.");
            if (OnDownloadingPlatformSettings != null)
            {
                OnDownloadingPlatformSettings(this, null);
            }
            // Send request for settings
            _platformServer.GetSettings(delegate (UPlatform.JsonData jsonData) {
                HandleGetSettings(jsonData, onGetSettingsSuccessful);
            });
        }

        /// <summary>
        /// A null response, an unsuccessful status or an empty body counts as failure and clears
        /// the settings data. Parsed data is stored even when it reports errors or maintenance,
        /// which also count as failure. The error args carry onGetSettingsSuccessful rather than a
        /// new request, so invoking InterruptedAction continues as if settings had loaded.
        /// </summary>
        private void HandleGetSettings(UPlatform.JsonData jsonData, System.Action onGetSettingsSuccessful)
        {
            // Check if there is json data
            if (jsonData == null || !jsonData.IsSuccessStatusCode || string.IsNullOrEmpty(jsonData.jsonString))
            {
                _platformSettingsManager.Data = null;
                OnGetPlatformSettingsError?.Invoke(this, new CatCafe.Events.PlatformSettingsErrorEventArgs(jsonData, onGetSettingsSuccessful));
            }
            else
            {
                // JsonUtility fills only the fields declared on PlatformSettingsData and ignores
                // any other JSON keys.
                PlatformSettingsData data = JsonUtility.FromJson<PlatformSettingsData>(jsonData.jsonString);
                _platformSettingsManager.Data = data;

                if (data.HasErrors(true) || data.maintenance)
                {
                    OnGetPlatformSettingsError?.Invoke(this, new CatCafe.Events.PlatformSettingsErrorEventArgs(jsonData, onGetSettingsSuccessful));
                }
                else
                {
                    onGetSettingsSuccessful();
                }
            }
        }
    }
}
