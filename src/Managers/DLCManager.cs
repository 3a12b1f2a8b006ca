/*
 * Downloads the DLC manifest and then every file it lists, saving each through DataManager and
 * checking its MD5 against the manifest. RetrieveManifestAndRequiredDLC clears the pending stack,
 * fetches the manifest and hands off to RetrieveRequiredDLC. That method builds a stack of files
 * to fetch, pops one at a time and calls itself again from each success callback until the stack
 * is empty. Failures are not retried here: they raise OnRetrieveManifestError or
 * OnRetrieveFileError carrying the completion action, and a listener decides whether to push the
 * item back and resume or to start over.
 */
using CatCafe.Data;
using CatCafe.Events;
using CatCafe.Injection;
using CatCafe.Instances;
using CI.HttpClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UPlatform;
using Zenject;

namespace CatCafe.Managers
{
    public class DLCManager
    {
        /// <summary>
        /// Asset name of the manifest, fetched relative to DLCEndPoint and saved under the same
        /// name before DataManager loads it.
        /// </summary>
        const string MANIFEST_ASSET_NAME = "_manifest.json";

        public event EventHandler<DLCRetrievalErrorEventArgs> OnRetrieveManifestError;
        public event EventHandler<DLCRetrievalErrorEventArgs> OnRetrieveFileError;

        /// <summary>
        /// Files still to download; null means no list has been built, and RetrieveRequiredDLC
        /// rebuilds it from the manifest on its next call.
        /// </summary>
        Stack<ManifestItemData> _requiredDLC;
        /// <summary>
        /// Assigned only by the WWW-based DoRetrieveFile, so progress and IsDownloading read only
        /// that request.
        /// </summary>
        WWW _currentDLCDownload;
        Coroutine _retrievingManifest;
        Coroutine _retrievingDLCFile;

        DataManager _dataManager;
        CoroutineContainer _coroutineContainer;
        PlatformSettingsManager _platformSettingsManager;
        PlatformServer<WorldInstance, CatCafePublicData> _platformServer;


        public string DLCEndPoint
        {
            get
            {
                return _platformSettingsManager.GetDLCEndPoint();
            }
        }

        /// <summary>
        /// The [BUILD_TARGET] markers are returned as literal text for the caller to replace.
        /// </summary>
        public string DLCAssetBundlesUrl
        {
            get
            {
                return DLCEndPoint + "/AssetBundles/[BUILD_TARGET]/[BUILD_TARGET]";
            }
        }

        /// <summary>
        /// Reports 0 when no WWW request is tracked; any exception from reading progress is logged
        /// and also reported as 0.
        /// </summary>
        public float GetDLCProgress
        {
            get
            {
                try
                {
                    return _currentDLCDownload != null ? _currentDLCDownload.progress : 0f;
                }
                catch(Exception e)
                {
                    Debug.Log("Silly null ref exception despite checking for null.");
                    Debug.Log(e);

                    return 0f;
                }
            }
        }

        public bool IsDownloading
        {
            get { return _currentDLCDownload != null && !_currentDLCDownload.isDone; }
        }

        public int TotalFilesToDownload { get; private set; }
        /// <summary>
        /// Counts files already popped from the stack. Example: 5 files listed, and popping the
        /// first leaves Remaining 4, so the index reads 1 while that first file downloads.
        /// </summary>
        public int CurrentDLCIndex
        {
            get
            {
                return TotalFilesToDownload - Remaining;
            }
        }

        /// <summary>
        /// True only while the tracked coroutine reference is set; StopDLCDownload clears it.
        /// </summary>
        public bool IsDownloadingRequiredDLC { get { return _retrievingDLCFile != null; } }

        public int Remaining
        {
            get
            {
                if (_requiredDLC == null)
                {
                    return 0;
                }
                else
                {
                    return _requiredDLC.Count;
                }
            }
        }

        /// <summary>
        /// Zenject method injection; it must run before any other member is used, since every path
        /// reads these fields.
        /// </summary>
        [Inject]
        void Initialize(DataManager dataManager, CoroutineContainer coroutineContainer, PlatformSettingsManager platformSettingsManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer)
        {
            _dataManager = dataManager;
            _coroutineContainer = coroutineContainer;
            _platformSettingsManager = platformSettingsManager;
            _platformServer = platformServer;
        }

        /// <summary>
        /// Starts a fresh pass. forceAll true downloads every manifest file, while false downloads
        /// only files whose local MD5 differs from the manifest.
        /// </summary>
        public void RetrieveManifestAndRequiredDLC(bool forceAll, Action onDLCAllDownloaded)
        {
            // Clearing the stack forces RetrieveRequiredDLC to rebuild the file list from the
            // newly loaded manifest rather than resume an old pass.
            _requiredDLC = null;

            StopDLCDownload();
            
            // When offline, only the manifest already on disk is loaded and completion is
            // signalled without downloading or checking any file.
            if (!_platformServer.IsOnline())
            {
                // If the PS can be contacted and confirms we're offline then we proceed with the load using data that is already loaded into memory
                // Attempting to download DLC files will inevitably fail as there is no internet
                _dataManager.LoadDLCManifest();
                onDLCAllDownloaded();
                return;
            }

            // The manifest is saved to disk first and then parsed by LoadDLCManifest; a parse
            // failure is reported through the same event as a download failure.
            DoRetrieveFileSSL(
                MANIFEST_ASSET_NAME,
                () => {
                    bool isManifestLoaded = _dataManager.LoadDLCManifest();
                    if (!isManifestLoaded)
                    {
                        StopDLCDownload();

                        // The item is null to mark a manifest failure, and onDLCAllDownloaded
                        // travels along so the listener can restart with the same completion.
                        if (OnRetrieveManifestError != null) { OnRetrieveManifestError(this, new DLCRetrievalErrorEventArgs(null, onDLCAllDownloaded)); }
                    }
                    else
                    {
                        HandleManifestDownloaded(forceAll, onDLCAllDownloaded);
                    }

                },
                () => {
                    if (OnRetrieveManifestError != null) { OnRetrieveManifestError(this, new DLCRetrievalErrorEventArgs(null, onDLCAllDownloaded)); }
                });
        }

        void HandleManifestDownloaded(bool forceAll, Action onDLCAllDownloaded)
        {
            RetrieveRequiredDLC(forceAll, onDLCAllDownloaded);
        }

        /// <summary>
        /// Stops whichever tracked coroutines exist and nulls their references, so later
        /// IsDownloadingRequiredDLC checks read false.
        /// </summary>
        void StopDLCDownload()
        {
            if (_retrievingManifest != null)
            {
                _coroutineContainer.StopCoroutine(_retrievingManifest);
                _retrievingManifest = null;
            }

            if (_retrievingDLCFile != null)
            {
                _coroutineContainer.StopCoroutine(_retrievingDLCFile);
                _retrievingDLCFile = null;
            }
        }

        /// <summary>
        /// Null or empty input gives an empty string, which never equals a non-empty manifest hash,
        /// so such a file counts as changed.
        /// </summary>
        string CalculateMD5(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }

            // step 1, calculate MD5 hash from input
            byte[] inputBytes = Encoding.UTF8.GetBytes(data);

            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(inputBytes);

                // 16 hash bytes become "0A-1B-..." from BitConverter, then 32 lowercase hex
                // characters once dashes are removed, so manifest hashes must use that form to
                // match.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Hashes the decrypted file contents that DataManager returns, not the raw bytes on disk.
        /// </summary>
        string CalculateLocalFileMD5(string filename)
        {
            string fileContents = _dataManager.LoadAndDecryptRawFromFile(filename);
            string md5 = CalculateMD5(fileContents);
            return md5;
        }

        bool DoesFileMD5Match(string filename, string expectedMD5)
        {
            return CalculateLocalFileMD5(filename) == expectedMD5;
        }

        bool RequiresDownload(string filename, string manifestMD5)
        {
            var calculatedMD5 = CalculateLocalFileMD5(filename);

            var shouldDownload = calculatedMD5 == null || calculatedMD5 != manifestMD5;

            if (shouldDownload)
                Debug.LogFormat("{0} asset missing locally OR MD5 differs from manifest MD5 - requires download", filename);

            return shouldDownload;
        }

        IEnumerable<ManifestItemData> GetTotalAssetListFromManifest()
        {
            return _dataManager.DLCManifestItems.Items;
        }

        IEnumerable<ManifestItemData> GetRequiredAssetListFromManifest()
        {
            // Lazy filter: each listed file is read and hashed only when the Stack constructor
            // enumerates this sequence.
            return _dataManager.DLCManifestItems.Items.Where(i => RequiresDownload(i.file, i.md5));
        }

        /// <summary>
        /// Pushes onto the current stack, so it needs a pass in progress; the pushed item is popped
        /// next, and Remaining grows by one.
        /// </summary>
        public void AddFileToRetrievalStack(ManifestItemData item)
        {
            _requiredDLC.Push(item);
        }

        /// <summary>
        /// Each file's success callback calls this method again, so the downloads run one after
        /// another. forceAll only matters when the stack is null and must be rebuilt.
        /// </summary>
        public void RetrieveRequiredDLC(bool forceAll, Action onDLCAllDownloaded)
        {
            if (_requiredDLC == null)
            {
                var assetList = forceAll ? GetTotalAssetListFromManifest() : GetRequiredAssetListFromManifest();

                // The Stack constructor pushes in enumeration order, so the last manifest entry is
                // downloaded first.
                _requiredDLC = new Stack<ManifestItemData>(assetList);
                // Fixed when the list is built; items pushed back later raise Remaining but not
                // this total.
                TotalFilesToDownload = _requiredDLC.Count();
            }

            if (_requiredDLC.Count > 0)
            {
                var item = _requiredDLC.Pop();
                // The item leaves the stack before its download starts; on failure the listener
                // must push it back for it to be tried again.
                RetrieveFile(item, () => { RetrieveRequiredDLC(forceAll, onDLCAllDownloaded); }, onDLCAllDownloaded);
            }
            else
            {
                // Resetting to null before signalling completion means the next call builds a new
                // list instead of finding an empty stack.
                _requiredDLC = null;
                StopDLCDownload();

                if (onDLCAllDownloaded != null)
                    onDLCAllDownloaded();
            }
        }

        /// <summary>
        /// A file that saves but whose re-read MD5 differs from the manifest is treated as a
        /// failure and raises OnRetrieveFileError with that item.
        /// </summary>
        void RetrieveFile(ManifestItemData item, Action onRetrievalSuccess, Action onDLCAllDownloaded)
        {
            StopDLCDownload();

            DoRetrieveFileSSL(
                item.FullPath,
                () => {
                    if (!DoesFileMD5Match(item.file, item.md5))
                    {
                        if (OnRetrieveFileError != null)
                        {
                            OnRetrieveFileError(this, new DLCRetrievalErrorEventArgs(item, onDLCAllDownloaded));
                        }
                    }
                    else
                    {
                        onRetrievalSuccess();
                    }
                },
                () => {
                    if(OnRetrieveFileError != null)
                    {
                        OnRetrieveFileError(this, new DLCRetrievalErrorEventArgs(item, onDLCAllDownloaded));
                    }
                });
        }

        /// <summary>
        /// Coroutine variant using WWW; it tracks the request for progress reporting and saves the
        /// downloaded text on success.
        /// </summary>
        IEnumerator DoRetrieveFile(string assetName, Action onRetrievalSuccess, Action onRetrievalError)
        {
            var dlcAssetDownloadFullPath = DLCEndPoint +  "/" + assetName;

            Debug.Log("Downloading " + assetName);

            using (WWW dlcDownload = new WWW(dlcAssetDownloadFullPath))
            {
                _currentDLCDownload = dlcDownload;

                yield return dlcDownload;

                // Unity sets error to a non-empty string on failure; only then is the error
                // callback taken and nothing is saved.
                if (!string.IsNullOrEmpty(dlcDownload.error))
                {
                    Debug.Log(assetName + " downloaded with error: " + dlcDownload.error);
                    onRetrievalError();
                }
                else
                {
                    bool saveSuccessful = _dataManager.SaveDLCToFile(assetName, dlcDownload.text);
                    if (!saveSuccessful)
                    {
                        onRetrievalError();
                    }
                    else
                    {
                        onRetrievalSuccess();
                    }
                }
            }
        }

        /// <summary>
        /// Callback variant using HttpClient: a non-success status or a failed save calls
        /// onRetrievalError, otherwise onRetrievalSuccess runs after the data is on disk.
        /// </summary>
        void DoRetrieveFileSSL(string assetName, Action onRetrievalSuccess, Action onRetrievalError)
        {
            // Example: asset name "_manifest.json" is requested from DLCEndPoint +
            // "/_manifest.json" and saved under that same asset name.
            var dlcAssetDownloadFullPath = DLCEndPoint + "/" + assetName;

            HttpClient client = new HttpClient();

            Uri uri = new Uri(dlcAssetDownloadFullPath);

            client.GetString(uri, (r) =>
            {
                if (!r.IsSuccessStatusCode)
                {
                    onRetrievalError();
                    return;
                }

                bool saveSuccessful = _dataManager.SaveDLCToFile(assetName, r.Data);
                if (!saveSuccessful)
                {
                    onRetrievalError();
                    return;
                }

                onRetrievalSuccess();
            });
        }
    } 
}
