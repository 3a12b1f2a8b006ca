using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The furniture tray, floor and wall, expansions and collectibles in the started main scene,
    /// driven as a player does.
    /// </summary>
    [Collection("Engine")]
    public class FurnitureTests : EngineTest
    {
        [Fact]
        public void TappedCollectibleFliesToItsBarAndIsCounted()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                long xp = inventory.GetCurrency(Currency.XP);

                // Experience left in the café for the player to tap flies to the XP bar.
                CollectibleBehaviour collectible = scene.Resolve<CollectibleManager>().CreateCollectible(Currency.XP, 3, Vector2.zero, false);
                EngineStandIn.RunFrame();
                Assert.True(EngineStandIn.Click(collectible.name));
                Assert.Equal(xp + 3, inventory.GetCurrency(Currency.XP));
                MainScene.RunUntil(() => collectible == null, "the flight to the XP bar");
            }
        }
    }
}
