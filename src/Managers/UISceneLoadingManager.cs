using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CatCafe.Managers
{
    /// <summary>
    /// Loads interface scenes additively by enum name and tracks which ones are loaded.
    /// </summary>
    public class UISceneLoadingManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so the list is shared by every instance and survives this object being
        /// destroyed.
        /// </summary>
        static IList<UIScene> _loadedUIScenes = new List<UIScene>();

        /// <summary>
        /// Kicks off an async scene load operation and calls back with the loaded status flag.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="onLoadCallback"></param>
        public void LoadUIAsync(UIScene ui, System.Action<bool> onLoadCallback)
        {
            // The coroutine runs on this component, so disabling or destroying it stops the load
            // before the callback runs.
            StartCoroutine(LoadUICoroutine(ui, onLoadCallback));
        }

        /// <summary>
        /// IEnumerator for asynchronously loading a scene.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="onLoadCallback"></param>
        /// <returns></returns>
        IEnumerator LoadUICoroutine(UIScene ui, System.Action<bool> onLoadCallback)
        {
            // Always true; the callback never reports failure.
            bool success = true;
			
            // The enum name must match a scene in the build, because the name is passed as
            // written.
            yield return SceneManager.LoadSceneAsync(ui.ToString(), LoadSceneMode.Additive);
            // Added after the load finishes, so IsUILoaded is false while a load is in progress;
            // loading the same scene twice adds it twice.
            _loadedUIScenes.Add(ui);

            onLoadCallback?.Invoke(success);
        }
		

		/// <summary>
		/// Returns if a UI Scene has been loaded already
		/// </summary>
		/// <param name="ui"></param>
		/// <returns></returns>
		public bool IsUILoaded(UIScene ui) {
			return _loadedUIScenes.Contains(ui);
		}

        /// <summary>
        /// Kickes off an async unload operation and calls back with the result.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="onUnloadCallback"></param>
        public void UnloadUIAsync(UIScene ui, System.Action<bool> onUnloadCallback)
        {
            StartCoroutine(UnloadUICoroutine(ui, onUnloadCallback));
        }

        /// <summary>
        /// Coroutine/iterator for unloading a scene asynchronously.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="onUnloadCallback"></param>
        /// <returns></returns>
        IEnumerator UnloadUICoroutine(UIScene ui, System.Action<bool> onUnloadCallback)
        {
            bool success = true;

            yield return SceneManager.UnloadSceneAsync(ui.ToString());
            // Remove takes out one entry only, so after a double load the scene still counts as
            // loaded.
            _loadedUIScenes.Remove(ui);

            onUnloadCallback?.Invoke(success);
        }
    }
}
