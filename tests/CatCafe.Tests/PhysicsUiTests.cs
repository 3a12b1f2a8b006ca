/*
 * Exercises the login modal dialogue on a hand-built hierarchy, including showing it again from
 * inside its own accept callback. It also checks that furniture colliders answer overlap queries
 * and taps only while the furniture view is open. The dialogue tests build their object tree in
 * LoginDialog and click buttons by path through EngineStandIn. The furniture test runs inside a
 * full MainScene and resolves its managers from it.
 */
using System;
using System.IO;
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.ModalDialogue;
using CatCafe.UI.UIButton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class PhysicsUiTests : EngineTest
    {
        [Fact]
        public void LoginDialogButtonsRunOnlyTheirOwnCallbackOnceAndClose()
        {
            var dialog = LoginDialog();
            GameObject root = dialog.gameObject;
            int accepted = 0, cancelled = 0;

            dialog.Show("Title", "Text", () => accepted++, () => cancelled++, true, false);
            // Accept runs only the accept callback and hides the root. A second click on the now
            // hidden button is refused and returns false.
            Assert.True(EngineStandIn.Click("LoginDialog/AcceptButton"));
            Assert.Equal((1, 0), (accepted, cancelled));
            Assert.False(root.activeSelf);
            Assert.False(EngineStandIn.Click("LoginDialog/AcceptButton"));

            dialog.Show("Title", "Text", () => accepted++, () => cancelled++, true, true);
            // With the last argument true, the ErrorBackground child is switched on.
            Assert.True(root.transform.Find("ErrorBackground").gameObject.activeSelf);
            Assert.True(EngineStandIn.Click("LoginDialog/CancelButton"));
            Assert.Equal((1, 1), (accepted, cancelled));
        }

        [Fact]
        public void AnAcceptThatShowsTheLoginDialogAgainLeavesItOpenWithTheNewCallback()
        {
            var dialog = LoginDialog();
            GameObject root = dialog.gameObject;
            int retried = 0;

            // A retry that fails again shows the dialog once more from inside the accept.
            dialog.Show("Error", "Retry?", () => dialog.Show("Error", "Retry?", () => retried++, false, true), false, true);
            Assert.True(EngineStandIn.Click("LoginDialog/AcceptButton"));
            Assert.True(root.activeSelf);
            Assert.Equal(0, retried);

            Assert.True(EngineStandIn.Click("LoginDialog/AcceptButton"));
            Assert.Equal(1, retried);
            Assert.False(root.activeSelf);
        }

        static ModalDialogueLoginScreen LoginDialog()
        {
            var root = new GameObject("LoginDialog");
            // The child names are the ones the tests click by path and inspect, each with the UI
            // component it is given here.
            foreach (var (name, type) in new[] { ("ErrorBackground", typeof(Image)), ("ModalBackground", typeof(Image)),
                ("Title", typeof(Text)), ("Description", typeof(Text)), ("AcceptButton", typeof(Button)), ("CancelButton", typeof(Button)) })
            {
                var child = new GameObject(name);
                child.AddComponent(type);
                child.transform.SetParent(root.transform);
            }
            // Active when added: Awake and OnEnable both wire the buttons.
            return root.AddComponent<ModalDialogueLoginScreen>();
        }

        [Fact]
        public void FurnitureTakesTapsOnlyWhileTheFurnitureViewIsOpen()
        {
            using (var scene = new MainScene())
            {
                FurnitureInstance chair = scene.Resolve<WorldManager>().GetAllFurnitureInWorld().Single(f => f.ItemID == "FURN_002");
                var spot = new Vector2(chair.PositionX, chair.PositionY);
                // Only colliders carrying a FurnitureBehaviour within 0.1 of the chair's stored
                // position count, so other objects under the same spot are ignored.
                Func<Collider2D[]> piecesUnderFinger = () => Physics2D.OverlapCircleAll(spot, 0.1f).Where(c => c.GetComponent<FurnitureBehaviour>() != null).ToArray();
                bool selected = false;
                scene.Resolve<FurnitureManager>().OnFurnitureSelected += (sender, e) => selected = e.FurnitureInstance == chair;
                EngineStandIn.RunFrame();

                // In play, a finger on the chair passes through to the cats and customers.
                Assert.Empty(piecesUnderFinger());

                // The menu bar's furniture button opens the furniture view: the pieces take taps,
                // and a tap on the chair selects it.
                UnityEngine.Object.FindObjectOfType<FurnitureInventoryButtonDisplay>().OnFurnitureInventoryButtonClickedHandler();
                Collider2D hit = Assert.Single(piecesUnderFinger());
                Assert.Same(chair.Behaviour, hit.GetComponent<FurnitureBehaviour>());
                var tap = new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(spot) };
                // Down and up go straight to the chair's EventTrigger at the chair's screen point.
                // Together they must select its GameObject in the EventSystem and raise
                // OnFurnitureSelected for this chair.
                hit.GetComponent<EventTrigger>().OnPointerDown(tap);
                hit.GetComponent<EventTrigger>().OnPointerUp(tap);
                Assert.Same(hit.gameObject, EventSystem.current.currentSelectedGameObject);
                Assert.True(selected);

                // Hiding the scroll view closes the furniture view, after which the chair's
                // collider no longer answers the overlap.
                scene.Resolve<ItemSelectionScrollViewManager>().HideScrollView();
                Assert.Empty(piecesUnderFinger());
            }
        }
    }
}
