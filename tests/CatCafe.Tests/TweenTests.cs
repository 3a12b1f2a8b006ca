using CatCafe.UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class TweenTests
    {
        [Fact]
        public void ProgressBarWaitsForItsOneSecondFillTweenBeforeShowingTheGreenBar()
        {
            EngineStandIn.Reset();
            var root = new GameObject("ProgressBar");
            new GameObject("StaticBar").AddComponent<Image>().transform.SetParent(root.transform);
            new GameObject("GreenBar").AddComponent<Image>().transform.SetParent(root.transform);
            var bar = root.AddComponent<AnimatedProgressBar>();

            bar.StartCoroutine(bar.AnimateProgressBarOverTime(0f, 1f, 5f));
            EngineStandIn.RunSeconds(0.5f);
            Assert.InRange(bar.StaticBar.fillAmount, 0.7f, 0.8f);   // OutQuad, the default ease: 0.75 at half time
            EngineStandIn.RunSeconds(0.45f);
            Assert.False(bar.ProgressBarHasFinished);
            Assert.False(bar.GreenBar.gameObject.activeSelf);
            Assert.True(bar.StaticBar.fillAmount < 1f);

            // The elapsed time comes to 0.5 + 0.45 + 0.15 = 1.1 seconds, just past the one-second
            // fill.
            EngineStandIn.RunSeconds(0.15f);
            Assert.True(bar.ProgressBarHasFinished);
            Assert.True(bar.GreenBar.gameObject.activeSelf);
            Assert.Equal(1f, bar.StaticBar.fillAmount);
        }
    }
}
