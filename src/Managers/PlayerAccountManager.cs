/*
 * Manages the player's account session with the platform server, with optional Facebook sign-in.
 * Login stores the given account record, then either signs in to Facebook and copies its user ID
 * and token into the record, or goes straight to the server login. A successful server reply
 * overwrites the record and sets the server's access token before the caller's callback runs.
 * Linking a guest to Facebook, recovering device accounts and newsletter sign-up follow the same
 * shape: a server call whose reply handler runs a callback on success or raises an error event.
 * AccountInformation is the shared state, and Login must set it before calls that read it.
 */
using System;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Injection;
using Facebook.Unity;
using UPlatform;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace CatCafe.Managers
{
    public class PlayerAccountManager
    {
        public AccountInformationInstance AccountInformation { get; private set; }
        public UserGame<CatCafePublicData> UserGameData
        {
            get { return AccountInformation.GameUserData; }
            set { AccountInformation.GameUserData = value; }
        }
        /// <summary>
        /// Requires AccountInformation and its game user data to be set.
        /// </summary>
        public bool PrivacyTermsAccepted { get { return AccountInformation.GameUserData.gdpr_acceptance; } }
        public string AccountID
        {
            get
            {
                // Returns an empty string before Login and after LogOut, since both leave
                // AccountInformation null.
                if (AccountInformation == null || AccountInformation.GameUserData == null)
                {
                    return "";
                }
                return AccountInformation.GameUserData.id.ToString();
            }
        }
        public string UserName
        {
            get
            {
                // Local saving or an unlinked account both yield the fixed name Guest; only a
                // linked Facebook account shows its profile name.
                if (_globalSettings.SaveLocally || !IsAccountLinkedToFacebook)
                {
                    return "Guest";
                }
                return _facebookManager.ProfileName;
            }
        }
        public bool IsAccountLinkedToFacebook { get { return AccountInformation != null && AccountInformation.AccountType == Constants.AccountTypes.FACEBOOK; } }
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
        private FacebookManager _facebookManager;
        private GlobalSettings _globalSettings;
        private DeviceManager _deviceManager;

        // Permissions we need from Facebook accounts
        private static readonly List<string> facebookPermissions = new List<string>()
        {
            "public_profile",
            "email",
        };

        public event EventHandler<AddAccountErrorEventArgs> OnErrorDuringAddAccount;
        public event EventHandler<LoginErrorEventArgs> OnErrorDuringLogin;
        public event EventHandler<RecoverUserErrorEventArgs> OnErrorDuringRecoverUser;
        public event EventHandler<RemoteErrorEventArgs<SubscriptionData>> OnErrorDuringEmailSubscribe;

        public delegate void FacebookLoginCancelled();
        public event FacebookLoginCancelled OnFacebookLoginCancelled;

        [Inject]
        void Initialize(PlatformServer<WorldInstance, CatCafePublicData> platformServer, FacebookManager facebookManager, GlobalSettings globalSettings, DeviceManager deviceManager)
        {
            _platformServer = platformServer;
            _facebookManager = facebookManager;
            _globalSettings = globalSettings;
            _deviceManager = deviceManager;
        }

        public void AcceptPrivacyTerms()
        {
            // Changes only the in-memory game user data; nothing here sends the change to the
            // server.
            UserGameData.gdpr_acceptance = true;
        }

        public void RegisterEmail(string emailAddress, System.Action onSuccesCallback, System.Action onFailedCallback)
        {
            // Sends the device's current language code along with the address; the reply goes to
            // HandleEmailSubscribeResult.
            _platformServer.SubcribeToNewsletter(emailAddress, _deviceManager.GetCurrentLanguageCode(), (data) =>
            {
                HandleEmailSubscribeResult(data, onSuccesCallback, onFailedCallback);
            });
        }

        public void GetAccountsRegisteredToDevice(System.Action<List<UserData<CatCafePublicData>>> onAccountsRetrievedCallback)
        {
            // The device's unique identifier is the key used to look up accounts registered on
            // this device.
            string deviceID = SystemInfo.deviceUniqueIdentifier;
            _platformServer.RecoverUser(deviceID, (data) =>
            {
                HandleRecoverUserResult(data, onAccountsRetrievedCallback);
            });
        }

        public void LoginCurrentGuestWithFacebook(System.Action loginSuccessful, System.Action loginFailed)
        {
            // Links the current account to Facebook. Facebook cancellation or failure only logs
            // out of Facebook and calls neither callback. AccountInformation must already come
            // from Login, because AddAccount reads its AccountID.
            _facebookManager.Login((userID, accessToken) =>
            {
                AddAccount(userID, accessToken, loginSuccessful, loginFailed);
            }, _facebookManager.Logout, _facebookManager.Logout);
        }

        public void Login(AccountInformationInstance accountInformation, System.Action loginSuccessfulCallback)
        {
            // Stored before any network call so the Facebook and server paths below can fill it
            // in.
            AccountInformation = accountInformation;

            if (AccountInformation.AccountType == Constants.AccountTypes.FACEBOOK)
            {
                _facebookManager.Login((userID, accessToken) =>
                {
                    LoginServerWithFacebookAuth(userID, accessToken, loginSuccessfulCallback);
                }, HandleFacebookLoginCancelled, () =>
                {
                    // Failure raises the login error event with no server data and carries the
                    // success callback; cancellation only raises OnFacebookLoginCancelled.
                    HandleFacebookLoginFailed(loginSuccessfulCallback);
                });
            }
            else
            {
                LoginServer(loginSuccessfulCallback);
            }
        }

        private void HandleFacebookLoginCancelled()
        {
            OnFacebookLoginCancelled?.Invoke();

        }

        private void HandleFacebookLoginFailed(System.Action loginSuccessfulCallback)
        {
            OnErrorDuringLogin?.Invoke(this, new LoginErrorEventArgs(null, loginSuccessfulCallback));
        }

        public void LogOut()
        {
            if (AccountInformation != null)
            {
                if (AccountInformation.AccountType == Constants.AccountTypes.FACEBOOK)
                {
                    LogOutFacebook();
                }
            }
            // Cleared for every account type; only Facebook accounts also sign out of Facebook
            // first.
            AccountInformation = null;
        }

        #region Add Account

        private void AddAccount(string facebookUserID, string accessToken, System.Action onAddAccountSuccess, System.Action onAccountAddFailed)
        {
            // user_id is the current account's ID, and account_id is the Facebook user ID being
            // attached to it.
            UserAccountStruct mergeAccountData = new UserAccountStruct()
            {
                user_id = AccountInformation.AccountID,
                account_type = (int)Constants.AccountTypes.FACEBOOK,
                account_id = facebookUserID,
            };

            _platformServer.AddAccount(mergeAccountData, (data) =>
            {
                HandleAddAccountDelegate(data, facebookUserID, accessToken, onAddAccountSuccess, onAccountAddFailed);
            });
        }

        private void HandleAddAccountDelegate(EmptyData data, string facebookUserID, string accessToken, System.Action onAddAccountSuccess, System.Action onAccountAddFailed)
        {
            if (data.HasErrors())
            {
                // Taken credentials on a successful status code log out of Facebook and call the
                // failure callback; any other error skips both. The error event fires in every
                // error case.
                if (data.IsSuccessStatusCode && data.errors.Contains(PlatformServerErrorCode.TakenCredentials))
                {
                    LogOutFacebook();
                    onAccountAddFailed();
                }
                OnErrorDuringAddAccount?.Invoke(this, new AddAccountErrorEventArgs(data));
            }
            else
            {
                // The local account is marked as Facebook only after the server accepts the link.
                AccountInformation.AccountType = Constants.AccountTypes.FACEBOOK;
                onAddAccountSuccess?.Invoke();
            }
        }
        #endregion

        #region Login

        private void LoginServer(System.Action loginSuccessfulCallback)
        {
            string deviceID = SystemInfo.deviceUniqueIdentifier;
            // The device name sent to the server is the same device identifier.
            string deviceName = deviceID;
            // With no stored account ID, for example on a first guest login, a new GUID is sent;
            // the server's reply later replaces AccountID with its own value.
            string accountID = !string.IsNullOrEmpty(AccountInformation.AccountID) ? AccountInformation.AccountID : System.Guid.NewGuid().ToString();
            int accountType = (int)AccountInformation.AccountType;
            string accessToken = AccountInformation.AccessToken;

            _platformServer.Login(deviceID, accountID, deviceName, accountType, accessToken, (data) =>
            {
                HandleServerLoginResult(data, loginSuccessfulCallback);
            });
        }

        private void LoginServerWithFacebookAuth(string userID, string accessToken, System.Action loginSuccessfulCallback)
        {
            // Facebook's user ID and token replace the stored values, so LoginServer sends
            // Facebook credentials.
            AccountInformation.AccountID = userID;
            AccountInformation.AccessToken = accessToken;

            LoginServer(loginSuccessfulCallback);
        }

        private void LogOutFacebook()
        {
            _facebookManager.Logout();
        }
        #endregion

        #region Login Callbacks
        private void HandleServerLoginResult(LoginData data, System.Action loginSuccessfulCallback)
        {
            if (data.HasErrors(true))
            {
                // The success callback is carried in the event args here instead of being called.
                OnErrorDuringLogin?.Invoke(this, new LoginErrorEventArgs(data, loginSuccessfulCallback));
            }
            else
            {
                // The server's account ID, token and type overwrite the local record. The token is
                // also handed to the platform server for later requests.
                AccountInformation.AccountID = data.userAccount.account_id;
                AccountInformation.AccessToken = data.access_token;
                AccountInformation.AccountType = (Constants.AccountTypes)data.userAccount.account_type;
                _platformServer.AccessToken = data.access_token;
                Debug.Log("Login successful");
                loginSuccessfulCallback();
            }
        }

        private void HandleRecoverUserResult(RecoveredUserData<CatCafePublicData> data, System.Action<List<UserData<CatCafePublicData>>> onAccountsRetrievedCallback)
        {
            if (data.HasErrors(true))
            {
                OnErrorDuringRecoverUser?.Invoke(this, new RecoverUserErrorEventArgs(data));
            }
            else
            {
                // On success the users list goes to the callback as returned; on error the
                // callback is not called.
                onAccountsRetrievedCallback?.Invoke(data.users);
            }
        }

        private void HandleEmailSubscribeResult(SubscriptionData data, System.Action onSuccessCallback, System.Action onFailedCallback)
        {
            // There are three outcomes. Errors raise the event and call the failure callback;
            // otherwise the success flag picks which callback runs.
            if (data.HasErrors())
            {
                OnErrorDuringEmailSubscribe?.Invoke(this, new RemoteErrorEventArgs<SubscriptionData>(data));

                onFailedCallback?.Invoke();
            }
            else
            {
                if (data.success)
                {
                    onSuccessCallback?.Invoke();
                }
                else
                {
                    onFailedCallback?.Invoke();
                }
            }
        }
        #endregion
    }
}
