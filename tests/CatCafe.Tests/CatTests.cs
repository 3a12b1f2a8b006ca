using System.Linq;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CatInventory;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The cats from the start, in the main scene as the host builds it, tapped as a player taps.
    /// </summary>
    [Collection("Engine")]
    public class CatTests : EngineTest
    {
        const string Inventory = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/CatInventoryButton";
        const string Info = "MainUI/WindowsCanvas/CatInfoContainer/Window/";
        const string LevelUp = Info + "InfoBG/Mask/Container/Content/LevelUpSection/LevelUpButton";

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineStandIn.RunFrame();
        }

        [Fact]
        public void TheStartingCatIsAdoptedFromTheInventory()
        {
            using (var scene = new MainScene())
            {
                WorldManager world = scene.Resolve<WorldManager>();
                MainScene.RunUntil(() => world.GetAllCats().Any(cat => cat.ItemID == "CAT_003"), "the starting cat");
                CatInstance cat = world.GetCatForItemID("CAT_003");
                long sc = world.GetInventory().SC;

                Assert.True(EngineStandIn.Click(Inventory));
                Frames(5);
                var container = scene.Resolve<CatInventoryContainer>();
                System.Console.WriteLine("cards " + string.Join(",", container.cardInventory.Select(c => c.name + ":" + c.CatItemData.ID + ":" + c.transform.position + ":" + c.gameObject.activeSelf)));
                Assert.True(EngineStandIn.Click("MainUI/WindowsCanvas/CatInventoryContainer/BG/Viewport/Content/" + container.cardInventory[0].name));
                Frames(5);
                Assert.True(EngineStandIn.Click(LevelUp));
                Frames(5);

                Assert.Equal(1, cat.Level);
                Assert.Equal(sc - 50, world.GetInventory().SC);
                Assert.NotNull(cat.Behaviour);
                for (int i = 0; i < 20; i++)
                {
                    Frames(30);
                    System.Console.WriteLine("cat at " + cat.Behaviour.transform.position + " " + (cat.Behaviour.AI as CatCafe.AI.CatAI).CurrentAction);
                }
            }
        }
    }
}
