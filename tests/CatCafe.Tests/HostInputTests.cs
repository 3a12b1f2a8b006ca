using System;
using System.Collections.Generic;
using System.Threading;
using CatCafe.Hub;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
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
        const string ToDoButton = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ToDoButton";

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

                Func<bool> shown = () => SceneManager.GetSceneByName("HubUI").isLoaded && !hub.IsAnimating;
                Func<bool> hidden = () => !SceneManager.GetSceneByName("HubUI").isLoaded && !hub.IsAnimating;
                Run(ToDoButton);
                MainScene.RunUntil(shown, "the hub shown");
                // The hub's root behaviour came from the main scene's container (its shelf controller is bound there).
                Assert.IsType<HubUIBehaviour>(hub.UIBehaviour);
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
        public void PauseSavesAndResumeGoesOn()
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
                MainScene.RunUntil(() => saves.Count > 0, "the start's save");
                Thread.Sleep(500);
                EngineStandIn.RunFrames(5);
                saves.Clear();

                Run("pause");
                MainScene.RunUntil(() => saves.Count > 0, "the pause save");
                bool resumed = false;
                scene.Resolve<GamePauseManager>().OnGameResumed += () => resumed = true;
                Run("resume");
                Assert.True(resumed);
            }
        }
    }
}
