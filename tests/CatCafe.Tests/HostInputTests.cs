using System;
using System.Collections.Generic;
using System.IO;
using CatCafe.Data;
using CatCafe.Hub;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using PlatformServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UPlatform;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The console's input as the host carries it out inside the frame loop (Host.Program.Command), on the main scene
    /// as the host builds it.
    /// </summary>
    [Collection("Engine")]
    public class HostInputTests : EngineTest
    {
        /// <summary>
        /// The tests pass this bare object path as a command line and treat it as a tap on the
        /// to-do button, both to open the hub and to close it.
        /// </summary>
        const string ToDoButton = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ToDoButton";

        /// <summary>
        /// Does what MainScene.Command does. The assertions that follow rely on the twenty frames
        /// having run after the command.
        /// </summary>
        static void Run(string line)
        {
            EngineStandIn.Deliver(Host.Program.Command(line));
            EngineStandIn.RunFrames(20);
        }

        [Fact]
        public void ADragOnTheCameraPannerMovesTheCamera()
        {
            using (new MainScene())
            {
                Vector3 before = Camera.main.transform.position;
                // A drag of -200 on x must leave the camera further right than it started.
                Run("drag Main Camera/CameraPanner -200,0");
                Assert.True(Camera.main.transform.position.x > before.x);
            }
        }

        [Fact]
        public void TheToDoButtonLoadsTheHubOverTheMainSceneAndATapOrBackClosesIt()
        {
            using (var scene = new MainScene())
            {
                HubUIController hub = scene.Resolve<HubUIController>();

                // Both conditions also wait for the hub's animation to end, so the next command is
                // only sent once the transition has finished.
                Func<bool> shown = () => SceneManager.GetSceneByName("HubUI").isLoaded && !hub.IsAnimating;
                Func<bool> hidden = () => !SceneManager.GetSceneByName("HubUI").isLoaded && !hub.IsAnimating;
                Run(ToDoButton);
                MainScene.RunUntil(shown, "the hub shown");
                // The hub's root behaviour came from the main scene's container (its shelf controller is bound there).
                Assert.IsType<HubUIBehaviour>(hub.UIBehaviour);
                // The main scene is still loaded, so the hub scene is loaded next to it rather
                // than in its place.
                Assert.True(SceneManager.GetSceneByName(Host.Start.MainScene).isLoaded);

                Run(ToDoButton);
                MainScene.RunUntil(hidden, "the hub closed by a tap");
                Run(ToDoButton);
                MainScene.RunUntil(shown, "the hub shown again");
                Run("back");
                MainScene.RunUntil(hidden, "the hub closed by back");
            }
        }

        [Fact]
        public void TheSecondOfTheDevicesAccountsIsTappedByItsPlaceAmongItsSiblings()
        {
            using (StandInServer server = StandInServer.StartOnFreePort())
            {
                // Two games played on this device before a reinstall.
                string device = SystemInfo.deviceUniqueIdentifier;
                var client = new PlatformServer<WorldInstance, CatCafePublicData>(server.Url);
                // Each login's reply arrives through a callback during frames, so the test runs
                // frames until both callbacks have counted.
                int logins = 0;
                client.Login(device, "guest-first", device, (int)Constants.AccountTypes.GUEST, null, d => logins++);
                client.Login(device, "guest-second", device, (int)Constants.AccountTypes.GUEST, null, d => logins++);
                MainScene.RunUntil(() => logins == 2, "the earlier logins");

                // The second argument, false, is the DLC download flag that MainScene also passes
                // through.
                Host.Start.Register(server.Url, false);
                SceneManager.LoadScene(Host.Start.LoginScene);
                // The "[2]" index picks the second card among its siblings of that name. The plain
                // path finds the first card, and the assertion below checks that the two cards
                // hold different accounts.
                const string second = "DeviceAccounts/Cards/DeviceAccountCard[2]";
                MainScene.RunUntil(() => EngineStandIn.Find(second) != null, "the device's accounts");
                string account = EngineStandIn.Find(second).GetComponent<DeviceAccountCard>().AccountID;
                Assert.NotEqual(account, EngineStandIn.Find("DeviceAccounts/Cards/DeviceAccountCard").GetComponent<DeviceAccountCard>().AccountID);

                Run(second);
                PlayerAccountManager player = ProjectContext.Instance.Container.Resolve<PlayerAccountManager>();
                // Passes only once the signed-in account is the one shown on the second card.
                MainScene.RunUntil(() => player.AccountInformation != null && player.AccountInformation.AccountID == account, "the second account's login");
            }
        }

        [Fact]
        public void TheWorldsTappableObjectsAreListedAndLookReadsADialogue()
        {
            using (var scene = new MainScene())
            {
                CustomerTests.ArrivingCustomer(scene);
                // World targets are listed by their game object names, so the clones of the
                // customer and the cat appear here.
                Assert.Contains("CustomerBehaviour(Clone)", Host.Program.WorldTargets());
                Assert.Contains("CatBehaviour(Clone)", Host.Program.WorldTargets());

                scene.Resolve<ModalDialogueManager>().CreateAlertDialogue("Oops", "Try again later.");
                var console = new StringWriter();
                // Console.Out is swapped for a StringWriter only while "look" runs, and is
                // restored before the assertions read what it printed.
                TextWriter before = Console.Out;
                Console.SetOut(console);
                Run("look MainUI/ModalCanvas");
                Console.SetOut(before);
                Assert.Contains("Title: \"Oops\"", console.ToString());
                Assert.Contains("Description: \"Try again later.\"", console.ToString());
            }
        }

        [Fact]
        public void PauseSavesResumeGoesOnAndQuitSaves()
        {
            using (var scene = new MainScene())
            {
                var saves = new List<string>();
                Application.logMessageReceived += (message, trace, type) =>
                {
                    if (message.StartsWith("Saved Data at")) saves.Add(message);
                };
                // Only the pause saves: no save loop, and the start's saves are done.
                scene.Resolve<PersistenceManager>().StopSaveLoop();
                // Earlier requests are answered before the list is cleared, so a save from the
                // start cannot be counted as the pause's save.
                MainScene.RunUntilAnswered();
                saves.Clear();

                Run("pause");
                MainScene.RunUntil(() => saves.Count > 0, "the pause save");
                bool resumed = false;
                scene.Resolve<GamePauseManager>().OnGameResumed += () => resumed = true;
                Run("resume");
                // Checked without running extra frames: the resume event fires within Run's own
                // frames.
                Assert.True(resumed);

                saves.Clear();
                Run("quit");
                Assert.True(EngineStandIn.QuitRequested);
                MainScene.RunUntil(() => saves.Count > 0, "the quit save");
            }
        }
    }
}
