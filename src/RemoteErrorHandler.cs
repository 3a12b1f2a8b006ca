/*
 * Listens for failure events from game load, login, account creation, email subscription,
 * save/load and DLC download, and decides how to recover from each. A single retries counter is
 * shared by all handlers: early failures re-run the failed call silently, later ones raise
 * OnErrorWithAction with a retry action, and past the limit the player is sent to a restart,
 * logout or full re-download. Titles and descriptions come either from localization keys derived
 * from server error codes or from fixed text. Before silently retrying a save,
 * CheckInternetAvailable probes the configured server URL.
 */
using System;
using Runaway.Extensions;
using UnityEngine;
using Zenject;
using System.Linq;
using CatCafe.Events;
using CatCafe.Managers;
using CI.HttpClient;
using UPlatform;

// Responsible for deciding what to do when errors are encountered
// Should never have access to UI - should only be raising events for UIManager to respond to if appropriate
public class RemoteErrorHandler
{
    /// <summary>
    /// Failures while retries is 0, 1 or 2 are re-run without any prompt, each raising retries by
    /// one.
    /// </summary>
    const int SILENT_RETRIES = 3;
    /// <summary>
    /// With retries 3 to 5 the handlers prompt with a retry of the same call; once retries reaches
    /// 6 they reset it to 0 and prompt for restart or logout.
    /// </summary>
    const int RETRIES_BEFORE_RESET = 6;

    PersistenceManager _persistenceManager;
    PlayerAccountManager _playerAccountManager;
    GameLoadManager _gameLoadManager;
    LocalizationManager _localizationManager;
    LoginManager _loginManager;
    DLCManager _dlcManager;
    PlatformSettingsManager _platformSettingsManager;
    /// <summary>
    /// Shared by every handler, so failures of different kinds add up toward the same limits; it
    /// returns to 0 only in the escalation branches, the fake-status login branch and the email
    /// subscribe branch.
    /// </summary>
    private int retries = 0;
    /// <summary>
    /// Built from the injected "ServerURL" and fetched by CheckInternetAvailable as the
    /// connectivity probe.
    /// </summary>
    Uri _connectionTestUri;
    /// <summary>
    /// Set while a connectivity probe is in flight so that only one runs at a time.
    /// </summary>
    bool _checkingInternetConnection;

    /// <summary>
    /// The UI responds to this event; when nothing is subscribed, the error and its action are
    /// dropped.
    /// </summary>
    public event EventHandler<RemoteErrorWithActionEventArgs> OnErrorWithAction;

    [Inject]
    public void Initialize(PersistenceManager persistenceManager,
        PlayerAccountManager playerAccountManager,
        LoginManager loginManager,
        GameLoadManager gameLoadManager,
        LocalizationManager localizationManager,
        DLCManager dlcManager,
        PlatformSettingsManager platformSettingsManager,
        [Inject(Id = "ServerURL")] string serverUrl)
    {
        _persistenceManager = persistenceManager;
        _playerAccountManager = playerAccountManager;
        _loginManager = loginManager;
        _gameLoadManager = gameLoadManager;
        _localizationManager = localizationManager;
        _dlcManager = dlcManager;
        _platformSettingsManager = platformSettingsManager;

        // Subscriptions are made once at injection and never removed, so each manager's error is
        // routed here for the handler's lifetime.
        _gameLoadManager.OnGetPlatformSettingsError += _gameLoadManager_OnGetPlatformSettingsError;
        _playerAccountManager.OnErrorDuringLogin += _playerAccountManager_OnErrorDuringLogin;
        _playerAccountManager.OnErrorDuringAddAccount += _playerAccountManager_OnErrorDuringAddAccount;
        _playerAccountManager.OnErrorDuringEmailSubscribe += _playerAccountManager_OnErrorDuringEmailSubscribe;
        _persistenceManager.OnErrorDuringLoad += _persistenceManager_OnErrorDuringLoad;
        _persistenceManager.OnErrorDuringSave += _persistenceManager_OnErrorDuringSave;
        _dlcManager.OnRetrieveManifestError += _dlcManager_OnRetrieveManifestError;
        _dlcManager.OnRetrieveFileError += _dlcManager_OnRetrieveFileError;

        _connectionTestUri = new Uri(serverUrl);
    }

    /// <summary>
    /// DLC handlers use only SILENT_RETRIES: three silent manifest retries, then a prompt that also
    /// resets the counter.
    /// </summary>
    private void _dlcManager_OnRetrieveManifestError(object sender, DLCRetrievalErrorEventArgs e)
    {
        Debug.Log("Error during get manifest");

        if (retries < SILENT_RETRIES)
        {
            retries++;
            // A silent retry keeps forceAll false so only changed files are fetched again.
            _dlcManager.RetrieveManifestAndRequiredDLC(false, e.InterruptedAction);
        }
        else
        {
            retries = 0;

            ShowErrorWithAction(
                "Retry Update",
                "Oops! There was an error retrieving updates.\nTap the button to try again.",
                () => { _dlcManager.RetrieveManifestAndRequiredDLC(true, e.InterruptedAction); });
        }
    }

    private void _dlcManager_OnRetrieveFileError(object sender, DLCRetrievalErrorEventArgs e)
    {
        Debug.Log("Error during get DLC file");

        if (retries < SILENT_RETRIES)
        {
            Debug.Log("DLC file failed to be retrieved - try it again");
                                            
            retries++;
            // The failed item is pushed back onto the still-existing stack so that it is popped
            // next; forceAll is ignored because the stack is not rebuilt.
            _dlcManager.AddFileToRetrievalStack(e.Item);
            _dlcManager.RetrieveRequiredDLC(false, e.InterruptedAction);
        }
        else
        {
            retries = 0;

            Debug.Log("DLC file failed to be retrieved - start again from the top");

            ShowErrorWithAction(
                "Retry Update",
                "Oops! There was an error retrieving updates.\nTap the button to try again.",
                () => { _dlcManager.RetrieveManifestAndRequiredDLC(true, e.InterruptedAction); });
        }
    }

    /// <summary>
    /// Derives localization keys from the enum name: for example ERROR_RELOAD gives
    /// ERROR_RELOAD_TITLE and ERROR_RELOAD_DESC.
    /// </summary>
    private void ShowLocalizedErrorWithAction(Constants.errors errorID, Action actionOnComplete)
    {
        string titleKey = string.Format("{0}_TITLE", errorID.ToString("f"));
        string descriptionKey = string.Format("{0}_DESC", errorID.ToString("f"));

        ShowLocalizedErrorWithAction(titleKey, descriptionKey, actionOnComplete);
    }

    private void ShowLocalizedErrorWithAction(string titleKey, string descriptionKey, Action onHandledAction)
    {
        string title = _localizationManager.GetString(titleKey);
        string description = _localizationManager.GetString(descriptionKey);

        OnErrorWithAction?.Invoke(this, new RemoteErrorWithActionEventArgs(title, description, onHandledAction));
    }

    /// <summary>
    /// Uses the given text as is, without localization.
    /// </summary>
    private void ShowErrorWithAction(string title, string description, Action onHandledAction)
    {
        OnErrorWithAction?.Invoke(this, new RemoteErrorWithActionEventArgs(title, description, onHandledAction));
    }

    /// <summary>
    /// A successful response carrying a restart-worthy error skips retries and escalates at once;
    /// HTTP failures and ordinary errors go through the silent and prompted retry stages.
    /// </summary>
    void _gameLoadManager_OnGetPlatformSettingsError(object sender, PlatformSettingsErrorEventArgs e)
    {
        PrintError("get platform sttings", e.Data);

        if (retries < RETRIES_BEFORE_RESET && (!e.Data.IsSuccessStatusCode || !ContainsRestartWorthyError(e.Data)))
        {
            if (retries < SILENT_RETRIES)
            {
                retries++;
                _gameLoadManager.StartGameLoadSequence();
            }
            else
            {
                retries++;
                // The prompt text comes from the first error code in the stored platform settings,
                // not from e.Data; without codes, fixed English text is shown.
                if (_platformSettingsManager.Data != null && _platformSettingsManager.Data.errors != null && _platformSettingsManager.Data.errors.Count > 0)
                {
                    ShowLocalizedErrorWithAction(
                        (Constants.errors)_platformSettingsManager.Data.errors[0],
                        () => { _gameLoadManager.StartGameLoadSequence(); });
                }
                else
                    ShowErrorWithAction("SERVER CONTACT ERROR", "UNABLE TO ESTABLISH CONTACT WITH THE SERVER",
                        () => { _gameLoadManager.StartGameLoadSequence(); });
            }
        }
        else
        {
            // Escalation resets the counter but offers the same action, another run of the game
            // load sequence.
            retries = 0;

            if (_platformSettingsManager.Data != null && _platformSettingsManager.Data.errors != null && _platformSettingsManager.Data.errors.Count > 0)
            {
                ShowLocalizedErrorWithAction(
                    (Constants.errors)_platformSettingsManager.Data.errors[0],
                    () => { _gameLoadManager.StartGameLoadSequence(); });
            }
            else
                ShowErrorWithAction("SERVER CONTACT ERROR", "UNABLE TO ESTABLISH CONTACT WITH THE SERVER",
                    () => { _gameLoadManager.StartGameLoadSequence(); });
        }
    }

    /// <summary>
    /// No retries here: a restart-worthy successful response prompts a restart, and anything else
    /// shows a fixed login-failed message with a null action.
    /// </summary>
    void _playerAccountManager_OnErrorDuringAddAccount(object sender, AddAccountErrorEventArgs e)
    {
        PrintError("add account", e.AddAccountData);

        if (e.AddAccountData.IsSuccessStatusCode && ContainsRestartWorthyError(e.AddAccountData))
            ShowLocalizedErrorWithAction((Constants.errors)e.AddAccountData.errors[0], () => { _gameLoadManager.Restart(); });
        else
            ShowLocalizedErrorWithAction(Constants.errors.ERROR_FACEBOOK_LOGIN_FAILED, null);
    }

    /// <summary>
    /// Follows the shared retry stages, re-logging in with the stored account information and the
    /// interrupted action; escalation logs out through GameLoadManager.
    /// </summary>
    void _playerAccountManager_OnErrorDuringLogin(object sender, LoginErrorEventArgs e)
    {
        PrintError("login", e.LoginData);

        if (retries < RETRIES_BEFORE_RESET && (!e.LoginData.IsSuccessStatusCode || !ContainsRestartWorthyError(e.LoginData)))
        {
            // This code skips retries entirely: the counter resets and the player is logged out
            // through LoginManager.
            if (e.LoginData.errors.Contains((int)Constants.errors.ERROR_FACEBOOK_LOGIN_FAKE_STATUS))
            {
                retries = 0;
                ShowLocalizedErrorWithAction(Constants.errors.ERROR_FACEBOOK_LOGIN_FAILED, () => { _loginManager.Logout(); });
            }
            else
            {
                if (retries < SILENT_RETRIES)
                {
                    retries++;
                    _playerAccountManager.Login(_playerAccountManager.AccountInformation, e.InterruptedAction);
                }
                else
                {
                    retries++;

                    ShowLocalizedErrorWithAction(
                        (Constants.errors)e.LoginData.errors[0],
                        () => { _playerAccountManager.Login(_playerAccountManager.AccountInformation, e.InterruptedAction); });
                }
            }
        }
        else
        {
            retries = 0;
            ShowLocalizedErrorWithAction(
                e.LoginData.errors.Count > 0 ? (Constants.errors)e.LoginData.errors[0] : Constants.errors.ERROR_RELOAD,
                () => { _gameLoadManager.Logout(); });
        }
    }

    /// <summary>
    /// Acts only on successful responses with a restart-worthy error; any other failure raises
    /// nothing and leaves the counter unchanged.
    /// </summary>
    void _playerAccountManager_OnErrorDuringEmailSubscribe(object sender, RemoteErrorEventArgs<SubscriptionData> e)
    {
        PrintError("email subscribe", e.RemoteData);

        if (e.IsSuccessStatusCode && ContainsRestartWorthyError(e.RemoteData))
        {
            retries = 0;

            ShowLocalizedErrorWithAction(
                (Constants.errors)e.RemoteData.errors[0],
                () => { _gameLoadManager.Restart(); });
        }
    }

    /// <summary>
    /// Builds one warning line with the stage, the status code and either the error codes or, for
    /// UserData without codes, the version mismatch or maintenance or reset reason.
    /// </summary>
    void PrintError(string stage, ReturnedData data)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("Remote error during ");
        stringBuilder.Append(stage);

        if (data != null)
        {
            stringBuilder.Append(" with StatusCode: ");
            stringBuilder.Append(data.StatusCode);

            if (data.errors.Count > 0)
            {
                stringBuilder.Append(" and ErrorCodes: ");
                // The codes are appended through the ToString(",") extension from
                // Runaway.Extensions.
                stringBuilder.Append(data.errors.ToString(","));
            }
            else
            {
                if (data is UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData>)
                {
                    UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData> userData = data as UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData>;

                    if (userData.serverVersion != _platformSettingsManager.ServerVersion)
                    {
                        stringBuilder.Append(" and ServerVerion: ");
                        stringBuilder.Append(userData.serverVersion);
                        stringBuilder.Append(", but expected ServerVerion: ");
                        stringBuilder.Append(_platformSettingsManager.ServerVersion);
                    }
                    else if (userData.user.maintenance || userData.userGame.maintenance || userData.userGame.reset)
                    {
                        stringBuilder.Append(" and maintenance or reset flag triggered in userData");
                    }
                }
            }
        }

        Debug.LogWarning(stringBuilder);
    }

    /// <summary>
    /// Codes that make a successful response escalate at once instead of being retried.
    /// </summary>
    static readonly int[] RestartableErrors = new int[] {
            (int)Constants.errors.ERROR_NO_PLAYER,
            (int)Constants.errors.MALFORMED_DATA,
            (int)Constants.errors.MISSING_REQUIRED_FIELDS,
            (int)Constants.errors.KEY_EXHAUSTION,
            (int)Constants.errors.ERROR_NO_AUTH,
            (int)Constants.errors.ERROR_NO_AUTH_FB,
            (int)Constants.errors.ERROR_INVALID_AUTH_FB,
            (int)Constants.errors.ERROR_AUTH_EXHAUSTION_FB,
            (int)Constants.errors.ERROR_NO_MAIL
    };

    /// <summary>
    /// True when the data is UserData whose known, positive server version differs from the
    /// expected one, when a maintenance or reset flag is set, or when any error code is in
    /// RestartableErrors. A serverVersion of 0 never counts as a mismatch.
    /// </summary>
    bool ContainsRestartWorthyError(ReturnedData data)
    {
        bool restartsDetected = false;

        if (data is UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData>)
        {
            UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData> userData = data as UserData<CatCafe.Instances.WorldInstance, CatCafe.Data.CatCafePublicData>;

            if (userData.serverVersion > 0 && _platformSettingsManager.ServerVersionHasValue && userData.serverVersion != _platformSettingsManager.ServerVersion)
            {
                restartsDetected = true;
            }
            else if (userData.user.maintenance || userData.userGame.maintenance || userData.userGame.reset)
            {
                restartsDetected = true;
            }
        }

        if (data.errors.Any(e => RestartableErrors.Contains(e)))
        {
            restartsDetected = true;
        }

        return restartsDetected;
    }

    /// <summary>
    /// Same stages as login: silent LoadGame retries, prompted LoadGame retries, then a restart
    /// prompt using the first error code or ERROR_RELOAD.
    /// </summary>
    void _persistenceManager_OnErrorDuringLoad(object sender, PersistenceErrorEventArgs e)
    {
        PrintError("load", e.UserData);

        if (retries < RETRIES_BEFORE_RESET && (!e.UserData.IsSuccessStatusCode || !ContainsRestartWorthyError(e.UserData)))
        {
            if (retries < SILENT_RETRIES)
            {
                retries++;
                _persistenceManager.LoadGame(e.InterruptedAction);
            }
            else
            {
                retries++;

                ShowLocalizedErrorWithAction(
                    (Constants.errors)e.UserData.errors[0],
                    () => { _persistenceManager.LoadGame(e.InterruptedAction); });
            }
        }
        else
        {
            retries = 0;
            ShowLocalizedErrorWithAction(
                e.UserData.errors.Count > 0 ? (Constants.errors)e.UserData.errors[0] : Constants.errors.ERROR_RELOAD,
                () => { _gameLoadManager.Restart(); });
        }
    }

    /// <summary>
    /// Unlike the other handlers, null UserData is accepted and treated as retryable.
    /// </summary>
    void _persistenceManager_OnErrorDuringSave(object sender, PersistenceErrorEventArgs e)
    {
        PrintError("save", e.UserData);

        if (e.UserData != null && e.UserData.HasErrors())
        {
            Debug.LogFormat("SAVE ERROR {0}", e.UserData.errors[0]);
        }

        if (retries < RETRIES_BEFORE_RESET && (e.UserData == null || !e.UserData.IsSuccessStatusCode || !ContainsRestartWorthyError(e.UserData)))
        {
            if (retries < SILENT_RETRIES)
            {
                Debug.Log("Save: Silent retry triggered");

                // Silent retries wait on a connectivity probe; retries is raised only when
                // connected, so a no-connection prompt does not use up the silent attempts.
                CheckInternetAvailable((bool connected) =>
                {
                    if (connected)
                    {
                        Debug.LogFormat("OnErrorDuringSave Retry - Connection detected");
                        retries++;
                        _persistenceManager.SaveGame(e.InterruptedAction);
                    }
                    else
                    {
                        Debug.LogFormat("OnErrorDuringSave Retry - *NO* Connection detected");
                        ShowLocalizedErrorWithAction(
                            "ERROR_NO_CONNECTION_TITLE",
                            "ERROR_NO_CONNECTION_DESC",
                            () => { _persistenceManager.SaveGame(e.InterruptedAction); });
                    }

                });
            }
            else
            {
                retries++;

                Debug.LogFormat("Save: Noisy retry triggered ({0} retries)", retries);

                // The noisy retry picks its keys by case: no user data, no error codes, or the
                // first error code.
                if (e.UserData == null)
                {
                    ShowLocalizedErrorWithAction(
                        "ERROR_NO_USER_DATA_TITLE",
                        "ERROR_NO_USER_DATA_DESC",
                        () => { _persistenceManager.SaveGame(e.InterruptedAction); });
                }
                else if (e.UserData.errors == null || e.UserData.errors.Count == 0)
                {
                    ShowLocalizedErrorWithAction(
                        "ERROR_UNKNOWN_TITLE",
                        "ERROR_UNKNOWN_DESC",
                        () => { _persistenceManager.SaveGame(e.InterruptedAction); });
                }
                else
                {
                    ShowLocalizedErrorWithAction(
                        (Constants.errors)e.UserData.errors[0],
                        () => { _persistenceManager.SaveGame(e.InterruptedAction); });
                }
            }
        }
        else
        {
            Debug.Log("Save: Restart triggered");

            retries = 0;

            if (e.UserData == null)
            {
                ShowLocalizedErrorWithAction(
                    "ERROR_NO_USER_DATA_TITLE",
                    "ERROR_NO_USER_DATA_DESC",
                    () => { _gameLoadManager.Restart(); });
            }
            else if (e.UserData.errors == null || e.UserData.errors.Count == 0)
            {
                // Without error codes, a server version that differs from the expected one shows
                // ERROR_RELOAD; otherwise the unknown-error keys are used.
                if (e.UserData.serverVersion != _platformSettingsManager.ServerVersion)
                {
                    ShowLocalizedErrorWithAction(
                        Constants.errors.ERROR_RELOAD,
                        () => { _gameLoadManager.Restart(); });
                }
                else
                {
                    ShowLocalizedErrorWithAction(
                        "ERROR_UNKNOWN_TITLE",
                        "ERROR_UNKNOWN_DESC",
                        () => { _gameLoadManager.Restart(); });
                }
            }
            else
            {
                ShowLocalizedErrorWithAction((Constants.errors)e.UserData.errors[0], () => { _gameLoadManager.Restart(); });
            }
        }
    }


    /// <summary>
    /// Reports false at once when the device has no network, otherwise the success status of a GET
    /// to the server URL. A call made while a probe is in flight returns without invoking its
    /// callback.
    /// </summary>
    private void CheckInternetAvailable(Action<bool> onConnectionCheckedCallback)
    {
        if (_checkingInternetConnection == false)
        {
            _checkingInternetConnection = true;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.LogFormat("CheckInternetAvailable - Internet connection appears to be turned off");
                onConnectionCheckedCallback(false);
                _checkingInternetConnection = false;
                return;
            }

            HttpClient client = new HttpClient();

            client.GetString(_connectionTestUri, (r) =>
            {
                Debug.LogFormat("CheckInternetAvailable returned with status: {0} ({1}) at {2}", r.StatusCode, r.IsSuccessStatusCode ? "Success" : "Failed", DateTime.Now.ToString());
                onConnectionCheckedCallback(r.IsSuccessStatusCode);
                // The flag is cleared only after the callback runs, so any check the callback
                // starts is ignored.
                _checkingInternetConnection = false;
            });
        }
    }
}
