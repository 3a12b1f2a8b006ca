/*
 * Checks TextEffects with ColorEbb on a child TextMesh. Alpha follows 0.4·sin(2t)+0.6 over frames,
 * green stays unchanged, and updates stop once the label is destroyed.
 */
using CatCafe.Effects;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class EngineTests
    {
        [Fact]
        public void TextEffectsEbbsItsTextsEveryFrameUntilDestroyed()
        {
            EngineStandIn.Reset();
            var label = new GameObject("Label");
            var effects = label.AddComponent<TextEffects>();
            effects.ColorEbb = true;
            var text = new GameObject("Text");
            text.transform.SetParent(label.transform);
            var mesh = text.AddComponent<TextMesh>();
            mesh.color = new Color(1f, 0.5f, 0.25f, 1f);

            EngineStandIn.RunFrame();          // Start finds the TextMesh under it
            effects.RestartEffect();           // its coroutine runs to the first yield at once
            // At t = 0, sin is 0, so alpha is 0.6.
            Assert.Equal(0.6f, mesh.color.a, 3);

            EngineStandIn.RunFrames(3);
            float step = EngineStandIn.FrameStep;
            // Three frames later, t = 3·FrameStep.
            Assert.Equal(0.4f * Mathf.Sin(3 * step * 2f) + 0.6f, mesh.color.a, 3);
            Assert.Equal(0.5f, mesh.color.g);

            Object.Destroy(label);
            EngineStandIn.RunFrame();
            float last = mesh.color.a;
            EngineStandIn.RunFrames(2);
            Assert.True(label == null);
            // The alpha from the frame of the Destroy holds afterwards.
            Assert.Equal(last, mesh.color.a);
        }
    }
}
