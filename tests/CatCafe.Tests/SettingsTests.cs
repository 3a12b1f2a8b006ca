using CatCafe.CustomerViewer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The settings scene, the dev menu, the debug hooks and the customer viewer, driven by taps as
    /// a player or developer gives them.
    /// </summary>
    [Collection("Engine")]
    public class SettingsTests : EngineTest
    {
        const string Skins = "CustomerViewer/Controllers/Skins";

        [Fact]
        public void CustomerViewerArrowsChangeParts()
        {
            Host.Start.Register("http://127.0.0.1:1", false);
            SceneManager.LoadScene(Host.Start.CustomerViewerScene);
            EngineStandIn.RunFrames(2);
            Text value = GameObject.Find(Skins + "/PartValue").GetComponent<Text>();
            Assert.StartsWith("ID: Skins_1", value.text);

            Assert.True(EngineStandIn.Click(Skins + "/R_Arrow"));
            Assert.StartsWith("ID: Skins_2", value.text);
            Assert.True(EngineStandIn.Click(Skins + "/L_Arrow"));
            Assert.True(EngineStandIn.Click(Skins + "/L_Arrow"));
            Assert.StartsWith("ID: Skins_3", value.text);
            Assert.True(EngineStandIn.Click(Skins + "/HideButton"));
            Assert.Equal("", value.text);
        }
    }
}
