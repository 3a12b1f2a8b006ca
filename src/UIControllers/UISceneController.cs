/*
 * Base class for menus that live in their own scene. ShowMenu loads the scene additively, finds
 * its UIBehaviour and animates it in, and HideMenu animates it out and unloads the scene, each as
 * a task started through UnityTaskManager. IsShowing flips and OnShown or OnHidden fire as soon as
 * the task starts. IsAnimating stays true until the task ends and blocks further show, hide and
 * toggle calls. Subclasses set SceneName and may register the back button.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using Zenject;
using CatCafe.Managers;
using CatCafe.UI;

namespace CatCafe.UIControllers
{
	/// <summary>
	/// <para>This controller controls loading up a new scene and overlaying it onto a currently loaded scene.</para>
	/// </summary>
	public abstract class UISceneController
	{
		public event EventHandler OnShown;
		public event EventHandler OnHidden;
		
		private UIManager _uiManager;
		public string SceneName { get; protected set; }
		public UIBehaviour UIBehaviour { get; protected set; }
		
		public bool IsShowing { get; protected set; }
		public bool IsAnimating { get; protected set; }
		
		[Inject] void Initialize(UIManager uiManager)
		{
			_uiManager = uiManager;
		}
		
		protected void InitialiseBackButton(BackButtonManager backButtonManager, string menuName, int priority = 100)
		{
			backButtonManager.AddBackButtonAction(menuName, HandleOnBackButton, priority);
		}

		/// <summary>
		/// Reports the press as handled whenever the menu is showing, even if HideMenu then ignores
		/// the call because an animation is running.
		/// </summary>
		protected virtual bool HandleOnBackButton()
		{
			if (IsShowing)
			{	
				HideMenu();
				return true;
			}
			return false;
		}

		
		/// <summary>
		/// Loads, animates in and shows the UIBehaviour.
		/// </summary>
		public virtual void ShowMenu(Action onFinishedLoadingCallback = null)
		{
			// Calls made while a load or unload is running are ignored, not queued.
			if (!IsShowing && !IsAnimating)
			{
				//Set this straight away to avoid race conditions
				IsAnimating = true;

				//Trigger loading in it's own cooperative thread
				UnityTaskManager.Task.Create(LoadSceneAsyncAndAnimateIn(onFinishedLoadingCallback), true);
				// Set before loading finishes, so during the load IsShowing is true while
				// UIBehaviour may still be null.
				IsShowing = true;

				if (OnShown != null) 
				{
					OnShown(this, new EventArgs());
				}
			}
		}
		
		/// <summary>
		/// Animates out, hides and unloads the UIBehaviour.
		/// </summary>
		public virtual void HideMenu(Action onFinishedUnloadingCallback = null)
		{
			if (IsShowing && !IsAnimating)
			{
				//Set this straight away to avoid race conditions
				IsAnimating = true;

				//Trigger unloading in it's own cooperative thread
				UIBehaviour.CleanUpBeforeCloseUI();
				UnityTaskManager.Task.Create(AnimateOutAndUnloadSceneAsync(onFinishedUnloadingCallback), true);
				// Cleared at once, so ToggleMenu and the back button treat the menu as hidden
				// while it animates out.
				IsShowing = false;
				
				if (OnHidden != null) 
				{
					OnHidden(this, new EventArgs());
				}
			}
		}
		

		/// <summary>
		/// Toggles the menu.
		/// </summary>
		public virtual void ToggleMenu()
		{
			if (!IsAnimating)
			{
				if (IsShowing)
				{
					HideMenu();
				} else {
					ShowMenu();
				}
			}
		}
		
		private void HandleOnRequestCloseUI()
		{
			HideMenu();
		}
		
		protected IEnumerator LoadSceneAsyncAndAnimateIn(Action onFinishedLoadingCallback)
		{
			// Yielding the nested enumerators runs them to completion in order. The callback fires
			// after loading but before AnimateIn, and IsAnimating is released only after the
			// animation ends.
			yield return LoadUISceneAsync(onFinishedLoadingCallback);
			yield return UIBehaviour.AnimateIn(null);
			IsAnimating = false;
		}
		
		protected IEnumerator AnimateOutAndUnloadSceneAsync(Action onFinishedUnloadingCallback)
		{
			if (UIBehaviour != null)
			{
				yield return UIBehaviour.AnimateOut(null);
			}
			
			yield return UnloadUISceneAsync(onFinishedUnloadingCallback);
			IsAnimating = false;
		}
		
		protected virtual IEnumerator LoadUISceneAsync(Action onFinishedLoadingCallback)
		{
			yield return SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);
			UIBehaviour = FindUIBehaviourInScene(SceneName);
			// Subscribes so that a close request raised by the UI itself routes to HideMenu.
			UIBehaviour.OnRequestCloseUI += new UIBehaviour.OnRequestCloseUIHandler(HandleOnRequestCloseUI);
			
			if (onFinishedLoadingCallback != null)
			{
				onFinishedLoadingCallback();
			}
		}
		
		protected virtual IEnumerator UnloadUISceneAsync(Action onFinishedUnloadingCallback)
		{
			// Unloads only a loaded scene, so the reference is still cleared and the callback
			// still runs when the scene is already gone.
			if (SceneManager.GetSceneByName(SceneName).isLoaded)
			{
				yield return SceneManager.UnloadSceneAsync(SceneName);
			}
			
			UIBehaviour = null;
			
			if (onFinishedUnloadingCallback != null)
			{
				onFinishedUnloadingCallback();
			}
		}
		
		private UIBehaviour FindUIBehaviourInScene(string sceneName)
		{
			var scene = SceneManager.GetSceneByName(sceneName);
			// Returns the first UIBehaviour found on active objects under the root objects, taken
			// in order. If none is found, it logs a warning and returns null.
			foreach(var root in scene.GetRootGameObjects())
			{
				var uiBehaviour = root.GetComponentInChildren<UIBehaviour>();
				
				if (uiBehaviour != null)
				{
					return uiBehaviour;
				}
			}
			
			Debug.LogWarning("Could not find UIBehaviour in scene " + sceneName);
			return null;
		}
	}
}
