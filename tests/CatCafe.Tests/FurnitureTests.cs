using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.CustomScrollRect;
using UnityEngine;
using UnityEngine.EventSystems;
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

        private static MainScene OpenTray(long tokens)
        {
            var scene = new MainScene();
            scene.Resolve<InventoryManager>().ModifyCurrency(Currency.Tokens, tokens);
            Assert.True(EngineStandIn.Click("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/FurnitureInventoryButton"));
            EngineStandIn.RunSeconds(0.5f);
            return scene;
        }

        private static GameObject Card(string id)
        {
            return Object.FindObjectsOfType<FurnitureCard>().Single(c => c._referencedFurnitureData.ID == id).gameObject;
        }

        private static Vector2 At(float x, float y)
        {
            return Camera.main.WorldToScreenPoint(new Vector3(x, y));
        }

        /// <summary>
        /// A finger pressed on the object and drawn over several frames to a screen point, the
        /// events going where the drag is handed on (a card hands it to the piece it becomes).
        /// </summary>
        private static void Drag(GameObject target, Vector2 to, GameObject over = null)
        {
            Vector2 from = target.transform is RectTransform ? (Vector2)target.transform.position : At(target.transform.position.x, target.transform.position.y);
            var finger = new PointerEventData(EventSystem.current) { position = from, pointerDrag = target };
            foreach (var handler in target.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(finger);
            finger.dragging = true;
            foreach (var handler in target.GetComponents<IBeginDragHandler>()) handler.OnBeginDrag(finger);
            for (int step = 1; step <= 10; step++)
            {
                finger.position = Vector2.Lerp(from, to, step / 10f);
                foreach (var handler in finger.pointerDrag.GetComponents<IDragHandler>()) handler.OnDrag(finger);
                EngineStandIn.RunFrame();
            }
            if (over != null)
            {
                // The recycle area takes drops once it has slid in.
                EngineStandIn.RunSeconds(0.5f);
                foreach (var handler in over.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(finger);
            }
            foreach (var handler in finger.pointerDrag.GetComponents<IEndDragHandler>()) handler.OnEndDrag(finger);
            foreach (var handler in target.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(finger);
            EngineStandIn.RunSeconds(0.5f);
        }

        /// <summary>A tap selects a placed piece, so that a drag moves it.</summary>
        private static void Tap(GameObject piece)
        {
            var finger = new PointerEventData(EventSystem.current) { position = At(piece.transform.position.x, piece.transform.position.y) };
            foreach (var handler in piece.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(finger);
            foreach (var handler in piece.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(finger);
        }

        [Fact]
        public void StoredChairIsPlacedMovedKeptOffTheWallAndRecycled()
        {
            using (MainScene scene = OpenTray(0))
            {
                WorldManager world = scene.Resolve<WorldManager>();
                InventoryManager inventory = scene.Resolve<InventoryManager>();

                // The chair a new café keeps in storage, pulled up out of the tray into the café.
                Drag(Card("FURN_002"), At(-1f, -2f));
                Assert.Equal(0, world.GetFurnitureQuantityStoredForID("FURN_002"));
                FurnitureInstance chair = world.GetAllFurnitureInWorld().Last();
                GameObject piece = chair.Behaviour.gameObject;
                Vector2 spot = piece.transform.position;
                Assert.True(chair.IsPlaced);

                // Moved, then dropped on the wall strip: a chair does not go there, it goes back.
                Tap(piece);
                Drag(piece, At(-2f, -3f));
                Vector2 moved = piece.transform.position;
                Assert.NotEqual(spot, moved);
                Tap(piece);
                Drag(piece, At(-2f, 3f));
                Assert.Equal(moved, (Vector2)piece.transform.position);

                // Dropped on the recycle area and the dialogue answered yes: half its price back.
                Tap(piece);
                Drag(piece, At(-2f, -1f), Object.FindObjectOfType<RecycleArea>().gameObject);
                Assert.True(EngineStandIn.Click(Confirm));
                Assert.Equal(5, inventory.GetCurrency(Currency.Tokens));
                Assert.DoesNotContain(chair, world.GetAllFurnitureInWorld());
            }
        }

        [Fact]
        public void BoughtTelevisionIsPaidForAndPlaced()
        {
            using (MainScene scene = OpenTray(100))
            {
                WorldManager world = scene.Resolve<WorldManager>();
                Drag(Card("FURN_122"), At(2f, -1f));
                Assert.True(EngineStandIn.Click(Confirm));

                Assert.Equal(40, scene.Resolve<InventoryManager>().GetCurrency(Currency.Tokens));
                FurnitureInstance television = world.GetAllFurnitureInWorld().Single(f => f.ItemID == "FURN_122");
                Assert.IsType<InteractiveFurnitureBehaviour>(television.Behaviour);
                Assert.True(television.IsPlaced);
            }
        }

        [Fact]
        public void FloorCardDraggedIntoTheCafeRepaintsTheFloor()
        {
            using (MainScene scene = OpenTray(100))
            {
                Assert.True(EngineStandIn.Click("MainUI/WindowsCanvas/FurnitureScrollContainer/RectBody/Tabs/RoomTab"));
                Drag(Card("FURN_019"), At(0f, -1f));
                Assert.True(EngineStandIn.Click(Confirm));

                Assert.Equal("FURN_019", scene.Resolve<WorldManager>().GetCustomisationID(FurnitureType.WorldFloor));
                Assert.Equal("FURN_019", GameObject.Find("World/Environment/Floor/Sprite").GetComponent<SpriteRenderer>().sprite.name);
            }
        }

        [Fact]
        public void ReachingTheExpansionLevelOpensItsAreaToFurniture()
        {
            using (MainScene scene = OpenTray(0))
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                const string label = "World/WorldBoundary/LockBehaviour/LockRenderer/Canvas/LevelText";
                Assert.Equal("Unlocks at level 4", GameObject.Find(label).GetComponent<UnityEngine.UI.Text>().text);
                Drag(Card("FURN_002"), At(-1f, -2f));
                GameObject piece = scene.Resolve<WorldManager>().GetAllFurnitureInWorld().Last().Behaviour.gameObject;
                Vector2 spot = piece.transform.position;

                // The locked area takes no furniture.
                Tap(piece);
                Drag(piece, At(-10f, -2f));
                Assert.Equal(spot, (Vector2)piece.transform.position);

                while (inventory.GetPlayerLevel() < 4)
                {
                    inventory.ModifyCurrency(Currency.XP, inventory.GetXPRequiredForNextLevel());
                }
                Assert.Null(GameObject.Find(label));
                Tap(piece);
                Drag(piece, At(-10f, -2f));
                Assert.True(scene.Resolve<ExpansionManager>().UnlockedAreaContains(piece.transform.position) && piece.transform.position.x < -7f);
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
                EngineStandIn.RunFrame();
                Assert.True(EngineStandIn.Click(collectible.name));
                Assert.Equal(xp + 3, inventory.GetCurrency(Currency.XP));
                MainScene.RunUntil(() => collectible == null, "the flight to the XP bar");
            }
        }
    }
}
