using System;
using System.IO;
using UnityEngine;

namespace CatCafe.Tests
{
    /// <summary>
    /// A test on the engine stand-in: a fresh engine and a fresh persistent data folder for each test.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string _dataPath = Path.Combine(Path.GetTempPath(), "catcafe-test-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Directory.CreateDirectory(_dataPath);
            Environment.SetEnvironmentVariable("CATCAFE_PERSISTENT_DATA_PATH", _dataPath);
            EngineStandIn.Reset();
        }

        public virtual void Dispose()
        {
            MainScene.RunUntilAnswered();
            EngineStandIn.Reset();
            Directory.Delete(_dataPath, true);
        }
    }
}
