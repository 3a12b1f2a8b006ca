using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Navigation;
using CatCafe.UI.CustomScrollRect;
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
        private const string Confirm = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel/Confirm";

        /// <summary>A line typed at the console, and the frames it takes.</summary>
        private static void Run(string line)
        {
            EngineStandIn.Deliver(Host.Program.Command(line));
            EngineStandIn.RunSeconds(1f);
        }

        private static MainScene OpenTray(long tokens)
        {
            var scene = new MainScene();
            scene.Resolve<InventoryManager>().ModifyCurrency(Currency.Tokens, tokens);
            Run("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/FurnitureInventoryButton");
            return scene;
        }

        private static string Card(string id)
        {
            return EngineStandIn.PathOf(Object.FindObjectsOfType<FurnitureCard>().Single(c => c._referencedFurnitureData.ID == id).transform);
        }

        /// <summary>A card pulled up out of the tray and on to the café's floor.</summary>
        private static void TakeOut(string id)
        {
            Run("drag " + Card(id) + " 0,400;World/Environment/Floor");
        }

        /// <summary>The newest piece in the café, and its path.</summary>
        private static string Newest(WorldManager world, out FurnitureInstance piece)
        {
            piece = world.GetAllFurnitureInWorld().Last();
            return EngineStandIn.PathOf(piece.Behaviour.transform);
        }

        /// <summary>A placed piece is tapped to select it, then dragged.</summary>
        private static void Move(string piece, string to)
        {
            Run(piece);
            Run("drag " + piece + " " + to);
        }

        [Fact]
        public void StoredChairIsPlacedMovedKeptOffTheWallAndRecycled()
        {
            using (MainScene scene = OpenTray(0))
            {
                WorldManager world = scene.Resolve<WorldManager>();

                // The chair a new café keeps in storage, pulled up out of the tray into the café.
                TakeOut("FURN_002");
                Assert.Equal(0, world.GetFurnitureQuantityStoredForID("FURN_002"));
                string chair = Newest(world, out FurnitureInstance instance);
                Assert.True(instance.IsPlaced);
                Vector3 spot = instance.Behaviour.transform.position;

                // Moved, then dropped on the wall: a chair does not go there, it goes back.
                Move(chair, "200,-100");
                Vector3 moved = instance.Behaviour.transform.position;
                Assert.NotEqual(spot, moved);
                Move(chair, "World/Environment/Wall");
                Assert.Equal(moved, instance.Behaviour.transform.position);

                // Dropped on the recycle area and the dialogue answered yes: half its price back.
                Move(chair, "MainUI/WindowsCanvas/FurnitureScrollContainer/RecycleArea");
                Run(Confirm);
                Assert.Equal(5, scene.Resolve<InventoryManager>().GetCurrency(Currency.Tokens));
                Assert.DoesNotContain(instance, world.GetAllFurnitureInWorld());
            }
        }

        [Fact]
        public void BoughtTelevisionIsPaidForAndPlaced()
        {
            using (MainScene scene = OpenTray(100))
            {
                TakeOut("FURN_122");
                Run(Confirm);

                Assert.Equal(40, scene.Resolve<InventoryManager>().GetCurrency(Currency.Tokens));
                FurnitureInstance television = scene.Resolve<WorldManager>().GetAllFurnitureInWorld().Single(f => f.ItemID == "FURN_122");
                Assert.IsType<InteractiveFurnitureBehaviour>(television.Behaviour);
                Assert.True(television.IsPlaced);
            }
        }

        [Fact]
        public void FloorCardDraggedIntoTheCafeRepaintsTheFloor()
        {
            using (MainScene scene = OpenTray(100))
            {
                Run("MainUI/WindowsCanvas/FurnitureScrollContainer/RectBody/Tabs/RoomTab");
                TakeOut("FURN_019");
                Run(Confirm);

                Assert.Equal("FURN_019", scene.Resolve<WorldManager>().GetCustomisationID(FurnitureType.WorldFloor));
                Assert.Equal("FURN_019", GameObject.Find("World/Environment/Floor/Sprite").GetComponent<SpriteRenderer>().sprite.name);
            }
        }

        [Fact]
        public void ReachingTheExpansionLevelOpensItsAreaToWalkingTheCameraAndFurniture()
        {
            using (MainScene scene = OpenTray(0))
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                NavigationGrid grid = scene.Resolve<NavigationGrid>();
                Vector2 beyond = new Vector2(6f, -2f);
                GameObject label = GameObject.Find("World/WorldBoundary/LockBehaviour/LockRenderer/Canvas/LevelText");
                Assert.Equal("Unlocks at level 4", label.GetComponent<UnityEngine.UI.Text>().text);
                Assert.InRange(label.transform.position.x, 3f, 4f);
                Assert.True(grid.IsBlocked(beyond));
                TakeOut("FURN_002");
                string chair = Newest(scene.Resolve<WorldManager>(), out FurnitureInstance instance);
                Vector3 spot = instance.Behaviour.transform.position;

                // The locked area, six units to the right, takes no furniture.
                Move(chair, "1152,0");
                Assert.Equal(spot, instance.Behaviour.transform.position);

                while (inventory.GetPlayerLevel() < 4)
                {
                    inventory.ModifyCurrency(Currency.XP, inventory.GetXPRequiredForNextLevel());
                }
                Assert.False(label.activeInHierarchy);
                Assert.False(grid.IsBlocked(beyond));

                // The camera pans over it with the tray open, the tray's cards stay on screen, and a rug pulled down
                // out of it is bought and laid there.
                Run("drag Main Camera/CameraPanner -1920,0");
                Run("drag " + Card("FURN_052") + " 0,-400");
                Run(Confirm);
                Newest(scene.Resolve<WorldManager>(), out FurnitureInstance rug);
                Assert.True(rug.ItemID == "FURN_052" && rug.IsPlaced);
                Assert.InRange(rug.Behaviour.transform.position.x, 4f, 9f);
            }
        }

        [Fact]
        public void ChairDroppedOnAFreeSpotInTheBottomStripStaysThere()
        {
            using (MainScene scene = OpenTray(0))
            {
                WorldManager world = scene.Resolve<WorldManager>();
                TakeOut("FURN_002");
                string chair = Newest(world, out FurnitureInstance instance);

                // The camera panned up shows the café's front row inside the strip at the bottom
                // of the screen, where a drop with nowhere to go removes a piece.
                Run("drag Main Camera/CameraPanner 0,-600");
                Vector2 from = Camera.main.WorldToScreenPoint(instance.Behaviour.transform.position);
                Move(chair, "0," + (int)(150f - from.y));

                // The floor is free there, so the chair is laid there and kept.
                Assert.Contains(instance, world.GetAllFurnitureInWorld());
                Assert.True(instance.IsPlaced);
                Assert.Equal(0, world.GetFurnitureQuantityStoredForID("FURN_002"));
                Assert.InRange(Camera.main.WorldToScreenPoint(instance.Behaviour.transform.position).y, 0f, 180f);
            }
        }

        [Fact]
        public void ClosingTheTrayHidesTheFloorGrid()
        {
            using (MainScene scene = OpenTray(0))
            {
                // A piece taken out of the tray shows the floor's grid while furniture is arranged.
                TakeOut("FURN_002");
                Assert.NotEmpty(Object.FindObjectsOfType<CellBehaviour>());

                // The menu bar's button pressed again closes the tray and leaves furniture mode.
                Run("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/FurnitureInventoryButton");
                Assert.False(scene.Resolve<FurnitureManager>().IsFurnitureModeActive());
                Assert.Empty(Object.FindObjectsOfType<CellBehaviour>());
            }
        }

        [Fact]
        public void TappedCollectibleFliesToItsBarAndIsCounted()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                long xp = inventory.GetCurrency(Currency.XP);

                // Experience left in the café for the player to tap flies to the XP bar.
                CollectibleBehaviour collectible = scene.Resolve<CollectibleManager>().CreateCollectible(Currency.XP, 3, Vector2.zero, false);
                Run(EngineStandIn.PathOf(collectible.transform));
                Assert.Equal(xp + 3, inventory.GetCurrency(Currency.XP));
                MainScene.RunUntil(() => collectible == null, "the flight to the XP bar");
            }
        }
    }
}
