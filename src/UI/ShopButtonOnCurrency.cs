/*
 * Opens the shop at the pack type set in the inspector when tapped. The default is Delivery.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI
{
    public class ShopButtonOnCurrency : MonoBehaviour
    {
        private MenuManager _menuManager;

        [Inject]
        private void Initialize(MenuManager menuManager)
        {
            _menuManager = menuManager;
        }

        public ShopPackType typeToShortcutTo = ShopPackType.Delivery;

        public void OnTap()
        {
            _menuManager.OpenShop(typeToShortcutTo);
        }
    }
}
