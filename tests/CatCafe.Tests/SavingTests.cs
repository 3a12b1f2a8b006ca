/*
 * The tests check the save's round trip to the server, offline mode, dialogues and restarts
 * through the started main scene, and each mostly waits with RunUntil for a scene object, a flag
 * or a callback. Some tests act on the server itself, stopping it through LoseTheServer or writing
 * a record directly. Others act on the device's files in the base class's _dataPath or send the
 * host's console commands. Dialogues are found by their full hierarchy paths, held in the
 * constants below.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CatCafe.Data;
using CatCafe.Injection;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UPlatform;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The start's DLC, the save's way to the server and back from it, offline mode and the
    /// start's analytics, through the main scene as the host builds it.
    /// </summary>
    [Collection("Engine")]
    public class SavingTests : EngineTest
    {
        /// <summary>
        /// GameObject.Find returns null when nothing is at a path, which is how the tests tell that
        /// a dialogue has closed.
        /// </summary>
        const string OfflineIcon = "MainUI/StatusViewCanvas/ResizableCanvas/OfflineModeIcon";
        const string ErrorDialogue = "MainUI/ModalCanvas/ModalDialogueContainer/ModalErrorDialoguePanel";
        const string NotificationDialogue = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel";

        [Fact]
        public void TheServersManifestIsDownloadedBeforeTheGameStarts()
        {
            // MainScene returns only once the game has started, so the manifest checked below must
            // already have been downloaded during the start.
            using (var scene = new MainScene(downloadDLC: true))
            {
                Assert.True(File.Exists(Path.Combine(_dataPath, "_manifest.json")));
                Assert.NotNull(scene.Resolve<DataManager>().DLCManifestItems.Items);
            }
        }

        [Fact]
        public void ANewGameFromTheAccountListDoesNotLoadTheCachedSaveOfAnother()
        {
            using (var scene = new MainScene())
            {
                // The first account's id is kept, and a save is awaited, so the device holds a
                // cached save before its account file is deleted.
                uint first = scene.Resolve<PlayerAccountManager>().UserGameData.id;
                bool saved = false;
                scene.Resolve<PersistenceManager>().SaveGame(() => saved = true);
                MainScene.RunUntil(() => saved, "the save");

                // The device keeps the cached save but forgets its account: the server lists it.
                File.Delete(Path.Combine(_dataPath, "PlayerAccountInstance.json"));
                // The engine is reset and the start registered again against the same server,
                // which still holds the first account.
                EngineStandIn.Reset();
                Host.Start.Register(scene.Server.Url, false);
                SceneManager.LoadScene(Host.Start.LoginScene);
                // The list appears only once a card for the server's account is shown; tapping
                // NewGame then makes a new account instead of loading that save.
                MainScene.RunUntil(() => GameObject.Find("DeviceAccounts/Cards/DeviceAccountCard") != null, "the account list");
                Assert.True(EngineStandIn.Click("DeviceAccounts/NewGame"));

                MainScene.RunUntil(() => GameObject.Find("ModalDialogueGDPR/Submit") != null, "the privacy terms of the new game");
                // The project container is used here, because the scene's container is the one
                // found in the first main scene.
                Assert.NotEqual(first, ProjectContext().Resolve<PlayerAccountManager>().UserGameData.id);
            }
        }

        [Fact]
        public void AnOldSavesBasketIdsBecomeTheTrackersPoolsWhenItIsSaved()
        {
            using (var scene = new MainScene())
            {
                WorldManager world = scene.Resolve<WorldManager>();
                InventoryInstance inventory = world.GetInventory();
                // Marking the world as saved at version 24 is what makes SaveGame convert the old
                // id lists. The two "1" entries become one burnt-in pool with quantity 2, and "2"
                // becomes the single earned pool entry.
                world.WorldInstance.SaveVersion = 24;
                inventory.BurntInDeliveryIDs = new List<string> { "1", "1" };
                inventory.NormalDeliveryIDs = new List<string> { "2" };

                // No callback is passed and no frames run, so the conversion checked below has to
                // happen within the SaveGame call.
                scene.Resolve<PersistenceManager>().SaveGame(null);
                EarnedDeliveryTrackerInstance tracker = world.GetEarnedDeliveryTrackerInstance();
                Assert.Equal(2, tracker.BurntInDeliveryPool.Single().PoolQuantity);
                Assert.Equal("2", tracker.EarnedDeliveryPool.Single().DeliveryID);
            }
        }

        [Fact]
        public void ASaveToAStoppedServerEndsInTheErrorDialogueWhoseAnswerSavesOnceItIsBack()
        {
            using (var scene = new MainScene())
            {
                LoseTheServer(scene);
                bool saved = false;
                // The save runs against the stopped server, so its callback must not fire until
                // the dialogue's answer retries it.
                scene.Resolve<PersistenceManager>().SaveGame(() => saved = true);

                MainScene.RunUntil(() => GameObject.Find(ErrorDialogue) != null, "the error dialogue");
                Assert.False(saved);

                // The server back, the dialogue's answer saves again.
                scene.Server.Start();
                // The server is started again before Confirm, so the repeated save can succeed.
                Assert.True(EngineStandIn.Click(ErrorDialogue + "/Confirm"));
                MainScene.RunUntil(() => saved, "the save");
            }
        }

        [Fact]
        public void WithoutANetworkTheGameSavesOfflineAndShowsTheIcon()
        {
            using (var scene = new MainScene())
            {
                var platformServer = scene.Resolve<PlatformServer<WorldInstance, CatCafePublicData>>();
                Assert.False(GameObject.Find(OfflineIcon).GetComponent<Image>().enabled);
                // Reachability is off only for the SaveGame call and is restored right after it.
                // Because saved is checked with no frames run in between, the offline save must
                // complete its callback within the call.
                Application.internetReachability = NetworkReachability.NotReachable;
                bool saved = false;
                scene.Resolve<PersistenceManager>().SaveGame(() => saved = true);

                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

                Assert.True(saved);
                Assert.False(platformServer.IsOnline());
                Assert.True(GameObject.Find(OfflineIcon).GetComponent<Image>().enabled);
                Assert.NotNull(GameObject.Find(OfflineIcon).GetComponent<Image>().sprite);
            }
        }

        [Fact]
        public void ALostServerFoundByTheConnectionCheckSendsTheGameOffline()
        {
            using (var scene = new MainScene())
            {
                PlatformServer<WorldInstance, CatCafePublicData> platformServer = LoseTheServer(scene);
                // Advancing one mail-check period gives the connection check a chance to run
                // against the stopped server.
                EngineStandIn.RunSeconds(scene.Resolve<GlobalSettings>().CheckMailFrequency);

                MainScene.RunUntil(() => !platformServer.IsOnline(), "offline mode");
                Assert.True(GameObject.Find(OfflineIcon).GetComponent<Image>().enabled);
            }
        }

        [Fact]
        public void TheStartSendsItsAnalyticsEvents()
        {
            var events = new List<string>();
            // The handler is added before MainScene is built, so the log lines of the whole start
            // are captured.
            Application.logMessageReceived += (message, trace, type) => events.Add(message);
            using (new MainScene())
            {
                Assert.Contains("Logging analytic event: LoadGameScene", events);
                Assert.Contains("Logging analytic event: PostLoadGameScene", events);
                Assert.Contains("Logging analytic event: SessionStarted", events);
            }
        }

        [Fact]
        public void PauseSchedulesTheNotificationsAndResumeCancelsThem()
        {
            using (var scene = new MainScene())
            {
                var notifications = scene.Resolve<PushNotificationManager>();
                var deliveries = scene.Resolve<DeliveryManager>();
                // The first-time delivery gives the café its cats; the test waits for it before
                // earning baskets of its own.
                MainScene.RunUntil(() => scene.Resolve<WorldManager>().GetAllCats().Any(), "the first-time delivery");
                // The second basket started registers the player for notifications.
                for (int i = 0; i < 2; i++)
                {
                    deliveries.GetNewEarnedDelivery();
                    // Each pass earns a basket and starts the first one not yet counting down, so
                    // two different baskets end up started.
                    deliveries.BeginEarnedDeliveryCountdown(deliveries.EarnedDeliveries.First(d => !d.TimerIsCountingDown));
                }

                // The console command goes through the host's frame loop, and Command then runs 20
                // frames before the notifications are counted.
                MainScene.Command("pause");
                Assert.Equal(2, notifications.ScheduledNotifications.Count);
                Assert.All(notifications.ScheduledNotifications, n => Assert.Equal("A basket is ready to open!", n.Message));
                MainScene.Command("resume");
                Assert.Empty(notifications.ScheduledNotifications);
            }
        }

        [Fact]
        public void BackClosesTheOpenDialogueThenTheOpenMenu()
        {
            using (var scene = new MainScene())
            {
                EngineStandIn.Click("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ToDoButton");
                var hub = scene.Resolve<CatCafe.Hub.HubUIController>();
                // The hub loads as its own scene. Waiting until it is no longer animating keeps
                // the dialogue from opening while the hub is still coming in.
                MainScene.RunUntil(() => SceneManager.GetSceneByName("HubUI").isLoaded && !hub.IsAnimating, "the hub");
                scene.Resolve<ModalDialogueManager>().CreateNotificationDialogue("title", "description");
                MainScene.RunUntil(() => GameObject.Find(NotificationDialogue) != null, "the dialogue");

                // The first back closes only the dialogue, and the hub stays loaded until the
                // second.
                MainScene.Command("back");
                MainScene.RunUntil(() => GameObject.Find(NotificationDialogue) == null, "the dialogue closed");
                Assert.True(SceneManager.GetSceneByName("HubUI").isLoaded);
                MainScene.Command("back");
                MainScene.RunUntil(() => !SceneManager.GetSceneByName("HubUI").isLoaded, "the hub closed");
            }
        }

        [Fact]
        public void ADialoguesButtonTappedAgainWhileItClosesAnswersOnlyOnce()
        {
            using (var scene = new MainScene())
            {
                int answers = 0;
                // Each call of the callback adds one to answers, so a second answer would show up
                // as 2.
                scene.Resolve<ModalDialogueManager>().CreateNotificationDialogue("title", "description", false, accepted => answers++);
                MainScene.RunUntil(() => GameObject.Find(NotificationDialogue) != null, "the dialogue");

                Assert.True(EngineStandIn.Click(NotificationDialogue + "/Confirm"));
                // The panel is still animating out when the second tap lands.
                Assert.True(EngineStandIn.Click(NotificationDialogue + "/Confirm"));
                // One second covers the closing animation in which the second tap landed.
                EngineStandIn.RunSeconds(1);

                Assert.Equal(1, answers);
                Assert.Null(GameObject.Find(NotificationDialogue));
            }
        }

        [Fact]
        public void AnErrorDialoguesRestartGoesThroughTheLoginSceneBackIntoTheGame()
        {
            using (var scene = new MainScene())
            {
                // What the remote error handler's restart dialogue does when answered.
                scene.Resolve<GameLoadManager>().Restart();
                MainScene.RunUntil(() => SceneManager.GetSceneByName(Host.Start.LoginScene).isLoaded, "the login scene");
                // FindObjectOfType returns null until the new GameManager exists; the ?. and ==
                // true treat that case as not started yet.
                MainScene.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameManager>()?.GetComponent<StartableManager>().IsGameStarted() == true, "the game again");
            }
        }

        [Fact]
        public void ALoadAnsweredWithAMaintenanceFlagAndNoErrorCodeShowsTheReloadDialogue()
        {
            using (var scene = new MainScene())
            {
                // The game stops saving its own record; the server's record moves on to a newer
                // save in maintenance, whose replies carry no error code.
                scene.Resolve<PersistenceManager>().StopSaveLoop();
                // With the save loop stopped and no reply pending, no save from the game can move
                // the record on before the test's own record is written.
                MainScene.RunUntilAnswered();
                UserGame<CatCafePublicData> current = scene.Resolve<PlayerAccountManager>().UserGameData;
                // The record keeps the current id and save_seq but sets the maintenance flag.
                var record = new UserGame<CatCafePublicData> { id = current.id, save_seq = current.save_seq, maintenance = true };
                bool stored = false;
                scene.Resolve<PlatformServer<WorldInstance, CatCafePublicData>>().SaveUser(null, record, (string)null, reply => stored = true);
                MainScene.RunUntil(() => stored, "the record stored");

                // Loading after the server record has changed is what brings up the error dialogue
                // checked below.
                scene.Resolve<PersistenceManager>().LoadGame();
                MainScene.RunUntil(() => GameObject.Find(ErrorDialogue) != null, "the error dialogue");
                // The restart dialogue, not the one for an unexpected error.
                Assert.Equal("Reload needed", GameObject.Find(ErrorDialogue + "/Title").GetComponent<Text>().text);
            }
        }

        /// <summary>
        /// The stop is made only after every reply has arrived. The returned platform server lets
        /// callers check IsOnline.
        /// </summary>
        static PlatformServer<WorldInstance, CatCafePublicData> LoseTheServer(MainScene scene)
        {
            // A request in progress when the stand-in stops gets an empty answer (an error dialogue of its own).
            MainScene.RunUntilAnswered();
            scene.Server.Stop();
            return scene.Resolve<PlatformServer<WorldInstance, CatCafePublicData>>();
        }

        /// <summary>
        /// Returns the project-wide container, which outlives the main scene's own container.
        /// </summary>
        static Zenject.DiContainer ProjectContext()
        {
            return Zenject.ProjectContext.Instance.Container;
        }
    }
}
