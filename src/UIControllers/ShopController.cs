/*
 * Menu controller for the shop: Zenject supplies the ShopUI, which becomes this controller's UI
 * behaviour, and ScrollToSection forwards to it.
 */
using CatCafe.UI;
using UnityEngine;
using CatCafe.Enums;
using Zenject;

namespace CatCafe.UIControllers
{
	public class ShopController : UIMenuController 
	{
		private ShopUI _shop;

		public delegate void OnShopOpenedHandler();
		public OnShopOpenedHandler OnShopOpened;


		[Inject]
		private void Initialize(ShopUI shop)
		{
			_shop = shop;
			SetUIBehaviour(shop);

			// The empty handler keeps OnShopOpened non-null, so invoking it needs no null check.
			OnShopOpened += HandleOnShopOpenedEmpty;
		}

		public void HandleOnShopOpenedEmpty()
		{
			
		}

		public override void ShowMenu()
		{
			base.ShowMenu();
		}

		public override void HideMenu()
		{
			base.HideMenu();
		}

		public void ScrollToSection(ShopPackType shopPackType)
		{
			_shop.ScrollToSection(shopPackType);
		}
	}
}
