using System.Linq;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CatInfo;
using CatCafe.UI.CatInventory;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The cats from the start, in the main scene as the host builds it.
    /// </summary>
    [Collection("Engine")]
    public class CatTests : EngineTest
    {
        [Fact]
        public void TheStartingCatIsAdoptedFromTheInventory()
        {
            using (var scene = new MainScene())
            {
                WorldManager world = scene.Resolve<WorldManager>();
                MainScene.RunUntil(() => world.GetAllCats().Any(cat => cat.ItemID == "CAT_003"), "the starting cat");
                CatInstance cat = world.GetCatForItemID("CAT_003");
                long sc = world.GetInventory().SC;

                Object.FindObjectOfType<CatInventoryButtonDisplay>().OnCatInventoryMenuButtonClikckedHandler();
                for (int i = 0; i < 5; i++) EngineStandIn.RunFrame();
                var container = scene.Resolve<CatInventoryContainer>();
                System.Console.WriteLine("active " + container.gameObject.activeInHierarchy + " cards " + container.cardInventory.Count + " " + string.Join(",", container.cardInventory.Select(c => c.CatItemData.ID + ":" + c.transform.position + ":" + c.gameObject.activeSelf)));
                CatInventoryCards card = container.cardInventory.Single(c => c.CatItemData.ID == "CAT_003");
                card.GetComponent<CatInfoOpenButton>().OpenCatInfo();
                EngineStandIn.RunFrame();
                Object.FindObjectOfType<CatInfoUpgradeCatButton>().UpgradeCat();
                EngineStandIn.RunFrame();

                Assert.Equal(1, cat.Level);
                Assert.Equal(sc - 50, world.GetInventory().SC);
                Assert.NotNull(cat.Behaviour);
                for (int i = 0; i < 300; i++) EngineStandIn.RunFrame();
            }
        }
    }
}
