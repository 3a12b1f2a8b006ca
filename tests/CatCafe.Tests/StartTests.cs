using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CatCafe.Managers;
using PlatformServerStandIn;
using UnityEngine;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The start (host/Start.cs) run headless in-process against the server stand-in: a new player
    /// gives consent with the same tap the console gives, the main scene starts the game with the
    /// starting cat and saves it; started again, the returning player goes straight to the main
    /// scene with that save.
    /// </summary>
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        const string Consent = "ModalDialogueGDPR/Submit";

        readonly string _dataPath = Path.Combine(Path.GetTempPath(), "catcafe-start-" + Guid.NewGuid().ToString("N"));
        readonly StandInServer _server;

        public StartTests()
        {
            Environment.SetEnvironmentVariable("CATCAFE_PERSISTENT_DATA_PATH", _dataPath);
            EngineStandIn.Reset();
            // The host's DLC folder holds the asset bundles the game's art comes from (blank headless).
            _server = StandInServer.StartOnFreePort(Path.Combine(AppContext.BaseDirectory, "DLC"));
        }

        public void Dispose()
        {
            MainScene.RunUntilAnswered();
            EngineStandIn.Reset();
            _server.Dispose();
            Directory.Delete(_dataPath, true);
        }

        [Fact]
        public void NewPlayerConsentsAndComesBackToTheSavedGame()
        {
            StartGame();
            RunUntil(() => GameObject.Find(Consent) != null);
            Assert.True(EngineStandIn.Click(Consent));
            RunUntil(GameStarted);

            // The first-time delivery gives the starting cat a frame after the game starts.
            WorldManager world = Resolve<WorldManager>();
            RunUntil(() => world.GetAllCats().Any(cat => cat.ItemID == "CAT_003"));
            bool saved = false;
            Resolve<PersistenceManager>().SaveGame(() => saved = true);
            RunUntil(() => saved);

            // Without a tap: the local account and the consent saved with the game lead straight in.
            EngineStandIn.Reset();
            StartGame();
            RunUntil(GameStarted);
            Assert.Contains(Resolve<WorldManager>().GetAllCats(), cat => cat.ItemID == "CAT_003");
        }

        void StartGame()
        {
            Host.Start.Register(_server.Url, false);
            UnityEngine.SceneManagement.SceneManager.LoadScene(Host.Start.LoginScene);
        }

        static bool GameStarted()
        {
            GameManager gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
            return gameManager != null && gameManager.GetComponent<StartableManager>().IsGameStarted();
        }

        static T Resolve<T>()
        {
            return ProjectContext.Instance.Container.Resolve<T>();
        }

        /// <summary>Runs frames, a little slower than real time lets the server answer, until the condition holds.</summary>
        static void RunUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Assert.False(EngineStandIn.QuitRequested);
                EngineStandIn.RunFrame();
                Thread.Sleep(5);
            }
        }
    }
}
