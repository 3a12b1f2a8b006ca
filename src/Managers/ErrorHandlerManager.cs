/*
 * Watches Unity's log for errors and exceptions and stores each one in a persisted ErrorInstance.
 * For each, it shows an alert whose answer restarts the game and sends an ErrorLog with world
 * state, console output and device details to the platform server. Log callbacks from worker
 * threads are queued and replayed in Update on the main thread, whose id OnEnable records. It also
 * lets stored errors be browsed through a wrapping index, and shows alerts that RemoteErrorHandler
 * raises.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using Zenject;
using CatCafe.Injection;
using CatCafe.UI;
using CatCafe.Events;
using UnityEngine.SceneManagement;
using CatCafe.Instances;
using CatCafe.Data;
using UPlatform;

namespace CatCafe.Managers
{
    public class ErrorHandlerManager : MonoBehaviour
    {
        private ModalDialogueManager _modalManager;
        private GlobalSettings _globalSettings;
        private WorldManager _worldManager;
        private PersistenceManager _persistenceManager;
        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
        private LogHandlerManager _logHandlerManager;
        private RemoteErrorHandler _remoteErrorHandler;
        private DeviceManager _deviceManager;
        private LocalizationManager _localizationManager;

        /// <summary>
        /// OnEnable sets this to OnErrorHandle, and each error alert passes it as the dismiss
        /// callback.
        /// </summary>
        public OnDialogueDismissedHandler OnErrorHasOccured;
        /// <summary>
        /// Created lazily by SaveState or LoadState. Initialise calls LoadState, so it exists after
        /// injection, and the display methods read it without a null check.
        /// </summary>
        ErrorInstance _errorInstance;
        /// <summary>
        /// Concurrent because the threaded log callback can enqueue from any thread while Update
        /// dequeues on the main thread.
        /// </summary>
        private readonly ConcurrentQueue<System.Action> _pendingLogs = new ConcurrentQueue<System.Action>();
        private int _mainThreadId;

        [Inject]
        private void Initialise(ModalDialogueManager modalManager, GlobalSettings globalSettings, WorldManager worldManager, PersistenceManager persistenceManager, 
            PlatformServer<WorldInstance, CatCafePublicData> platformServer, LogHandlerManager logHandlerManager, RemoteErrorHandler remoteErrorHandler,
            DeviceManager deviceManager, LocalizationManager localizationManager)
        {
            _modalManager = modalManager;
            _globalSettings = globalSettings;
            _worldManager = worldManager;
            _persistenceManager = persistenceManager;
            _platformServer = platformServer;
            _logHandlerManager = logHandlerManager;
            _remoteErrorHandler = remoteErrorHandler;
            _deviceManager = deviceManager;
            _localizationManager = localizationManager;

            // Removed again in OnDestroy.
            _remoteErrorHandler.OnErrorWithAction += _remoteErrorHandler_OnErrorWithAction;

            // Load last known errors on launch.
            LoadState();

            // -1 means no error is selected, so the first DisplayError(true) shows index 0.
            errorToDisplayCount = -1;
        }

        private void _remoteErrorHandler_OnErrorWithAction(object sender, RemoteErrorWithActionEventArgs e)
        {
            // The dialogue result is ignored, and the remote handler's action, when it has one,
            // runs on either answer.
            _modalManager.CreateAlertDialogue(e.ErrorTitle, e.ErrorDescription, (accepted) => {e.OnHandledAction?.Invoke(); });
        }

        private void OnDestroy()
        {
            _remoteErrorHandler.OnErrorWithAction -= _remoteErrorHandler_OnErrorWithAction;
        }

        public bool SaveState()
        {
            if(_errorInstance == null)
            {
                InitialiseState();
            }

            return _errorInstance.SaveState();
        }

        public bool LoadState()
        {
            if(_errorInstance == null)
            {
                InitialiseState();
            }

            return _errorInstance.LoadState();
        }

        /// <summary>
        /// Replaces the instance, which drops any errors held in memory.
        /// </summary>
        public void InitialiseState()
        {
            _errorInstance = new ErrorInstance();
        }


        public void DisplayLatestError()
        {
            ErrorHolder errorHolder = _errorInstance.GetLatestError();

            if(errorHolder != null)
            {
                _modalManager.CreateNotificationDialogue("Error Log", errorHolder.Condition + ": trace: " + errorHolder.StackTrace, false);
            }
            else
            {
                _modalManager.CreateNotificationDialogue("Error Log", "No error data available", false);
            }
        }

        /// <summary>
        /// Wraps in both directions. With 3 errors: from -1, next gives 0; from 0, previous gives
        /// -1, which becomes 2; from 2, next gives 3, which becomes 0. With no errors the index
        /// ends at 0 or -1, and a null from GetErrorForIndex shows the no-data message.
        /// </summary>
        int errorToDisplayCount = -1;
        public void DisplayError(bool next)
        {
            if (next)
            {
                errorToDisplayCount++;
            }
            else
            {
                errorToDisplayCount--;
            }

            if(errorToDisplayCount < 0)
            {
                errorToDisplayCount = _errorInstance.Errors.Count - 1;
            }

            if(errorToDisplayCount == _errorInstance.Errors.Count)
            {
                errorToDisplayCount = 0;
            }

            ErrorHolder errorHolder = _errorInstance.GetErrorForIndex(errorToDisplayCount);

            if (errorHolder != null)
            {
                // OnDisplayedErrors resets the index when this dialogue is declined.
                _modalManager.CreateErrorViewerDialogue(string.Format("Error Log: {0}", errorToDisplayCount), errorHolder.Condition + ": trace: " + errorHolder.StackTrace, true, OnDisplayedErrors);
            }
            else
            {
                _modalManager.CreateErrorViewerDialogue("Error Log", "No error data available", true);
            }
        }

        /// <summary>
        /// Unity calls OnEnable on the main thread, which makes this the id HandleLogCallback
        /// compares against.
        /// </summary>
        private void OnEnable()
        {   
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // Removing before adding keeps a repeated enable from registering the handler twice.
            Application.logMessageReceivedThreaded -= HandleLogCallback;
            Application.logMessageReceivedThreaded += HandleLogCallback;

            // Plain assignment replaces any handlers already attached to this delegate.
            OnErrorHasOccured = OnErrorHandle;
        }

        /// <summary>
        /// Replays callbacks queued from other threads, in arrival order, once per frame on the
        /// main thread.
        /// </summary>
        private void Update()
        {
            System.Action pending;
            while (_pendingLogs.TryDequeue(out pending))
            {
                pending();
            }
        }

        /// <summary>
        /// Runs on any answer to the error alert. It sets the "ErrorOccured" PlayerPrefs flag,
        /// destroys the Zenject project context, unhooks the log handler and reloads scene 0.
        /// </summary>
        public void OnErrorHandle(bool accepted)
        {
            PlayerPrefs.SetInt("ErrorOccured", 1);
            Destroy(ProjectContext.Instance.gameObject);
            Application.logMessageReceivedThreaded -= HandleLogCallback;
            SceneManager.LoadScene(0);
        }

        public void OnDisplayedErrors(bool accepted)
        {
            if(!accepted)
            {
                errorToDisplayCount = -1;
            }
        }

        /// <summary>
        /// Registered with logMessageReceivedThreaded; calls from other threads are queued and
        /// handled on the main thread in Update.
        /// </summary>
        void HandleLogCallback(string condition, string stackTrace, LogType type)
        {
            // The replayed call runs in Update on the main thread, so it passes this check and
            // does the real handling.
            if (Thread.CurrentThread.ManagedThreadId != _mainThreadId)
            {
                _pendingLogs.Enqueue(() => HandleLogCallback(condition, stackTrace, type));
                return;
            }

            string errorMessage = "";

            // Shows the raw log text only when detailed errors are on; otherwise it shows the
            // localized ERROR_DESC text.
            if (_globalSettings.ShowDetailedErrors)
            {
                errorMessage = condition;
            }
            else
            {
                errorMessage = _localizationManager.GetString("ERROR_DESC");
            }

            switch (type)
            {
                case LogType.Error:
                    // This exact profiler message is dropped entirely. The return skips recording,
                    // the alert and the report.
                    if (condition == "Non matching Profiler.EndSample (BeginSample and EndSample count must match): ProfileBlock.Dispose()")
                    {
                        return;
                    }
                    // Debug.LogFormat logs at LogType.Log, so the echo comes back through
                    // HandleLogCallback as a plain log, which both switches ignore. This avoids a
                    // loop.
                    Debug.LogFormat("ERROR: {0}\nStack:{1}", condition, stackTrace);
                    break;
                case LogType.Exception:
                    Debug.LogFormat("EXCEPTION: {0}\nStack:{1}", condition, stackTrace);
                    break;
                default:
                    break;
            }

            // Only Error and Exception are recorded; Assert, Warning and Log messages pass through
            // without effect.
            switch (type)
            {
                case LogType.Error:
                case LogType.Exception:
                    ErrorHolder errorHolder = new ErrorHolder(stackTrace, condition, type);

                    _errorInstance.AddErrorLog(errorHolder);
                    // Moves the browse index to the error just added.
                    errorToDisplayCount = _errorInstance.Errors.Count - 1;
                    // Saved before the alert, so the record survives the scene reload that the
                    // alert's callback triggers.
                    SaveState();
                    _modalManager.CreateAlertDialogue(_localizationManager.GetString("ERROR_TITLE"), errorMessage, OnErrorHasOccured);

                    // Cleared for every recorded error, before the report is sent.
                    _persistenceManager.DataValid = false;
                    // userdata is the whole WorldInstance serialised with JsonUtility, which
                    // includes only the fields Unity can serialise.
                    ErrorLog errorLog = new ErrorLog
                    {
                        msg = condition,
                        trace = stackTrace,
                        android = _platformServer.IsAndroid(),
                        userdata = JsonUtility.ToJson(_worldManager.WorldInstance),
                        console = _logHandlerManager.GetLogs(),
                        build = _deviceManager.GetVersion(),
                        model = _deviceManager.GetDeviceModel()
                    };
                    _platformServer.LogError(errorLog);
                    break;
                default:
                    break;
            }
        }
    }
}
