/*
 * Bridges the game to a rewarded-video AdvertisingManager, which it creates with itself as the
 * callback target. Requests are throttled by a flag and a 10-second timeout, and the availability
 * callbacks clear the flag and set IsVideoAvailable. Start pauses the game and finish resumes it;
 * finish then maps its message to a VideoResult with a payout flag and raises OnFinish with the
 * current tag. App ID and token pick the iOS value first, then the Amazon one, and otherwise
 * Android.
 */
using System;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using RunawayIntegrations.Advertising;
using UPlatform;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class VideoPlayer : RewardedVideoPlayer
    {
        #region hacked support
        /// <summary>
        /// Seconds of pause after which an aborted video still gets the payout flag.
        /// </summary>
        private const int FYBER_PAYOUT_HACK_MIN_DURATION = 10;
        #endregion
        /// <summary>
        /// Set by RequestVideo and cleared by either availability callback; it blocks new requests
        /// only for the timeout below.
        /// </summary>
        private bool _isVideoRequestInProgress = false;
        private TimeSpan _videoRequestTimeout = TimeSpan.FromSeconds(10);
        private AdvertisingManager _advertisingManager;
        private PlayerAccountManager _playerAccountManager;
        private DeviceManager _deviceManager;
        private GamePauseManager _gamePauseManager;
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;

        private const string FYBER_ANDROID_APP_ID = "YOUR_FYBER_ANDROID_APP_ID";
        private const string FYBER_AMAZON_APP_ID = "YOUR_FYBER_AMAZON_APP_ID";
        private const string FYBER_IOS_APP_ID = "YOUR_FYBER_IOS_APP_ID";
        
        private const string FYBER_ANDROID_SECURITY_TOKEN = "YOUR_FYBER_ANDROID_SECURITY_TOKEN";
        private const string FYBER_AMAZON_SECURITY_TOKEN = "YOUR_FYBER_AMAZON_SECURITY_TOKEN";
        private const string FYBER_IOS_SECURITY_TOKEN = "YOUR_FYBER_IOS_SECURITY_TOKEN";


        private DateTime _videoRequestStart;

        public string AppId
        {
            get
            {
                if (_deviceManager.IsiOS())
                    return FYBER_IOS_APP_ID;
                            else if (_platformServer.IsAmazon())
                                return FYBER_AMAZON_APP_ID;
                
                return FYBER_ANDROID_APP_ID;
            }
        }

        public string SecurityToken
        {
            get
            {
                if (_deviceManager.IsiOS())
                    return FYBER_IOS_SECURITY_TOKEN;
                else if (_platformServer.IsAmazon())
                    return FYBER_AMAZON_SECURITY_TOKEN;
                
                return FYBER_ANDROID_SECURITY_TOKEN;
            }
        }

        /// <summary>
        /// Null when no account information is loaded.
        /// </summary>
        public string UserId
        {
            get
            {
                if (_playerAccountManager.AccountInformation != null)
                    return _playerAccountManager.AccountInformation.UserID;
                else
                    return null;
            }
        }

        public bool IsWatchingVideo { get; private set; }

        public bool IsVideoAvailable { get; private set; }

        /// <summary>
        /// Set by ShowVideo(tag) and cleared after each finish, so the untagged ShowVideo keeps any
        /// tag still pending.
        /// </summary>
        public string CurrentTag { get; private set; }

        public event EventHandler OnAvailable;
        public event EventHandler OnUnavailable;
        public event EventHandler OnStart;
        public event EventHandler<VideoEventArgs> OnFinish;

        [Inject]
        private void Initialize(PlayerAccountManager playerAccountManager, DeviceManager deviceManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer, GamePauseManager gamePauseManager)
        {
            _playerAccountManager = playerAccountManager;
            _deviceManager = deviceManager;
            _gamePauseManager = gamePauseManager;
            _platformServer = platformServer;
            _advertisingManager = new AdvertisingManager(this);
        }

        public void ShowVideo()
        {
            Debug.Log("Video show");
            _advertisingManager.ShowVideo();
        }

        public void ShowVideo(string tag)
        {
            CurrentTag = tag;
            ShowVideo();
        }

        public void RequestVideo()
        {
            // A request at 0 s followed by one at 4 s is ignored, while one at 11 s goes ahead
            // even if no callback has arrived.
            if (_isVideoRequestInProgress && DateTime.Now - _videoRequestStart < _videoRequestTimeout)
                return;

            _isVideoRequestInProgress = true;
            _videoRequestStart = DateTime.Now;
            // When a video is already available the flag is still set but nothing is requested, so
            // the flag stays set until a callback or the timeout.
            if (!IsVideoAvailable)
            {
                _advertisingManager.RequestVideo();
            }
        }

        public void ShowIntegrationAnalysisResults()
        {
            _advertisingManager.ShowIntegrationAnalysisResults();
        }

        #region RewardedVideoPlayer implementation

        /// <summary>
        /// Explicit interface implementations, reachable only through a RewardedVideoPlayer
        /// reference.
        /// </summary>
        void RewardedVideoPlayer.OnVideoAvailable()
        {
            Debug.Log("Video available");
            _isVideoRequestInProgress = false;
            IsVideoAvailable = true;
            // An event is null when nobody has subscribed, hence the checks.
            if (OnAvailable != null)
            {
                OnAvailable(this, EventArgs.Empty);
            }
        }

        void RewardedVideoPlayer.OnVideoUnavailable()
        {
            Debug.Log("Video unavailable");
            _isVideoRequestInProgress = false;
            IsVideoAvailable = false;
            if (OnUnavailable != null)
            {
                OnUnavailable(this, EventArgs.Empty);
            }
        }

        void RewardedVideoPlayer.OnVideoFinish(string msg)
        {
           Debug.Log($"Video finished with message: {msg}");
            // PauseDuration is read below, after the resume has been triggered.
            _gamePauseManager.TriggerOnGameResumed();
            IsWatchingVideo = false;
            IsVideoAvailable = false;

            VideoResult result;
            bool hackedPayout = false;
            // CLOSE_FINISHED gives Completed with payout. CLOSE_ABORTED gives Interrupted, with
            // payout only if the pause lasted 10 s or more, so 12 s pays and 8 s does not. ERROR
            // and any other message give Error without payout.
            switch (msg)
            {
                case "CLOSE_FINISHED":
                    result = VideoResult.Completed;
                    hackedPayout = true;
                    break;
                case "CLOSE_ABORTED":
                    result = VideoResult.Interrupted;

                    #region hack check
                    if (_gamePauseManager.PauseDuration >= TimeSpan.FromSeconds(FYBER_PAYOUT_HACK_MIN_DURATION))
                        hackedPayout = true;
                    #endregion

                    break;
                case "ERROR":
                    result = VideoResult.Error;
                    break;
                default:
                    result = VideoResult.Error;
                    break;
            }

            if (OnFinish != null)
            {
                // Null or empty tags use the untagged event arguments.
                if (!String.IsNullOrEmpty(CurrentTag))
                {
                    OnFinish(this, new VideoEventArgs(result, CurrentTag, hackedPayout));
                }
                else
                {
                    OnFinish(this, new VideoEventArgs(result, hackedPayout));
                }
            }
            // Cleared even when there is no subscriber, so the next video starts untagged.
            CurrentTag = "";
        }

        void RewardedVideoPlayer.OnVideoStart()
        {
           Debug.Log("Video started");
            // This pause pairs with the resume in OnVideoFinish.
            _gamePauseManager.TriggerOnGamePaused();
            IsWatchingVideo = true;
            if (OnStart != null)
            {
                OnStart(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
