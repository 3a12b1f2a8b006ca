/*
 * Start attaches a handler to every load and error event before it calls StartGameLoadSequence, so
 * nothing raised early is missed, and OnDestroy takes the same handlers off again. Update polls
 * the DLC and load managers each frame to fill the loading bar, while the events only show the
 * screen or open views. The version dialogues, remote errors and the GDPR window share one input
 * blocker, made on the first show and killed when any dialogue button is pressed. Device account
 * cards live in a dictionary from each card to its account, filled when accounts arrive and
 * emptied when one is picked or a new game starts.
 */
using System;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.ModalDialogue;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Begins the login scene: starts GameLoadManager's load sequence, shows its progress on the
    /// loading screen and answers each of its events on the login screen's views (device accounts,
    /// privacy consent, version prompts). Remote errors come through RemoteErrorHandler, which
    /// decides the retries; this shows the ones it passes on.
    /// </summary>
    public class LoginController : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector; Awake finds the bar, the cards parent and the new game button
        /// under these by child name, so the names must match the hierarchy.
        /// </summary>
        public LoadingScreenUI LoadingScreen;
        public ModalDialogueGDPR GDPRDialogue;
        public ModalDialogueLoginScreen LoginDialogue;
        [Tooltip("Holds the device account cards under 'Cards' and the 'NewGame' button")]
        public GameObject DeviceAccounts;

        /// <summary>
        /// Passed to the factory for each input blocker it makes behind a dialogue.
        /// </summary>
        private const string BLOCKER_SORTING_LAYER = "FrontOfEverything";
        private const int BLOCKER_SORTING_ORDER = 0;

        private GameLoadManager _gameLoadManager;
        private PlayerAccountManager _playerAccountManager;
        private DLCManager _dlcManager;
        private DataManager _dataManager;
        private PlatformSettingsManager _platformSettingsManager;
        private RemoteErrorHandler _remoteErrorHandler;
        private AnalyticsManager _analyticsManager;
        private DeviceAccountCard.Factory _deviceAccountCardFactory;
        private InputBlocker.Factory _inputBlockerFactory;

        /// <summary>
        /// Found once in Awake; Update and the DLC handlers use the bar, and Unity runs Awake
        /// before both.
        /// </summary>
        private LoadingBar _loadingBar;
        private Transform _accountCardsParent;
        private Button _newGameButton;
        private InputBlocker _inputBlocker;
        /// <summary>
        /// Maps each card on screen to the account it was made from, so a tapped card can be turned
        /// back into its account.
        /// </summary>
        private readonly Dictionary<DeviceAccountCard, UserData<CatCafePublicData>> _accountCards = new Dictionary<DeviceAccountCard, UserData<CatCafePublicData>>();

        #region Zenject - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Start and OnDestroy use every one of these managers, so they must be injected before
        /// Start runs.
        /// </summary>
        [Inject]
        private void Initialise(GameLoadManager gameLoadManager, PlayerAccountManager playerAccountManager, DLCManager dlcManager,
            DataManager dataManager, PlatformSettingsManager platformSettingsManager, RemoteErrorHandler remoteErrorHandler,
            DeviceAccountCard.Factory deviceAccountCardFactory, InputBlocker.Factory inputBlockerFactory, AnalyticsManager analyticsManager)
        {
            _gameLoadManager = gameLoadManager;
            _playerAccountManager = playerAccountManager;
            _dlcManager = dlcManager;
            _dataManager = dataManager;
            _platformSettingsManager = platformSettingsManager;
            _remoteErrorHandler = remoteErrorHandler;
            _deviceAccountCardFactory = deviceAccountCardFactory;
            _inputBlockerFactory = inputBlockerFactory;
            _analyticsManager = analyticsManager;
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Unity Methods - - - - - - - - - - - - - - - - - - - - - - - - - -

        private void Awake()
        {
            _loadingBar = LoadingScreen.transform.SearchForNamedChild<LoadingBar>("LoadingBar");
            _accountCardsParent = DeviceAccounts.transform.SearchForNamedChild("Cards");
            _newGameButton = DeviceAccounts.transform.SearchForNamedChild<Button>("NewGame");
        }

        /// <summary>
        /// The five plain load steps share one handler, since each only needs the loading screen
        /// shown.
        /// </summary>
        private void Start()
        {
            _gameLoadManager.OnDownloadingPlatformSettings += HandleLoadingStep;
            _gameLoadManager.OnLoggingIn += HandleLoadingStep;
            _gameLoadManager.OnRetrievingAccountsForDevice += HandleLoadingStep;
            _gameLoadManager.OnGameDataDownloading += HandleLoadingStep;
            _gameLoadManager.OnValidatingGameData += HandleLoadingStep;
            _gameLoadManager.OnDownloadingDLC += HandleDownloadingDLC;
            _gameLoadManager.OnDownloadingDLCComplete += HandleDownloadingDLCComplete;
            _gameLoadManager.OnGameSceneLoading += HandleGameSceneLoading;
            _gameLoadManager.OnGameVersionInvalid += HandleGameVersionInvalid;
            _gameLoadManager.OnGameVersionBehind += HandleGameVersionBehind;
            _gameLoadManager.OnGDPRAcceptanceRequired += HandleGDPRAcceptanceRequired;
            _gameLoadManager.OnAccountsFoundForDevice += HandleAccountsFoundForDevice;
            _remoteErrorHandler.OnErrorWithAction += HandleErrorWithAction;

            // Wired once here; account cards are wired each time they are made.
            _newGameButton.onClick.AddListener(HandleNewGameTapped);
            // Hidden until the load manager reports accounts on this device.
            DeviceAccounts.SetActive(false);

            // Called last, once every handler is attached.
            _gameLoadManager.StartGameLoadSequence();
        }

        private void Update()
        {
            // The bar follows the DLC files while they download, then the main scene load.
            if (_dlcManager.IsDownloadingRequiredDLC)
            {
                // The text takes the current file index and the file count from the DLC manager.
                _loadingBar.SetText(_dlcManager.CurrentDLCIndex, _dlcManager.TotalFilesToDownload);
                _loadingBar.SetFillPercent(_dlcManager.GetDLCProgress);
            }
            else if (_gameLoadManager.GameSceneLoading)
            {
                // Only reached when no required DLC is downloading, so DLC progress takes
                // precedence over scene progress.
                _loadingBar.SetFillPercent(_gameLoadManager.GameSceneLoadProgress);
            }
        }

        private void OnDestroy()
        {
            // The managers outlive this scene, so every handler is taken off again.
            _gameLoadManager.OnDownloadingPlatformSettings -= HandleLoadingStep;
            _gameLoadManager.OnLoggingIn -= HandleLoadingStep;
            _gameLoadManager.OnRetrievingAccountsForDevice -= HandleLoadingStep;
            _gameLoadManager.OnGameDataDownloading -= HandleLoadingStep;
            _gameLoadManager.OnValidatingGameData -= HandleLoadingStep;
            _gameLoadManager.OnDownloadingDLC -= HandleDownloadingDLC;
            _gameLoadManager.OnDownloadingDLCComplete -= HandleDownloadingDLCComplete;
            _gameLoadManager.OnGameSceneLoading -= HandleGameSceneLoading;
            _gameLoadManager.OnGameVersionInvalid -= HandleGameVersionInvalid;
            _gameLoadManager.OnGameVersionBehind -= HandleGameVersionBehind;
            _gameLoadManager.OnGDPRAcceptanceRequired -= HandleGDPRAcceptanceRequired;
            _gameLoadManager.OnAccountsFoundForDevice -= HandleAccountsFoundForDevice;
            _remoteErrorHandler.OnErrorWithAction -= HandleErrorWithAction;
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Load Sequence Events - - - - - - - - - - - - - - - - - - - - - -

        private void HandleLoadingStep(object sender, EventArgs e)
        {
            LoadingScreen.Show(false, true);
        }

        private void HandleDownloadingDLC(object sender, EventArgs e)
        {
            LoadingScreen.Show(false, true);
            // The file count text is shown only for the DLC phase and turned off again when it
            // completes.
            _loadingBar.EnableText(true);
        }

        /// <summary>
        /// With the DLC in place (or skipped), the game data is loaded from wherever the manifest
        /// says, before the login and the save that use it.
        /// </summary>
        private void HandleDownloadingDLCComplete(object sender, EventArgs e)
        {
            _loadingBar.EnableText(false);
            _dataManager.LoadDataBlobs();
        }

        private void HandleGameSceneLoading(object sender, EventArgs e)
        {
            // The scene load is logged before the loading screen is shown for it.
            _analyticsManager.LogAnalytic(TrackedEvent.LoadGameScene);
            LoadingScreen.Show(false, true);
        }

        /// <summary>
        /// A build below the minimum cannot go on: the only way out is the store.
        /// </summary>
        private void HandleGameVersionInvalid(object sender, EventArgs e)
        {
            // No cancel action and no cancel button, so accepting (and opening the store) is the
            // only choice.
            ShowLoginDialogue("Update Required", "This version of the game is no longer supported.\nPlease update to keep playing.",
                OpenStore, null, false, true);
        }

        /// <summary>
        /// A build below the recommended one may update or carry on, which resumes the sequence
        /// from the DLC step.
        /// </summary>
        private void HandleGameVersionBehind(object sender, EventArgs e)
        {
            // Cancel carries on with StartDLCDownload; accept only opens the store and does not
            // resume the sequence.
            ShowLoginDialogue("Update Available", "A new version of the game is available.\nUpdate now?",
                OpenStore, _gameLoadManager.StartDLCDownload, true, false);
        }

        private void HandleGDPRAcceptanceRequired(object sender, GDPRAcceptanceRequiredEventArgs e)
        {
            // The blocker stays up while the GDPR window is open; on acceptance it is removed
            // before the load manager's callback carries the sequence on.
            ShowInputBlocker();
            GDPRDialogue.ShowGDPRWindow(() =>
            {
                RemoveInputBlocker();
                e.OnGDPRAcceptance();
            });
        }

        /// <summary>
        /// The event does not carry the accounts, so they are asked for again to make one card
        /// each; the player then picks one to recover or starts a new game.
        /// </summary>
        private void HandleAccountsFoundForDevice(object sender, EventArgs e)
        {
            // ShowDeviceAccounts is the callback that receives the list.
            _playerAccountManager.GetAccountsRegisteredToDevice(ShowDeviceAccounts);
        }

        private void HandleErrorWithAction(object sender, RemoteErrorWithActionEventArgs e)
        {
            // Remote errors come with only an accept action, which is whatever RemoteErrorHandler
            // chose; it runs after the blocker is removed.
            ShowLoginDialogue(e.ErrorTitle, e.ErrorDescription, e.OnHandledAction, null, false, true);
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Device Accounts - - - - - - - - - - - - - - - - - - - - - - - - -

        private void ShowDeviceAccounts(List<UserData<CatCafePublicData>> accounts)
        {
            // Earlier cards are cleared first, so a second list replaces the shown cards instead
            // of adding to them.
            ClearDeviceAccountCards();
            foreach (UserData<CatCafePublicData> account in accounts)
            {
                DeviceAccountCard card = _deviceAccountCardFactory.Create(account);
                // Passing false keeps the card's local layout values relative to the new parent
                // rather than its world position.
                card.transform.SetParent(_accountCardsParent, false);
                // The card's button reports taps through the card, as its prefab wires it.
                card.GetComponent<Button>().onClick.AddListener(card.ButtonTapped);
                card.OnButtonTapped += HandleAccountCardTapped;
                _accountCards.Add(card, account);
            }
            DeviceAccounts.SetActive(true);
        }

        private void HandleAccountCardTapped(object sender, EventArgs e)
        {
            // The account is read before HideDeviceAccounts clears the dictionary; swapping these
            // two lines would make the lookup fail.
            UserData<CatCafePublicData> account = _accountCards[(DeviceAccountCard)sender];
            HideDeviceAccounts();

            // The stored account type is cast straight to Constants.AccountTypes, so its values
            // must line up with that enum.
            AccountInformationInstance accountInformation = new AccountInformationInstance
            {
                AccountID = account.userAccount.account_id,
                AccountType = (Constants.AccountTypes)account.userAccount.account_type,
                GameUserData = account.userGame
            };
            _gameLoadManager.RecoverAccount(accountInformation);
        }

        private void HandleNewGameTapped()
        {
            // Cards are hidden and destroyed before the new game starts, so they cannot be tapped
            // during it.
            HideDeviceAccounts();
            _gameLoadManager.StartNewGame();
        }

        private void HideDeviceAccounts()
        {
            DeviceAccounts.SetActive(false);
            ClearDeviceAccountCards();
        }

        private void ClearDeviceAccountCards()
        {
            // Each handler is taken off before Destroy, which Unity defers to the end of the
            // frame, so a tap in that frame no longer reaches HandleAccountCardTapped.
            foreach (DeviceAccountCard card in _accountCards.Keys)
            {
                card.OnButtonTapped -= HandleAccountCardTapped;
                Destroy(card.gameObject);
            }
            // Emptied after the loop, since the collection cannot change while its keys are
            // enumerated.
            _accountCards.Clear();
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Dialogues - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Both buttons remove the blocker before running the caller's action; either action may be
        /// null.
        /// </summary>
        private void ShowLoginDialogue(string title, string description, Action onAccept, Action onCancel, bool showCancelButton, bool isError)
        {
            ShowInputBlocker();
            LoginDialogue.Show(title, description, () =>
            {
                RemoveInputBlocker();
                onAccept?.Invoke();
            }, () =>
            {
                RemoveInputBlocker();
                onCancel?.Invoke();
            }, showCancelButton, isError);
        }

        private void OpenStore()
        {
            Application.OpenURL(_platformSettingsManager.StoreURL);
        }

        /// <summary>
        /// One blocker at a time sits behind whichever dialogue is open.
        /// </summary>
        private void ShowInputBlocker()
        {
            // Only one blocker is made even if a second dialogue opens while one is showing.
            if (_inputBlocker == null)
            {
                _inputBlocker = _inputBlockerFactory.Create(BLOCKER_SORTING_LAYER, BLOCKER_SORTING_ORDER, true, true);
            }
        }

        private void RemoveInputBlocker()
        {
            if (_inputBlocker != null)
            {
                // The field is nulled after Kill so the next ShowInputBlocker makes a fresh
                // blocker.
                _inputBlocker.Kill();
                _inputBlocker = null;
            }
        }

        #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
    }
}
