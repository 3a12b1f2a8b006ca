using System;
using CatCafe.Animators;
using CatCafe.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class MakerTests : IDisposable
    {
        public MakerTests() { EngineStandIn.Reset(); }
        public void Dispose() { EngineStandIn.Reset(); }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        [Fact]
        public void ExpansionLockFindsItsRendererAndLabelByNameAtAnyDepth()
        {
            var root = new GameObject("ExpansionLock");
            var renderer = Child(Child(root, "Offset"), "LockRenderer");
            var canvas = Child(renderer, "Canvas");
            canvas.AddComponent<Canvas>();
            var label = Child(Child(canvas, "Panel"), "LevelText").AddComponent<Text>();
            renderer.AddComponent<ExpansionLockRenderer>();
            var expansionLock = root.AddComponent<ExpansionLockBehaviour>();

            expansionLock.UpdateLabel("12");
            expansionLock.SetVisible(false);

            Assert.Equal("12", label.text);
            Assert.False(canvas.activeSelf);
        }
    }
}
