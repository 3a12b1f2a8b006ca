using System;
using System.IO;
using CatCafe.Injection;
using CatCafe.Managers;
using UnityEngine;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The game's managers through the code that uses them: the clock's cheat offset as the VIP
    /// schedule reads it, and the save loop that runs as a UnityTaskManager task.
    /// </summary>
    [Collection("Engine")]
    public class ManagerTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "catcafe-managers-" + Guid.NewGuid().ToString("N"));

        public ManagerTests()
        {
            Directory.CreateDirectory(_dataPath);
            Environment.SetEnvironmentVariable("CATCAFE_PERSISTENT_DATA_PATH", _dataPath);
            EngineStandIn.Reset();
        }

        public void Dispose()
        {
            EngineStandIn.Reset();
            Directory.Delete(_dataPath, true);
        }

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
    }
}
