/*
 * Settings panel that finds its child controls by hierarchy path, fills them from injected
 * managers and wires each control back to those managers. Awake resolves the child references.
 * Start then creates a HUD-and-world input blocker, fills the account section, binds the audio,
 * notification and graphics controls, and shrinks the window to OffScreenScale so that AnimateIn
 * can grow it. Both the blocker's hide handler and the fake close button ask the menu system to
 * close the panel. RefreshPanel runs again after a Facebook link succeeds or fails, so the account
 * section keeps up with the account's state.
 */
using CatCafe.Enums;
using CatCafe.Injection;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using System.Collections;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Settings
{
    public class SettingsUIBehaviour : UIBehaviour
	{
		/// <summary>
		/// Localisation key that RefreshPanel shows in the name field while the account is not
		/// linked to Facebook.
		/// </summary>
		private const string GUEST_LOCALISATION_KEY = "GUEST_PASS_TITLE_1";

        #region Dependancies

        private WorldManager _worldManager;
        private GlobalSettings _globalSettings;
        private AudioManager _audioManager;
        private PushNotificationManager _pushNotificationManager;
        private PlayerAccountManager _playerAccountManager;
        private GameLoadManager _gameLoadManager;
        private LoginManager _loginManager;
        private ModalDialogueManager _modalDialogueManager;
        private LocalizationManager _localizationManager;
        private SupportManager _supportManager;
        private InputBlockerManager _inputBlockerManager;

        #endregion

        #region Settings Panel Variables

        /// <summary>
        /// Root of the panel's visible window, which the in and out tweens scale; it is found by
        /// name under this transform.
        /// </summary>
        private Transform _window;

        private Transform _accountSettings;
        private Transform _communityAndSoundSettings;
        private Transform _notificationSettings;
        private Transform _termsOfServiceSettings;

        private FacebookManager _facebookManager;
        /// <summary>
        /// Close control on the window, which removes the blocker itself before it asks for the
        /// panel to close.
        /// </summary>
        private CustomButton _fakeCloseButton;

        private Transform _content;
        private Text _userIDText;
        private Text _nameText;
        private LocalizedText _localizedNameText;
        private Text _levelText;
        private Text _startedText;
        private Text _updatedText;
        private CustomButton _logoutButton;
        private Button _helpButton;
        private CustomButton _facebookButton;
        private CustomButton _twitterButton;

        private GameObject _registerButton;

        private Toggle
            _customersDoneToggle,
            _DeliveryReadyToggle,
            _FreeDeliveryReadyToggle,
            _highGraphicsModeToggle;

        private Slider
            _musicVolumeSlider,
            _SFXVolumeSlider;

        private CustomButton 
            _TOSButton,
            _PrivacyButton;

        private GameObject
            _devMenu1,
            _devMenu2,
            _devMenu3;

        #endregion

        #region Scaling Animations Variables

        /// <summary>
        /// Unity serialises these public fields, so each prefab can set its own values. Start and
        /// AnimateOut scale the window to OffScreenScale, and AnimateIn scales it to OnScreenScale.
        /// </summary>
        public float OffScreenScale = 0.0f;
        public float OnScreenScale = 1.0f;

        #endregion

        #region Initialisation

        /// <summary>
        /// Zenject calls this with the bound managers. Start and the button handlers dereference
        /// them, so this must run before Start.
        /// </summary>
        [Inject]
        public void Initialise(
        WorldManager worldManager,
        GlobalSettings globalSettings,
        AudioManager audioManager,
        PushNotificationManager pushnotificationManager,
        PlayerAccountManager playerAccountManager,
        GameLoadManager gameLoadManager,
        LoginManager loginManager,
        ModalDialogueManager modalDialogueManager,
        LocalizationManager localizationManager,
        FacebookManager facebookManager,
        SupportManager supportManager,
        InputBlockerManager inputBlockerManager,
        BackButtonManager backButtonManager
        )
        {
            _worldManager = worldManager;
            _globalSettings = globalSettings;
            _audioManager = audioManager;
            _pushNotificationManager = pushnotificationManager;
            _playerAccountManager = playerAccountManager;
            _gameLoadManager = gameLoadManager;
            _loginManager = loginManager;
            _modalDialogueManager = modalDialogueManager;
            _localizationManager = localizationManager;
            _facebookManager = facebookManager;
            _supportManager = supportManager;
            _inputBlockerManager = inputBlockerManager;
        }

        #endregion

		#region Monobehaviour Callbacks

		/// <summary>
		/// References are resolved here so that they exist before Start reads and writes them.
		/// </summary>
		void Awake()
        {
            FindReferences();
        }

        /// <summary>
        /// Finds children by slash-separated paths under the window, its content or a section, so
        /// renaming or moving a child in the hierarchy breaks its lookup. _content is found first
        /// because the section lookups search beneath it. Button listeners are attached here as
        /// well.
        /// </summary>
        void FindReferences()
        {
            _content = transform.SearchForNamedChild("Window/ScrollView/Viewport/Content");
            _window = transform.SearchForNamedChild("Window");

            _accountSettings = _content.SearchForNamedChild("AccountDataSettings");
            _communityAndSoundSettings = _content.SearchForNamedChild("CommunityAndSoundSettings");
            _notificationSettings = _content.SearchForNamedChild("NotificationSettings");
            _termsOfServiceSettings = _content.SearchForNamedChild("TermsOfService");

            _userIDText = _accountSettings.SearchForNamedChild<Text>("UserIDText");
            _nameText = _accountSettings.SearchForNamedChild<Text>("NameText");
            // The name text also carries a LocalizedText, so RefreshPanel can switch the field to
            // the guest key instead of setting raw text.
            _localizedNameText = _nameText.GetComponent<LocalizedText>();
            _levelText = _accountSettings.SearchForNamedChild<Text>("LevelText");
            _startedText = _accountSettings.SearchForNamedChild<Text>("StartedText");
            _updatedText = _accountSettings.SearchForNamedChild<Text>("UpdatedText");
            _logoutButton = _accountSettings.SearchForNamedChild<CustomButton>("LogoutButton/LogoutImage");

            _helpButton = _communityAndSoundSettings.SearchForNamedChild<Button>("Community/Help");
            _helpButton.onClick.AddListener(OnHelpButtonTapped);
            _facebookButton = _communityAndSoundSettings.SearchForNamedChild<CustomButton>("Community/Facebook/FacebookImage");
            _facebookButton._event.AddListener(OnFacebookButtonTapped);
            _twitterButton = _communityAndSoundSettings.SearchForNamedChild<CustomButton>("Community/Twitter/TwitterImage");
            _twitterButton._event.AddListener(OnTwitterButtonTapped);
            _registerButton = _accountSettings.SearchForNamedChild("RegisterButton").gameObject;

            _TOSButton = _termsOfServiceSettings.SearchForNamedChild<CustomButton>("ButtonHolder/TermsOfService");
            _TOSButton._event.AddListener(OnTOSButtonTapped);
            _PrivacyButton = _termsOfServiceSettings.SearchForNamedChild<CustomButton>("ButtonHolder/PrivacyPolicy");
            _PrivacyButton._event.AddListener(OnPrivacyButtonTapped);

            _musicVolumeSlider = _communityAndSoundSettings.SearchForNamedChild<Slider>("Sound/MusicSlider");
            _SFXVolumeSlider = _communityAndSoundSettings.SearchForNamedChild<Slider>("Sound/SFXSlider");

            _customersDoneToggle = _notificationSettings.SearchForNamedChild<Toggle>("CustomersDoneToggle");
            _DeliveryReadyToggle = _notificationSettings.SearchForNamedChild<Toggle>("DeliveryReadyToggle");
            _FreeDeliveryReadyToggle = _notificationSettings.SearchForNamedChild<Toggle>("BonusChestReadyToggle");

            _highGraphicsModeToggle = _termsOfServiceSettings.SearchForNamedChild<Toggle>("HighGraphicsModeToggle");

            _fakeCloseButton = _window.SearchForNamedChild<CustomButton>("FakeCloseButton");
            _fakeCloseButton.RegisterEvent(RemoveBlockerAndRequestCloseUI);

            _devMenu1 = _content.SearchForNamedChild("DevMenuArea1").gameObject;
            _devMenu2 = _content.SearchForNamedChild("DevMenuArea2").gameObject;
            _devMenu3 = _content.SearchForNamedChild("DevMenuArea3").gameObject;

        }

        void Start()
        {
            // Blocks HUD and world input while the panel is open. When the blocker is hidden,
            // InputBlockerHideHandler asks for the panel to close.
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, InputBlockerHideHandler, true);
            RefreshPanel();
            Setup();
            // Starts collapsed at OffScreenScale (0 by default), so the AnimateIn tween has
            // something to scale up from.
            _window.transform.localScale = new Vector3(OffScreenScale, OffScreenScale, OffScreenScale);
        }

        #endregion

        public override void CleanUpBeforeCloseUI()
        {
            base.CleanUpBeforeCloseUI();
            // Removes the same HUD-and-world layer that Start created, before the panel goes away.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
        }

		void SetDevMenusActive(bool active)
		{
			_devMenu1.SetActive(active);
			_devMenu2.SetActive(active);
			_devMenu3.SetActive(active);
		}

		void Setup()
        {
            _levelText.text = _worldManager.GetInventory().Level.ToString();
            _logoutButton.RegisterEvent(HandleLogoutButton);

            // Hidden first and then shown only when DevMenuEnabled is set, so the final state
            // matches that flag.
            SetDevMenusActive(false);
			if (_globalSettings.DevMenuEnabled) SetDevMenusActive(true);

            _musicVolumeSlider.value = _audioManager.MusicVolume;
            _SFXVolumeSlider.value = _audioManager.SFXVolume;

            // Each listener is added before isOn is assigned. In Unity, setting isOn invokes
            // onValueChanged when the value actually changes, so the stored preference is passed
            // back to the push notification manager.
            _FreeDeliveryReadyToggle.onValueChanged.AddListener(_pushNotificationManager.ToggleFreeBasketNotifications);
            _FreeDeliveryReadyToggle.isOn = _pushNotificationManager.AllowFreeBasketNotifications;

            _DeliveryReadyToggle.onValueChanged.AddListener(_pushNotificationManager.ToggleBasketNotifications);
            _DeliveryReadyToggle.isOn = _pushNotificationManager.AllowBasketNotifications;

            _customersDoneToggle.onValueChanged.AddListener(_pushNotificationManager.ToggleCustomerNotifications);
            _customersDoneToggle.isOn = _pushNotificationManager.AllowCustomerNotifications;

            _highGraphicsModeToggle.onValueChanged.AddListener(ToggleGraphicsSetting);
            // PlayerPrefs.GetInt returns 0 for a missing key, so with no saved preference the high
            // graphics toggle shows as on.
            _highGraphicsModeToggle.isOn = (PlayerPrefs.GetInt("LowGraphicsMode") == 0) ? true : false;

        }

        /// <summary>
        /// The toggle stands for high graphics, so true stores LowGraphicsMode as 0 and false
        /// stores 1. Save writes the preference to disk at once rather than waiting for the
        /// application to quit.
        /// </summary>
        void ToggleGraphicsSetting(bool off)
        {
            PlayerPrefs.SetInt("LowGraphicsMode", off ? 0 : 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Plays the swoosh, then scales the window to OnScreenScale over 0.3 seconds with OutQuad
        /// easing. Yielding on WaitForCompletion lets the caller wait until the window is fully
        /// open.
        /// </summary>
        public override IEnumerator AnimateIn(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshIn);
            Tween tween = _window.transform.DOScale(new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), 0.3f).SetEase(Ease.OutQuad);
            yield return tween.WaitForCompletion();
        }

        /// <summary>
        /// Mirrors AnimateIn: it shrinks the window to OffScreenScale over 0.3 seconds with InQuad
        /// easing and returns only after the tween finishes.
        /// </summary>
        public override IEnumerator AnimateOut(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshOut);
            Tween tween = _window.transform.DOScale(new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), 0.3f).SetEase(Ease.InQuad);
            yield return tween.WaitForCompletion();
        }

        #region Event Callbacks
        
        /// <summary>
        /// Hide callback for the input blocker that Start creates.
        /// </summary>
        void InputBlockerHideHandler()
        {
            TriggerOnRequestCloseUI();
        }

        void RemoveBlockerAndRequestCloseUI()
        {
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
            TriggerOnRequestCloseUI();
        }

        /// <summary>
        /// Reads the slider's current value instead of taking it as a parameter, so it can be bound
        /// to a parameterless UI event.
        /// </summary>
        public void OnMusicValueChanged()
        {
            AdjustMusicSlider(_musicVolumeSlider.value);
        }

        public void OnSFXValueChanged()
        {
            AdjustSFXSlider(_SFXVolumeSlider.value);
        }

        /// <summary>
        /// The audio manager owns the volume. The slider only reflects it, and Setup seeds the
        /// slider's value from MusicVolume and SFXVolume.
        /// </summary>
        void AdjustMusicSlider(float newValue)
        {
            _audioManager.ChangeMusicVolume(newValue);
        }

        void AdjustSFXSlider(float newValue)
        {
            _audioManager.ChangeSFXVolume(newValue);
        }

        /// <summary>
        /// Runs the LogoutButton component's tap logic, then logs out of game loading and then of
        /// support, in that order.
        /// </summary>
        void HandleLogoutButton()
        {
            _logoutButton.GetComponent<LogoutButton>().OnTapLogout();
            _gameLoadManager.Logout();
            _supportManager.LogoutPlayer();
        }

        /// <summary>
        /// Does nothing when SaveLocally is set. On success the panel is refreshed first, so the
        /// register button hides and the linked user name appears before the success dialogue
        /// opens. When the Facebook account is already connected elsewhere,
        /// FacebookAccountAlreadyConnected handles it.
        /// </summary>
        public void OnRegisterButtonTapped()
        {
            if (!_globalSettings.SaveLocally) _loginManager.LoginGuestWithFacebook(() => {
                RefreshPanel();
                FacebookLoggedInSucessfully();
            }, FacebookAccountAlreadyConnected);
        }

        void OnHelpButtonTapped()
        {
            _supportManager.OpenFAQ();
        }

        /// <summary>
        /// Each of these handlers opens a fixed external page through Application.OpenURL.
        /// </summary>
        void OnFacebookButtonTapped()
        {
            Application.OpenURL("https://www.facebook.com/samplegamepage/");
        }

        void OnTwitterButtonTapped()
        {
            Application.OpenURL("https://www.twitter.com/samplegamepage");
        }

        void OnTOSButtonTapped()
        {
            Application.OpenURL("http://www.studio.example/termsofservice/");
        }

        void OnPrivacyButtonTapped()
        {
            Application.OpenURL("http://www.studio.example/privacypolicy/");
        }

        #endregion

        #region UI Messages

        /// <summary>
        /// Title and description both come from localisation keys, so the text follows the current
        /// language.
        /// </summary>
        public void FacebookLoggedInSucessfully()
        {
            _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("FACEBOOK_LOGIN_SUCCESSFUL_TITLE"),
                _localizationManager.GetString("FACEBOOK_LOGIN_SUCCESSFUL_DESC"), false);
        }

        /// <summary>
        /// Logs out of the Facebook session that matched an already linked account, refreshes the
        /// account section, and then raises the alert.
        /// </summary>
        public void FacebookAccountAlreadyConnected()
        {
            _facebookManager.Logout();
            RefreshPanel();

            _modalDialogueManager.CreateAlertDialogue(_localizationManager.GetString("FACEBOOK_LOGIN_FAILED_DUPLICATE_TITLE"),
                _localizationManager.GetString("FACEBOOK_LOGIN_FAILED_DUPLICATE_DESC"));
        }
        #endregion

        #region

        /// <summary>
        /// Rebuilds the account section from the player account manager. The register button is
        /// visible only while the account is not linked to Facebook, and the name shows either the
        /// user name or the localised guest title.
        /// </summary>
        public override void RefreshPanel()
        {
            _userIDText.text = _playerAccountManager.AccountID;
            _registerButton.SetActive(!_playerAccountManager.IsAccountLinkedToFacebook);
            if (_playerAccountManager.IsAccountLinkedToFacebook)
                _nameText.text = _playerAccountManager.UserName;
            else
                _localizedNameText.SetKeyAndUpdate(GUEST_LOCALISATION_KEY);

            // When account information exists, created_on and updated_on are read as seconds since
            // the Unix epoch, converted to local time and printed as month/day/two-digit year.
            // Year % 100 is not zero-padded, so a year ending in 05 prints as 5.
            if (_playerAccountManager.AccountInformation != null)
            {
                System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                // For example, a created_on of 86400 is one day after the epoch in UTC before
                // ToLocalTime shifts it to the device's time zone.
                System.DateTime userCreated = epoch.AddSeconds(_playerAccountManager.UserGameData.created_on).ToLocalTime();
                _startedText.text = string.Format("{0}/{1}/{2}", userCreated.Month, userCreated.Day, userCreated.Year % 100);

                System.DateTime userUpdated = epoch.AddSeconds(_playerAccountManager.UserGameData.updated_on).ToLocalTime();
                _updatedText.text = string.Format("{0}/{1}/{2}", userUpdated.Month, userUpdated.Day, userUpdated.Year % 100);
            }
            else
            {
                // Placeholder text in the same month/day/year form, used when there is no account
                // information.
                _startedText.text = "1/1/70";
                _updatedText.text = "1/1/70";
            }
        }
        #endregion
    }
}
