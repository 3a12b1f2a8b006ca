/*
 * Coordinates the menu bar: each registered button toggles either a UIMenuController or a
 * UISceneController, and every show path first runs DeselectAllButtons so other menus are hidden.
 * Opening and closing also drive the tutorial and soft-guidance overlays through HideWhileMenuUp
 * and switch the audio volume multiplier. Closing raises AllMenusClosed, while the
 * _openingAnotherMenu flag stops DeselectAllButtons from raising it during a show. The back button
 * closes the currently highlighted menu, and OpenShop and OpenCatDetail open particular menus from
 * outside the bar.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe.UI.CatInventory;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Zenject;
using TMPro;

namespace CatCafe.Managers
{
	public class MenuManager
	{
		#region Fields
		private UIControllers.SettingsUIController _settingsController;
		private AudioManager _audioManager;
		private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;
		private UIControllers.TutorialUIController _tutorialController;
        private HintsManager _hintManager;
        private UIControllers.ShopController _shopController;
        private UIControllers.CatInfoController _catInfoController;
        private Hub.HubUIController _hubUIController;

		/// <summary>
		/// Filled by AddButtonToManagedMenuBarButtons; DeselectAllButtons, OpenShop and
		/// OpenCatDetail only see buttons registered here.
		/// </summary>
		private List<MenuBarButtonDisplayBase> _managedMenuBarButtons = new List<MenuBarButtonDisplayBase>();

		/// <summary>
		/// True only while ShowMenu or ShowUIScene runs, so the DeselectAllButtons call inside them
		/// does not raise AllMenusClosed just before a menu opens.
		/// </summary>
		private bool _openingAnotherMenu;
		public bool allMenusClosed = true;

		private MenuBarButtonDisplayBase _currentlyOpenMenuBarButton;
		#endregion

		#region Events
		public delegate void OnAllMenusClosedHandler();
		public OnAllMenusClosedHandler AllMenusClosed;
		#endregion

		#region Unity Lifecycle
		[Inject]
		void Initialize(UIControllers.SettingsUIController settingsController, AudioManager audioManager,
			ItemSelectionScrollViewManager itemSelectionScrollViewManager, UIControllers.TutorialUIController tutorialController,
			HintsManager hintsManager, BackButtonManager backButtonManager, UIControllers.ShopController shopController, UIControllers.CatInfoController catInfoController, Hub.HubUIController hubUIController)
		{
			_settingsController = settingsController;
			_audioManager = audioManager;
			_itemSelectionScrollViewManager = itemSelectionScrollViewManager;
			_tutorialController = tutorialController;
			_hintManager = hintsManager;
			_shopController = shopController;
			_catInfoController = catInfoController;
			_hubUIController = hubUIController;

			backButtonManager.AddBackButtonAction("MenuManager", HandleOnBackButton, 50);
		}

		/// <summary>
		/// Closing goes through MenuButtonClicked, which sees the menu as showing and closes it;
		/// returning true reports the back press as handled, and false lets it pass on when nothing
		/// is open.
		/// </summary>
		protected virtual bool HandleOnBackButton()
		{
			if (_currentlyOpenMenuBarButton != null)
			{
				MenuButtonClicked(_currentlyOpenMenuBarButton);
				return true;
			}

			return false;
		}
		#endregion

		#region New Stuff

		public void AddButtonToManagedMenuBarButtons(MenuBarButtonDisplayBase button)
		{
			_managedMenuBarButtons.Add(button);
		}


		/// <summary>
		/// The button's UIMenuController is checked first, so a button that has both controllers
		/// toggles the menu and never the scene.
		/// </summary>
		public void MenuButtonClicked(MenuBarButtonDisplayBase button)
		{
			if (button.UIMenuController != null)
			{
				UIMenuController menu = button.UIMenuController;

				if (menu.IsShowing)
				{
					CloseMenu(menu);
					button.SetButtonHighlightStatus(false);

					_currentlyOpenMenuBarButton = null;
				}
				else
				{
					ShowMenu(menu);
					button.SetButtonHighlightStatus(true);

					_currentlyOpenMenuBarButton = button;
				}
			}
			else if (button.UISceneController != null)
			{
				UISceneController uiSceneController = button.UISceneController;

				if (uiSceneController.IsShowing)
				{
					CloseUIScene(uiSceneController);
					button.SetButtonHighlightStatus(false);

					_currentlyOpenMenuBarButton = null;
				}
				else
				{
					ShowUIScene(uiSceneController);
					button.SetButtonHighlightStatus(true);

					_currentlyOpenMenuBarButton = button;
				}
			}
			else
			{
				Debug.LogWarning("The clicked button has neither a UIMenuController nor a UISceneController, so something is wrong");
			}
		}

		public void OpenShop(ShopPackType shopPackType = ShopPackType.Delivery)
		{
			foreach (MenuBarButtonDisplayBase button in _managedMenuBarButtons)
			{
				// The shop is opened only if it is not already showing, because MenuButtonClicked
				// would otherwise toggle it closed; the scroll to shopPackType happens either way.
				if((button as ShopButtonDisplay) != null)
				{
					if (!button.UIMenuController.IsShowing)
					{
						MenuButtonClicked(button);
					}
					_shopController.OnShopOpened();
					((button as ShopButtonDisplay).UIMenuController as ShopController).ScrollToSection(shopPackType);
				}
			}
		}

		public void OpenCatDetail(CatInstance catInstance)
		{
			foreach (MenuBarButtonDisplayBase button in _managedMenuBarButtons)
			{
				if (( button as CatInventoryButtonDisplay) != null)
				{
					if (!button.UIMenuController.IsShowing)
					{
						MenuButtonClicked(button);
					}

					// As in OpenShop, the inventory is opened only when hidden, then the info
					// panel is shown for the given cat with the "Idle" argument.
					_catInfoController.ShowInfoPanel(catInstance,"Idle");
				}
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// The furniture button is hidden through the item selection scroll view only when
		/// includeFurnitureButton is true. When it is false, the button falls through to the
		/// UIMenuController branch if it has one. Menu controllers are hidden unconditionally, and
		/// scene controllers only when showing.
		/// </summary>
		public void DeselectAllButtons(bool includeFurnitureButton = true)
		{
			foreach (MenuBarButtonDisplayBase button in _managedMenuBarButtons)
			{
				// Hide the item selection menu if we should
				if ((button as FurnitureInventoryButtonDisplay) != null && includeFurnitureButton)
				{
					_itemSelectionScrollViewManager.HideScrollView(true);
				}
				else if (button.UIMenuController != null)
				{
					button.UIMenuController.HideMenu();
				}
				else if (button.UISceneController != null && button.UISceneController.IsShowing)
				{
					button.UISceneController.HideMenu();
				}

				button.SetButtonHighlightStatus(false);
			}

			if (!_openingAnotherMenu)
			{
				AllMenusClosed();
			}

			// ShowMenu and ShowUIScene call this method and then pass false to the same tutorial
			// call, so the true set here remains only when DeselectAllButtons is called on its
			// own.
			_tutorialController.HideWhileMenuUp(true);
			_settingsController.HideMenu();
			allMenusClosed = true;
		}

		public void ShowMenu(UIMenuController targetController)
		{
			_openingAnotherMenu = true;
			DeselectAllButtons();
			_tutorialController.HideWhileMenuUp(false);
            _hintManager.SoftGuidance.HideWhileMenuUp(false);

			// Because of dual state item selection panel, we can't treat all buttons equally
			if (targetController is FurnitureScrollViewController)
			{
				// A FurnitureScrollViewController target opens the scroll view with
				// FurnitureStorage items of Normal type, and its own ShowMenu is not called.
				_itemSelectionScrollViewManager.OpenScrollView(ItemType.FurnitureStorage, FurnitureType.Normal);
			}
			else
			{
				targetController.ShowMenu();
			}
			// Passed true on every show and false on every close.
			_audioManager.ChangeVolumeMutliplier(true);

			_openingAnotherMenu = false;
			allMenusClosed = false;
		}

		public void ShowUIScene(UISceneController targetController)
		{
			_openingAnotherMenu = true;
			DeselectAllButtons();
			_tutorialController.HideWhileMenuUp(false);
            _hintManager.SoftGuidance.HideWhileMenuUp(false);

			targetController.ShowMenu();
			_audioManager.ChangeVolumeMutliplier(true);

			_openingAnotherMenu = false;
			allMenusClosed = false;
		}

		public void CloseMenu(UIMenuController closedController)
		{
			_tutorialController.HideWhileMenuUp(true);
            _hintManager.SoftGuidance.HideWhileMenuUp(true);

			// Because of dual state item selection panel, we can't treat all buttons equally
			if (closedController is FurnitureScrollViewController)
			{
				_itemSelectionScrollViewManager.HideScrollView(true);
			}
			else
			{
				closedController.HideMenu();
			}

			// Unlike DeselectAllButtons, closing always raises AllMenusClosed, with no
			// _openingAnotherMenu check.
			allMenusClosed = true;
			AllMenusClosed();
			_audioManager.ChangeVolumeMutliplier(false);
		}

		public void CloseUIScene(UISceneController closedController)
		{
			_tutorialController.HideWhileMenuUp(true);
			_hintManager.SoftGuidance.HideWhileMenuUp(true);

			closedController.HideMenu();

			allMenusClosed = true;
			AllMenusClosed();
			_audioManager.ChangeVolumeMutliplier(false);
		}

		#endregion
		
	}
}
