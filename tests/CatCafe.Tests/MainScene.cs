using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CatCafe.Managers;
using PlatformServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The program as it starts: the start's scene builders against the server stand-in, the
    /// login scene on a new device (privacy terms accepted as a player taps them), then frames
    /// until the main scene's game has started. Managers come from the main scene's container.
    /// </summary>
    internal sealed class MainScene : IDisposable
    {
        // The server serves the start's DLC (copied beside the tests), as it does for the program.
        private readonly StandInServer _server = StandInServer.StartOnFreePort(Path.Combine(AppContext.BaseDirectory, "DLC"));

        public DiContainer Container { get; private set; }

        public StandInServer Server { get { return _server; } }

        /// <param name="setUpServer">What the server holds before the game asks it (its settings come at login).</param>
        /// <param name="developer">A developer build, as the host's --dev starts it.</param>
        public MainScene(Action<StandInServer> setUpServer = null, bool developer = false, bool downloadDLC = false)
        {
            setUpServer?.Invoke(_server);
            Host.Start.Register(_server.Url, downloadDLC, developer);
            SceneManager.LoadScene(Host.Start.LoginScene);
            RunUntil(() => GameObject.Find("ModalDialogueGDPR/Submit") != null, "the privacy terms");
            EngineStandIn.Click("ModalDialogueGDPR/Toggle");
            EngineStandIn.Click("ModalDialogueGDPR/Submit");
            RunUntil(() => SceneManager.GetSceneByName(Host.Start.MainScene).isLoaded, "the main scene");
            Container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            StartableManager startableManager = Container.Resolve<StartableManager>();
            RunUntil(startableManager.IsGameStarted, "the game start");
        }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>A console line as the host gives it, inside the frame loop, and the frames it takes.</summary>
        public static void Command(string line)
        {
            EngineStandIn.Deliver(Host.Program.Command(line));
            EngineStandIn.RunFrames(20);
        }

        /// <summary>Frames, paced to the server's replies, until the condition holds.</summary>
        public static void RunUntil(Func<bool> condition, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(60))
                {
                    throw new TimeoutException("The program did not reach " + what);
                }
                EngineStandIn.RunFrame();
                Thread.Sleep(1);
            }
        }

        /// <summary>Frames until every request the game made has had its reply, so none is left to a later server or test.</summary>
        public static void RunUntilAnswered()
        {
            RunUntil(() => CI.HttpClient.HttpClient.Pending == 0, "the replies to its requests");
        }

        public void Dispose()
        {
            RunUntilAnswered();
            _server.Dispose();
        }
    }
}
