using UnityEngine;
using Zenject;
using System;
using CatCafe.Instances;
using CatCafe.Enums;
using CatCafe.Events;

namespace CatCafe.Managers
{
    /// <summary>
    /// Keeps the login state and the local account file under persistentDataPath.
    /// </summary>
    public class LoginManager
    {
        private const string SAVE_FILE_NAME = "PlayerAccountInstance.json";
        public bool LoggedIn { get; private set; }

        public event EventHandler OnFacebookLoginCancelled;

        private string SavePath
        {
            get
            {
                return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FILE_NAME);
            }
        }

        private WorldManager _worldManager;
        private PlayerAccountManager _playerAccountManager;
        private CatCafe.Injection.GlobalSettings _globalSettings;
        private AnalyticsManager _analyticsManager;

        [Inject]
        private void Initialise(WorldManager worldManager, PlayerAccountManager playerAccountManager, LocalizationManager localizationManager, PersistenceManager persistenceManager, CatCafe.Injection.GlobalSettings globalSettings, AnalyticsManager analyticsManager)
        {
            _worldManager = worldManager;
            _playerAccountManager = playerAccountManager;
            _globalSettings = globalSettings;
            // This is a global Unity input setting, applied once at injection.
            Input.multiTouchEnabled = false;
            _analyticsManager = analyticsManager;
            _playerAccountManager.OnFacebookLoginCancelled += delegate ()
            {
                if (this.OnFacebookLoginCancelled != null)
                {
                    OnFacebookLoginCancelled(this, new EventArgs());
                }
            };
        }

        /// <summary>
        /// Used at logout. Will log out from both local storage and the user account manager.
        /// </summary>
        public void Logout()
        {
            LoggedIn = false;
            DiscardLocalAccountInformation();
            _playerAccountManager.LogOut();
        }

        /// <summary>
        /// Starts new game process by creating a new AccountInformationInstance and initialising the state in ProfileInstance.
        /// Does not save the new AccountInformationInstance locally until login has been verified.
        /// </summary>
        public void LoginNewUser(Action onLoginSuccessful)
        {
            // Initialise the state
            _worldManager.InitialiseState();

            // Create a new account information instance
            AccountInformationInstance accountInformation = new AccountInformationInstance();
            _analyticsManager.SetItsTheFirstLoad();
            _analyticsManager.LogAnalytic(TrackedEvent.NewGameCreated);
            // Login on server with account information
            Login(accountInformation, onLoginSuccessful);
        }

        public void LoginFacebook(Action onLoginSuccessful)
        {
            AccountInformationInstance accountInformation = LoadLocalAccountInformation();
            if (accountInformation == null)
            {
                accountInformation = new AccountInformationInstance();
                _analyticsManager.SetItsTheFirstLoad();
                _analyticsManager.LogAnalytic(TrackedEvent.NewGameCreated);
            }
            // Set the account information as being a facebook type
            accountInformation.AccountType = Constants.AccountTypes.FACEBOOK;
            // Login through user platform server
            Login(accountInformation, onLoginSuccessful);
        }

        public void LoginGuestWithFacebook(Action onLoginSuccessful, Action onFacebookAlreadyRegistered)
        {
            // Login through user platform server
            _playerAccountManager.LoginCurrentGuestWithFacebook(delegate () {
                SaveLocalAccountInformation(_playerAccountManager.AccountInformation);
                onLoginSuccessful();
            },
            onFacebookAlreadyRegistered);
        }

        /// <summary>
        /// Logs the user in with the given account information, through the server unless configured to save locally.
        /// </summary>
        public void Login(AccountInformationInstance accountInformation, Action onLoginSuccessful)
        {
            // If not configured to save locally...
            if (!_globalSettings.SaveLocally)
            {
                // Login through user platform server
                _playerAccountManager.Login(accountInformation, delegate () {
                    HandleLoggedIn(onLoginSuccessful);
                });
            }
            else // Otherwise, skip the server login.
            {
                HandleLoggedIn(onLoginSuccessful);
            }
        }

        private void HandleLoggedIn(Action onLoginSuccessful)
        {
            LoggedIn = true;
            if (onLoginSuccessful != null)
            {
                onLoginSuccessful();
            }
        }

        /// <summary>
        /// Checks if there is any local saved user information on the device.
        /// </summary>
        public bool LocalAccountInformationExists()
        {
            bool localLoginMethodFound = false;

            // If the save file exists
            try
            {
                if (System.IO.File.Exists(SavePath))
                {
                    // Try to retrieve the login method that was last logged in through
                    string loginMethodLoaded = System.IO.File.ReadAllText(SavePath);
                    AccountInformationInstance loginAccountInformation = new AccountInformationInstance();
                    JsonUtility.FromJsonOverwrite(loginMethodLoaded, loginAccountInformation);

                    // Check if the loaded login information is valid
                    if (!string.IsNullOrEmpty(loginAccountInformation.UserID))
                    {
                        localLoginMethodFound = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error while retrieving local save information");
                Debug.Log(e.Message);
            }
            

            return localLoginMethodFound;
        }

        /// <summary>
        /// Retrieves the local account information from storage.
        /// </summary>
        public AccountInformationInstance LoadLocalAccountInformation()
        {
            if (LocalAccountInformationExists())
            {
                string json = System.IO.File.ReadAllText(SavePath);
                AccountInformationInstance accountInformation = new AccountInformationInstance();
                JsonUtility.FromJsonOverwrite(json, accountInformation);
                return accountInformation;
            }
            else
            {
                return null;
            }
        }
        public void SaveLocalAccountInformation(AccountInformationInstance accountInformation)
        {
            string json = JsonUtility.ToJson(accountInformation, true);
            System.IO.File.WriteAllText(SavePath, json);
        }
        /// <summary>
        /// Removes all saved account information from local storage.
        /// </summary>
        public void DiscardLocalAccountInformation()
        {
            System.IO.File.Delete(SavePath);
        }
    }
}
