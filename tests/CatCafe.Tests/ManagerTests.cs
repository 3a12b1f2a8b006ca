using System;
using System.IO;
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Enums;
using CatCafe.Injection;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Navigation;
using CatCafe.UI.UIButton;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The game's managers through the code that uses them: the clock's cheat offset as the VIP
    /// schedule reads it, the save loop that runs as a UnityTaskManager task, and in the started
    /// main scene the café's furniture, its expansions and the local notifications.
    /// </summary>
    [Collection("Engine")]
    public class ManagerTests : EngineTest
    {
        private static GlobalSettings StartProjectContext()
        {
            var projectObject = new GameObject("ProjectContext");
            GlobalSettings settings = projectObject.AddComponent<GlobalSettings>();
            projectObject.AddComponent<GlobalInstaller>();
            projectObject.AddComponent<ProjectContext>();
            return settings;
        }

        /// <summary>
        /// The main scene's part that the VIP schedule needs.
        /// </summary>
        private class VIPSceneInstaller : MonoInstaller
        {
            public override void InstallBindings()
            {
                Container.Bind<StartableManager>().FromNewComponentOnNewGameObject().AsSingle();
                Container.Bind<TimeManager>().FromNew().AsSingle();
                Container.BindInterfacesAndSelfTo<VIPManager>().FromNew().AsSingle();
            }
        }

        [Fact]
        public void CheatTimeBringsTheNextVIPForwardAndIsSaved()
        {
            StartProjectContext();
            var sceneObject = new GameObject("SceneContext");
            sceneObject.AddComponent<VIPSceneInstaller>();
            DiContainer container = sceneObject.AddComponent<SceneContext>().Container;
            VIPManager vipManager = container.Resolve<VIPManager>();
            container.Resolve<StartableManager>().GameStarted();

            // A VIP has just come: the next one is due in eight hours of game time.
            vipManager.VIPCustomerHasArrived();
            EngineStandIn.RunFrame();
            Assert.False(vipManager.NextCustomerShouldBeVIP);

            container.Resolve<TimeManager>().CheatTime(TimeSpan.FromHours(8));
            EngineStandIn.RunFrame();
            Assert.True(vipManager.NextCustomerShouldBeVIP);
            // The offset lives in the world, so it is saved with the game.
            Assert.Equal(TimeSpan.FromHours(8), container.Resolve<WorldManager>().GetCheatedTime());
        }

        [Fact]
        public void SaveLoopSavesEachPeriodUntilStopped()
        {
            GlobalSettings settings = StartProjectContext();
            settings.SaveLocally = true;
            settings.SaveFrequency = 1f;
            PersistenceManager persistenceManager = ProjectContext.Instance.Container.Resolve<PersistenceManager>();
            persistenceManager.DataValid = true;
            string savePath = Path.Combine(Application.persistentDataPath, "WorldInstance.json");

            persistenceManager.StartSaveLoop();
            EngineStandIn.RunSeconds(0.5f);
            Assert.False(File.Exists(savePath));
            EngineStandIn.RunSeconds(1f);
            Assert.True(File.Exists(savePath));

            File.Delete(savePath);
            persistenceManager.StopSaveLoop();
            EngineStandIn.RunSeconds(2f);
            Assert.False(File.Exists(savePath));
        }

        [Fact]
        public void StartingFurnitureStandsInTheCafeUntilDraggedBackToStorage()
        {
            using (var scene = new MainScene())
            {
                FurnitureManager furnitureManager = scene.Resolve<FurnitureManager>();
                WorldManager world = scene.Resolve<WorldManager>();
                NavigationGrid grid = scene.Resolve<NavigationGrid>();

                // A new save starts with its chair placed: it stands at its spot, blocks the cells
                // there and offers customers its seat.
                FurnitureInstance chair = world.GetAllFurnitureInWorld().Single(f => f.ItemID == "FURN_002");
                var spot = new Vector2(chair.PositionX, chair.PositionY);
                var chairBehaviour = (FurnitureBehaviour)chair.Behaviour;
                Assert.Equal(spot, (Vector2)chairBehaviour.transform.position);
                Assert.Same(scene.Resolve<FurnitureRoot>().transform, chairBehaviour.transform.parent);
                // Its cells are taken once its picture has loaded.
                MainScene.RunUntil(() => grid.IsBlocked(spot), "the chair's cells blocked");
                FurnitureInteraction seat = Assert.Single(furnitureManager.UnoccupiedFurnitureInteractionPoints(FurnitureInteractionType.CustomerSit));
                Assert.Same(chairBehaviour, seat.FurnitureBehaviour);
                long stored = world.GetFurnitureQuantityStoredForID("FURN_002");

                // In the furniture view the player taps the chair and drags it down onto the
                // bottom strip of the screen: it goes back to storage.
                UnityEngine.Object.FindObjectOfType<FurnitureInventoryButtonDisplay>().OnFurnitureInventoryButtonClickedHandler();
                var trigger = chairBehaviour.GetComponent<EventTrigger>();
                var finger = new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(spot) };
                trigger.OnPointerDown(finger);
                trigger.OnPointerUp(finger);
                finger.dragging = true;
                trigger.OnBeginDrag(finger);
                finger.position = new Vector2(finger.position.x, 50f);
                trigger.OnDrag(finger);
                trigger.OnEndDrag(finger);
                EngineStandIn.RunFrame();

                Assert.DoesNotContain(chair, world.GetAllFurnitureInWorld());
                Assert.Equal(stored + 1, world.GetFurnitureQuantityStoredForID("FURN_002"));
                Assert.True(chairBehaviour == null);
                Assert.False(grid.IsBlocked(spot));
                Assert.Empty(furnitureManager.UnoccupiedFurnitureInteractionPoints(FurnitureInteractionType.CustomerSit));
            }
        }

        [Fact]
        public void LevellingUpUnlocksTheNextExpansionAndOpensItsArea()
        {
            using (var scene = new MainScene())
            {
                ExpansionManager expansions = scene.Resolve<ExpansionManager>();
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                DataManager data = scene.Resolve<DataManager>();
                int level = data.ExpansionAreaDB.Items.Max(a => a.LevelRequired);
                string next = data.ExpansionAreaDB.Items.Single(a => a.LevelRequired == level).ID;
                ExpansionDefinitions definitions = scene.Resolve<ExpansionDefinitions>();
                Assert.True(definitions.DoesExpansionExistForID(next), "the scene defines no area " + next);
                Rect area = definitions.GetExpansionAreaRectForID(next);
                Rect? opened = null;
                expansions.OnUpdateWorldArea += total => opened = total;

                // A new café has its first area open; the next waits for its level.
                Assert.Equal(1, expansions.GetNumberOfUnlockedExpansions());
                Assert.Equal(level, expansions.GetNextUnlockLevel());
                Assert.False(expansions.UnlockedAreaContains(area.center));
                Assert.Equal(3, scene.Resolve<CustomerManager>().GetTargetCustomerCount());

                // Experience as the game gives it, up to that level.
                while (inventory.GetPlayerLevel() < level)
                {
                    inventory.ModifyCurrency(Currency.XP, inventory.GetXPRequiredForNextLevel());
                }

                Assert.Equal(2, expansions.GetNumberOfUnlockedExpansions());
                Assert.Equal(-1, expansions.GetNextUnlockLevel());
                Assert.True(expansions.UnlockedAreaContains(area.center));
                Assert.Equal(expansions.TotalUnlockedArea, opened);
                // One more customer for the bigger café, and room for one more cat.
                Assert.Equal(4, scene.Resolve<CustomerManager>().GetTargetCustomerCount());
                Assert.Equal(4 + CatManager.MaxExcessCats, scene.Resolve<CatManager>().CatLimit);
            }
        }

        [Fact]
        public void StartedBasketsAreNotifiedWhileAwayOnlyWithNotificationsOn()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                DeliveryManager deliveries = scene.Resolve<DeliveryManager>();
                GamePauseManager pause = scene.Resolve<GamePauseManager>();
                PushNotificationManager notifications = scene.Resolve<PushNotificationManager>();

                // Hearts fill two baskets and the player starts both; the second start registers
                // the player for notifications.
                inventory.ModifyCurrency(Currency.Hearts, inventory.GetHeartsNeeded() + inventory.GetHeartsNeeded(1));
                Assert.Equal(2, deliveries.EarnedDeliveries.Count);
                foreach (DeliveryInstance basket in deliveries.EarnedDeliveries)
                {
                    deliveries.BeginEarnedDeliveryCountdown(basket);
                }

                // The game goes to the background: one notification for when each basket opens.
                pause.TriggerOnGamePaused();
                var basketsReady = notifications.ScheduledNotifications.Where(n => n.Type == PushNotificationManager.NotificationType.BasketReady).ToList();
                Assert.Equal(2, basketsReady.Count);
                foreach (DeliveryInstance basket in deliveries.EarnedDeliveries)
                {
                    DateTime opens = DateTime.Now + deliveries.GetTimeRemainingForDelivery(basket);
                    Assert.Contains(basketsReady, n => Math.Abs((n.FireTime - opens).TotalSeconds) < 5);
                }

                // Back in the game they are cancelled.
                pause.TriggerOnGameResumed();
                Assert.Empty(notifications.ScheduledNotifications);

                // With the Notifications setting off, nothing is scheduled.
                scene.Resolve<GlobalSettings>().Notifications = false;
                pause.TriggerOnGamePaused();
                Assert.Empty(notifications.ScheduledNotifications);
            }
        }

        [Fact]
        public void AtTheTopLevelLeftoverExperienceAddsNothingToTheLevel()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                InventoryInstance player = scene.Resolve<WorldManager>().GetInventory();

                // Each level's experience and a little more, up to the last level, which is
                // reached with some experience left over.
                while (inventory.GetXPRequiredForNextLevel() > 0)
                {
                    inventory.ModifyCurrency(Currency.XP, inventory.GetXPRequiredForNextLevel() + 10);
                }

                Assert.Equal(scene.Resolve<DataManager>().PlayerLevelDB.Items.Count(), player.Level);
                Assert.True(player.XP > 0);
                Assert.Equal(player.Level, inventory.GetPlayerLevel());
            }
        }
    }
}
