/*
 * Coordinates the cat and furniture selection scroll views, the delivery panel and the other
 * windows. It tracks which item type is open and which customer is targeted, reacts to furniture
 * pick-up and placement, and answers the back button. Opening the furniture view or the delivery
 * panel first closes every window through HideAllWindows, while the cat view opens over whatever
 * is already shown. The audio volume multiplier is switched on only when the delivery panel is
 * opened here.
 */
using UnityEngine;
using CatCafe.UIControllers;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using Zenject;
using CatCafe.Behaviours;
using CatCafe.Managers;
using CatCafe.UI.CustomScrollRect;
using CatCafe.Data;
using CatCafe.UI.InputBlocking;
using CatCafe.AI;
using CatCafe.UI;

namespace CatCafe.Managers
{
	public class ItemSelectionScrollViewManager
	{
		private FurnitureScrollViewController _furnitureScrollViewController;
		private CatScrollViewController _catScrollViewController;
		private CatInfoController _catInfoController;
		private DeliveryController _deliveryController;
		private GoalUIController _goalController; 
		private FurnitureManager _furnitureManager;
		private CurrencyTooltipController _currencyTooltipController;
		private WorldManager _worldManager;
		private HintsManager _hintsManager;
		private AudioManager _audioManager;
		private ShopUI _shopUI;
		private ItemType _currentItemType;
		private BackButtonManager _backButtonManager;

		private CloseAllWindowsContainer _closeAllWindowsContainer;

		private CustomerBehaviour _targetCustomer;

		/// <summary>
		/// Zenject calls this once. Besides storing dependencies, it subscribes to the furniture
		/// pick-up and placement events and registers the back-button action.
		/// </summary>
		[Inject]
		private void Initialise(FurnitureScrollViewController furnitureScrollViewController,
			CatScrollViewController catScrollViewController, CatInfoController catInfoController, CurrencyTooltipController currencyTooltipController,
			DeliveryController deliveryController, FurnitureManager furnitureManager, CloseAllWindowsContainer closeAllWindowsContainer, WorldManager worldManager,
			HintsManager hintsManager, AudioManager audioManager, ShopUI shopUI, GoalUIController goalController, BackButtonManager backButtonManager)
		{
			_furnitureScrollViewController = furnitureScrollViewController;
			_catScrollViewController = catScrollViewController;
			_catInfoController = catInfoController;
			_deliveryController = deliveryController;
			_furnitureManager = furnitureManager;
			_closeAllWindowsContainer = closeAllWindowsContainer;
			_worldManager = worldManager;
			_hintsManager = hintsManager;
			_currencyTooltipController = currencyTooltipController;
			_audioManager = audioManager;
			_shopUI = shopUI;
			_goalController = goalController;

			_furnitureManager.OnFurniturePickedUp += _furnitureManager_OnFurniturePickedUp;
			_furnitureManager.OnFurniturePlaced += _furnitureManager_OnFurniturePlaced;

			InitialiseBackButton(backButtonManager, "InventorySelection", 200);
		}

		/// <summary>
		/// Registers HandleOnBackButton under the given menu name and priority, and keeps the
		/// manager in a field.
		/// </summary>
		protected void InitialiseBackButton(BackButtonManager backButtonManager, string menuName, int priority = 200)
		{
			_backButtonManager = backButtonManager;
			_backButtonManager.AddBackButtonAction(menuName, HandleOnBackButton, priority);
		}

		/// <summary>
		/// Returns true when it consumes the press. With the cat view open, a targeted customer
		/// whose AI is a CustomerAI handles the press itself; otherwise the cat view is hidden.
		/// With the cat view closed it returns false, so an open furniture view is left to other
		/// handlers.
		/// </summary>
		protected virtual bool HandleOnBackButton()
		{
			if (IsCatScrollViewOpen())
			{
				if (_targetCustomer != null)
				{
					CustomerAI aiComponent = _targetCustomer.AI as CustomerAI;
					if (aiComponent != null)
					{
						aiComponent.HandleBackButton();
						return true;
					}
				}
				// False keeps furniture mode. When the current type is Cats the flag has no effect
				// and the cat branch runs.
				HideScrollView(false);
				return true;
			}

			return false;
		}

		/// <summary>
		/// After a placement, furniture mode is switched back on and the hint text is hidden. The
		/// scroll view is shifted back up unless its container reports being shifted down.
		/// </summary>
		private void _furnitureManager_OnFurniturePlaced(object sender, FurnitureEventArgs e)
		{
			_furnitureManager.SetFurnitureModeActive(true);
			(_furnitureScrollViewController.UIBehaviour as FurnitureScrollContainer).SetHintTextVisible(false);
			if (!(_furnitureScrollViewController.UIBehaviour as FurnitureScrollContainer).IsDownShifted)
				_furnitureScrollViewController.ShiftUpScrollView();

		}

		/// <summary>
		/// While a piece is held, the scroll view moves down and the hint text is shown; placement
		/// reverses this.
		/// </summary>
		private void _furnitureManager_OnFurniturePickedUp(object sender, FurnitureEventArgs e)
		{
			_furnitureScrollViewController.ShiftDownScrollView(true);
			(_furnitureScrollViewController.UIBehaviour as FurnitureScrollContainer).SetHintTextVisible(true);
		}

		/// <summary>
		/// True if either view's UIBehaviour is active; DeliveryFeedback polls this every frame
		/// before playing.
		/// </summary>
		public bool IsItemSelectionScrollviewOpen()
		{
			return IsFurnitureScrollViewOpen() || IsCatScrollViewOpen();
		}

		public bool IsFurnitureScrollViewOpen()
		{
			return _furnitureScrollViewController.UIBehaviour.IsActive;
		}

		public bool IsCatScrollViewOpen()
		{
			return _catScrollViewController.UIBehaviour.IsActive;
		}

		public ItemType GetCurrentItemType()
		{
			return _currentItemType;
		}

		/// <summary>
		/// Opens the scroll view for specified item type.
		/// </summary>
		/// <param name="itemType">Item type.</param>
		public bool OpenScrollView(ItemType itemType, FurnitureType furnitureType = FurnitureType.Normal)
		{
			// Stored before the switch, so the HideScrollView inside HideAllWindows already sees
			// FurnitureStorage. It takes the furniture branch and turns furniture mode off just
			// before the next step turns it back on.
			_currentItemType = itemType;

			// Item types other than Cats and FurnitureStorage only update the stored type, and the
			// method returns true in every case.
			switch (itemType)
			{
				case ItemType.Cats:
					_catScrollViewController.ShowScrollView(_targetCustomer);
					break;
				case ItemType.FurnitureStorage:
					HideAllWindows();
					_furnitureManager.OnFurnitureModeSet(true);
                    _furnitureScrollViewController.ShowScrollView(itemType, furnitureType: furnitureType);
					break;
			}

			return true;
		}

		public void HideScrollView(bool closeFurnitureMode = true)
		{
			// The furniture view closes only when closeFurnitureMode is true; the Cats branch also
			// deselects every customer and hides the drag hint. Any other type skips both
			// branches, but the target customer is still cleared.
			if (GetCurrentItemType() == ItemType.FurnitureStorage && closeFurnitureMode)
			{
				_furnitureScrollViewController.HideMenu();
				_furnitureManager.OnFurnitureModeSet(false);
			}
			else if (GetCurrentItemType() == ItemType.Cats)
			{
				_catScrollViewController.HideMenu();
				DeselectAllCustomers();
				_hintsManager.DragHint.Hide();
			}

			SetTargetCustomer(null);
		}

		/// <summary>
		/// Moves the selection: the old target loses its glow, selected flag and interaction
		/// collider, and the new one gains all three. Passing null only clears the old target.
		/// </summary>
		public void SetTargetCustomer(CustomerBehaviour customer)
		{
			if (_targetCustomer != null)
			{
				_targetCustomer.SetGlowActive(false);
				_targetCustomer.IsSelected = false;
				_targetCustomer.InteractionCollider.enabled = false;
			}
			_targetCustomer = customer;

			if (customer != null)
			{
				customer.SetGlowActive(true);
				_targetCustomer.IsSelected = true;
				_targetCustomer.InteractionCollider.enabled = true;
				
			}
		}

		/// <summary>
		/// Calls Deselect on each customer in the world that has a behaviour and an AI, then clears
		/// the target field directly rather than through SetTargetCustomer.
		/// </summary>
		public void DeselectAllCustomers()
		{
			foreach (CustomerInstance customer in _worldManager.GetAllCustomersInWorld())
			{
				if (customer.Behaviour != null)
				{
					CustomerBehaviour behaviour = customer.Behaviour as CustomerBehaviour;
					if (behaviour.AI != null)
					{
						(behaviour.AI as CustomerAI).Deselect();
					}
				}
			}
			_targetCustomer = null;
		}

		public CustomerBehaviour GetTargetCustomer()
		{
			return _targetCustomer;
		}

		/// <summary>
		/// Acts as a toggle. If the panel is already active, it is hidden, the multiplier is reset
		/// and false is returned. Otherwise all windows close, the panel opens, the multiplier is
		/// set and true is returned.
		/// </summary>
		public bool OpenDeliveryPanel()
		{
			//if delivery panel is already open, cancel the opening of a new scrollview
			if (_deliveryController.UIBehaviour.IsActive)
			{
				HideDeliveryPanel();
				_audioManager.ChangeVolumeMutliplier(false);
				return false;
			}
			
			HideAllWindows();
			_deliveryController.ShowMenu();
			_audioManager.ChangeVolumeMutliplier(true);
			return true;
		}

		public void HideDeliveryPanel()
		{
			_deliveryController.HideMenu();
		}

		public void HideRewards()
		{
			_deliveryController.HideRewards();
		}

		public bool RewardsAreDisplaying()
		{
			return _deliveryController.RewardsShowing;
		}

		public void OpenCloseAllWindowsContainer()
		{
			_closeAllWindowsContainer.gameObject.SetActive(true);
		}

		public void CloseCloseAllWindowsContainer()
		{
			_closeAllWindowsContainer.gameObject.SetActive(false);
		}

		/// <summary>
		/// Resets the volume multiplier and closes the cat or furniture view, turning furniture
		/// mode off when furniture is the current type, before hiding each controller's menu.
		/// </summary>
		public void HideAllWindows()
		{
			_audioManager.ChangeVolumeMutliplier(false);
			_closeAllWindowsContainer.gameObject.SetActive(false);
			HideScrollView(true);
			_catInfoController.HideMenu();
			_deliveryController.HideMenu();
			_currencyTooltipController.HideMenu();
			_shopUI.HideMenu();
		}
	}
}
