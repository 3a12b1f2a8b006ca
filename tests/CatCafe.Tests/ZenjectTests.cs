/*
 * Builds a ProjectContext by hand, with GlobalSettings and GlobalInstaller on the same GameObject,
 * then resolves GameLoadManager. Using reflection, it checks that each of the manager's private
 * dependency fields holds the very instance the container gives out. It then destroys the context
 * object and, after one frame, checks that ProjectContext.Instance is a new one.
 */
using System;
using System.IO;
using System.Reflection;
using CatCafe.Data;
using CatCafe.Injection;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using UPlatform;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class ZenjectTests : EngineTest
    {
        private static object Field(object target, string name)
        {
            // The private field is read by exact name; if the name is wrong, GetField returns null
            // and GetValue throws NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        [Fact]
        public void GlobalInstallerGivesGameLoadManagerItsManagers()
        {
            var projectObject = new GameObject("ProjectContext");
            GlobalSettings settings = projectObject.AddComponent<GlobalSettings>();
            projectObject.AddComponent<GlobalInstaller>();
            ProjectContext context = projectObject.AddComponent<ProjectContext>();

            DiContainer container = ProjectContext.Instance.Container;
            GameLoadManager gameLoadManager = container.Resolve<GameLoadManager>();

            // Instance must be the component added above, not a context made elsewhere.
            Assert.Same(context, ProjectContext.Instance);
            // Two resolves yield one object, so GameLoadManager is bound as a single instance.
            Assert.Same(gameLoadManager, container.Resolve<GameLoadManager>());
            // The settings field holds the component itself.
            Assert.Same(settings, Field(gameLoadManager, "_globalSettings"));
            Assert.Same(container.Resolve<DLCManager>(), Field(gameLoadManager, "_dlcManager"));
            Assert.Same(container.Resolve<LoginManager>(), Field(gameLoadManager, "_loginManager"));
            Assert.Same(container.Resolve<PlayerAccountManager>(), Field(gameLoadManager, "_playerAccountManager"));
            Assert.Same(container.Resolve<PersistenceManager>(), Field(gameLoadManager, "_persistenceManager"));
            Assert.Same(container.Resolve<PlatformServer<WorldInstance, CatCafePublicData>>(), Field(gameLoadManager, "_platformServer"));
            Assert.Same(container.Resolve<DataManager>(), Field(gameLoadManager, "_dataManager"));
            Assert.Same(container.Resolve<PlatformSettingsManager>(), Field(gameLoadManager, "_platformSettingsManager"));
            Assert.Same(container.Resolve<AnalyticsManager>(), Field(gameLoadManager, "_analyticsManager"));

            // What ErrorHandlerManager relies on: once the project context is destroyed, a new one is made.
            UnityEngine.Object.Destroy(ProjectContext.Instance.gameObject);
            // Unity's Destroy takes effect at the end of the frame, so a frame must run before
            // Instance is read again.
            EngineStandIn.RunFrame();
            Assert.NotSame(context, ProjectContext.Instance);
        }
    }
}
