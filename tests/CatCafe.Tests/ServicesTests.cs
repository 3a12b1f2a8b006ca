/*
 * Checks three services. A real-money shop purchase in the main scene fails with UnknownError and
 * changes nothing. FacebookManager logs in, reuses its session and logs out. PermissionManager
 * grants storage access to repeated requests.
 */
using System;
using System.IO;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Managers;
using UnityEngine;
using UPlatform;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class ServicesTests : EngineTest
    {
        [Fact]
        public void StorePurchaseThroughTheShopEndsUnpaid()
        {
            using (var scene = new MainScene())
            {
                ShopManager shop = scene.Resolve<ShopManager>();
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                // Hard currency and the delivery count are read before buying, so the test can
                // show that the failed purchase left both unchanged.
                long hardCurrency = inventory.GetCurrency(Currency.HC);
                int deliveries = scene.Resolve<DeliveryManager>().EarnedDeliveries.Count;
                IAPFailedEventArgs failed = null;
                string shopFailed = null;
                bool completed = false;
                shop.OnIAPPurchaseFailed += (sender, e) => failed = e;
                shop.OnPurchaseFailed += (sender, e) => shopFailed = e.PackID;
                shop.OnPurchaseComplete += (sender, e) => completed = true;

                // A basket and 10 HC for real money, as the pack's card buys it.
                shop.Purchase("PACK_BASKET_STORE", false);
                // The purchase answers through events, so frames run before the handlers' results
                // are read.
                EngineStandIn.RunFrames(5);

                // Purchasing counts as available, so the failure comes from the purchase itself.
                // It is reported through both the IAP event and the shop event, while
                // OnPurchaseComplete stays silent.
                Assert.True(shop.PurchasingAvailable);
                Assert.Equal("PACK_BASKET_STORE", failed.PackID);
                Assert.Equal(IAPErrors.UnknownError, failed.IAPError);
                Assert.Equal("PACK_BASKET_STORE", shopFailed);
                Assert.False(completed);
                Assert.Equal(hardCurrency, inventory.GetCurrency(Currency.HC));
                Assert.Equal(deliveries, scene.Resolve<DeliveryManager>().EarnedDeliveries.Count);
                Assert.False(inventory.HasPlayerPaid());
            }
        }

        [Fact]
        public void FacebookLoginStartsTheSdkThenReusesTheLocalSession()
        {
            var facebook = new FacebookManager();
            string user = null, token = null;
            bool refused = false;
            facebook.Login((u, t) => { user = u; token = t; }, () => refused = true, () => refused = true);

            Assert.False(refused);
            Assert.True(facebook.IsLoggedIn);
            Assert.False(string.IsNullOrEmpty(user));
            Assert.False(string.IsNullOrEmpty(token));
            Assert.NotNull(facebook.ProfileName);

            string again = null;
            // The second login passes no failure callbacks and must hand back the same token from
            // the session already held.
            facebook.Login((u, t) => again = t, null, null);
            Assert.Equal(token, again);

            facebook.Logout();
            Assert.False(facebook.IsLoggedIn);
            Assert.Null(facebook.ProfileName);
        }

        [Fact]
        public void StoragePermissionIsGrantedToItsLatestRequest()
        {
            var permissions = new PermissionManager();
            Assert.False(permissions.IsStoragePermissionGranted());

            PermissionStatus first = PermissionStatus.Unknown, second = PermissionStatus.Unknown;
            // Both requests are made back to back before either answer is checked, and both
            // receive Granted.
            permissions.RequestStoragePermission(s => first = s);
            permissions.RequestStoragePermission(s => second = s);

            Assert.Equal(PermissionStatus.Granted, first);
            Assert.Equal(PermissionStatus.Granted, second);
            Assert.True(permissions.IsStoragePermissionGranted());
        }
    }
}
