// Replacement for the maker's AssetBundleManager (Runaway.Extensions.Managers). A bundle is
// fetched with System.Net.Http from the asset-bundle URL it is given (the DLC endpoint's
// ".../AssetBundles/[BUILD_TARGET]/[BUILD_TARGET]"), or read from the local StreamingAssets folder.
// Bundles hold art only, which is not drawn headless: an asset from a bundle that is there comes
// back as a blank placeholder of its name (as Resources gives art), and when the source has no such
// bundle the answer is null ("nothing there"). Callbacks run on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;

namespace Runaway.Extensions.Managers
{
    public class AssetBundleManager
    {
        // The stand-in device is Android.
        const string BuildTarget = "Android";
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        string _bundlesUrl;
        string _bundlesFolder;
        readonly Dictionary<string, Task<bool>> _bundles = new Dictionary<string, Task<bool>>();

        public AssetBundleManager()
        {
        }

        /// <summary>assetBundlesUrl ends in the manifest bundle, as DLCManager.DLCAssetBundlesUrl; bundles sit beside it.</summary>
        public AssetBundleManager(string assetBundlesUrl)
        {
            string url = assetBundlesUrl.Replace("[BUILD_TARGET]", BuildTarget);
            _bundlesUrl = url.Substring(0, url.LastIndexOf('/') + 1);
        }

        /// <summary>Takes bundles from StreamingAssets/AssetBundles/&lt;target&gt; beside the program instead.</summary>
        public IEnumerator RegisterBundleManifestFromStreamingAssets(bool registerAll)
        {
            _bundlesFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "AssetBundles", BuildTarget);
            _bundlesUrl = null;
            _bundles.Clear();
            yield break;
        }

        public IEnumerator GetAssetFromBundleCoroutine<T>(string bundleName, string assetName, Action<T> onLoaded) where T : UnityEngine.Object
        {
            var bundle = LoadBundle(bundleName);
            while (!bundle.IsCompleted)
                yield return null;
            onLoaded?.Invoke(bundle.Result ? Placeholder<T>(assetName) : null);
        }

        public void GetAssetFromBundleAsync<T>(string bundleName, string assetName, Action<T> onLoaded) where T : UnityEngine.Object
        {
            WhenLoaded(bundleName, there => onLoaded?.Invoke(there ? Placeholder<T>(assetName) : null));
        }

        public void GetSpriteFromAtlasAsync(string bundleName, string atlasName, string spriteName, Action<Sprite> onLoaded)
        {
            WhenLoaded(bundleName, there => onLoaded?.Invoke(there ? Placeholder<SpriteAtlas>(atlasName).GetSprite(spriteName) : null));
        }

        public void UnloadAssetBundle(string bundleName)
        {
            _bundles.Remove(bundleName.ToLowerInvariant());
        }

        /// <summary>Whether the source holds the bundle; asked once until it is unloaded.</summary>
        Task<bool> LoadBundle(string bundleName)
        {
            string name = bundleName.ToLowerInvariant();
            if (!_bundles.TryGetValue(name, out var task))
            {
                if (_bundlesUrl != null)
                    task = Download(_bundlesUrl + name);
                else
                    task = Task.FromResult(_bundlesFolder != null && File.Exists(Path.Combine(_bundlesFolder, name)));
                _bundles[name] = task;
            }
            return task;
        }

        static async Task<bool> Download(string url)
        {
            try
            {
                using (var response = await s_Http.GetAsync(url).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return false;
                    return (await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)).Length > 0;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Debug.LogWarning("Asset bundle not fetched: " + url + " (" + e.Message + ")");
                return false;
            }
        }

        void WhenLoaded(string bundleName, Action<bool> then)
        {
            var bundle = LoadBundle(bundleName);
            Action check = null;
            check = () =>
            {
                if (!bundle.IsCompleted)
                    return;
                EngineStandIn.FrameTick -= check;
                then(bundle.Result);
            };
            EngineStandIn.FrameTick += check;
        }

        static T Placeholder<T>(string name) where T : UnityEngine.Object
        {
            var asset = (T)Engine.CreateBlank(typeof(T));
            asset.name = name;
            return asset;
        }
    }
}
