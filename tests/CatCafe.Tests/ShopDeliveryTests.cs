using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.Delivery;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The shop, deliveries and their reward basket, player levels and the tutorial, driven through the main scene
    /// as a player taps them.
    /// </summary>
    [Collection("Engine")]
    public class ShopDeliveryTests : EngineTest
    {
        const string Shop = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ShopButton";
        const string Rewards = "MainUI/WindowsCanvas/DeliveryRewards/";
        const string Card = "MainUI/WindowsCanvas/ShopUI/Viewport/Content/Rows/ShopRow(Clone)/LayoutChild/ShopCard(Clone)/Card/";
        const string Buy = "MainUI/WindowsCanvas/ShopCardInformationUI/ShopCardInformationCard/SizeAndScale/BuyButton";
        const string Modal = "MainUI/ModalCanvas/ModalDialogueContainer/";

        static void Tap(string path)
        {
            MainScene.RunUntil(() => GameObject.Find(path) != null, path);
            Assert.True(EngineStandIn.Click(path));
            EngineStandIn.RunSeconds(1f);
        }

        /// <summary>The basket is swiped up, its cards tapped through, and the rewards closed.</summary>
        static void OpenBasket()
        {
            MainScene.RunUntil(() => GameObject.Find(Rewards + "TapArea") != null, "the reward basket");
            var swipe = GameObject.Find(Rewards + "TapArea").GetComponent<DeliveryRewardFastForwardButtron>();
            EngineStandIn.RunSeconds(2f);
            swipe.OnPointerDown(new PointerEventData(null) { position = new Vector2(0, 0) });
            swipe.OnDrag(new PointerEventData(null) { position = new Vector2(0, 300) });
            swipe.OnDrag(new PointerEventData(null) { position = new Vector2(0, 300) });
            MainScene.RunUntil(() =>
            {
                EngineStandIn.Click(Rewards + "TapArea");
                EngineStandIn.RunSeconds(0.5f);
                return GameObject.Find(Rewards + "Close") != null;
            }, "the rewards' close button");
            Tap(Rewards + "Close");
            Assert.Null(GameObject.Find(Rewards + "TapArea"));
        }

        [Fact]
        public void SoftCurrencyPackIsBoughtAndItsBasketCollected()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                Tap(Shop);
                Tap(Card + "SpecialBackground");
                long sc = inventory.GetCurrency(Currency.SC);
                Tap(Buy);
                // The pack's price is paid and its basket's 20 fish given as it opens.
                Assert.Equal(sc - 100 + 20, inventory.GetCurrency(Currency.SC));
                OpenBasket();
            }
        }
    }
}
