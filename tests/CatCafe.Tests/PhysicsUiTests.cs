using System;
using CatCafe.UI.ModalDialogue;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class PhysicsUiTests : IDisposable
    {
        public PhysicsUiTests() { EngineStandIn.Reset(); }

        public void Dispose() { EngineStandIn.Reset(); }

        [Fact]
        public void LoginDialogButtonsRunOnlyTheirOwnCallbackOnceAndClose()
        {
            var root = new GameObject("LoginDialog");
            foreach (var (name, type) in new[] { ("ErrorBackground", typeof(Image)), ("ModalBackground", typeof(Image)),
                ("Title", typeof(Text)), ("Description", typeof(Text)), ("AcceptButton", typeof(Button)), ("CancelButton", typeof(Button)) })
            {
                var child = new GameObject(name);
                child.AddComponent(type);
                child.transform.SetParent(root.transform);
            }
            // Active when added: Awake and OnEnable both wire the buttons.
            var dialog = root.AddComponent<ModalDialogueLoginScreen>();
            int accepted = 0, cancelled = 0;

            dialog.Show("Title", "Text", () => accepted++, () => cancelled++, true, false);
            Assert.True(EngineStandIn.Click("LoginDialog/AcceptButton"));
            Assert.Equal((1, 0), (accepted, cancelled));
            Assert.False(root.activeSelf);
            Assert.False(EngineStandIn.Click("LoginDialog/AcceptButton"));

            dialog.Show("Title", "Text", () => accepted++, () => cancelled++, true, true);
            Assert.True(root.transform.Find("ErrorBackground").gameObject.activeSelf);
            Assert.True(EngineStandIn.Click("LoginDialog/CancelButton"));
            Assert.Equal((1, 1), (accepted, cancelled));
        }
    }
}
