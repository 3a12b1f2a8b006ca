/*
 * Runs snapshot mode end to end inside a MainScene. The first test raises the player to level 3 so
 * the side button appears, opens the SnapshotModeUI scene, moves and resizes the widget, then
 * shoots and shares. It checks that the share reward is paid once: a second share leaves coins at
 * the rewarded amount, while the TakeSnapshot count still reaches 2. The second test narrows the
 * camera bounds and checks that the large camera saves a picture. The third builds a cat
 * interaction with a waiting customer and matches it against a photo objective.
 */
using System.IO;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.SnapshotSharing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// Snapshot mode (the SnapshotModeUI scene over the main scene) and sharing, from the side button a level 3
    /// player sees, through the console's taps and drags.
    /// </summary>
    [Collection("Engine")]
    public class SnapshotTests : EngineTest
    {
        const string SnapshotButton = "MainUI/SideButtonsCanvas/Snapshot/SnapshotButton";
        const string Widget = "SnapshotModeUI/SnapshotCanvas/ResizableCanvas/SnapshotWidget";
        /// <summary>
        /// These are hierarchy paths for GameObject.Find; this one ends in a slash so button names
        /// can be appended to it.
        /// </summary>
        const string Buttons = "SnapshotModeUI/SnapshotCanvas/ResizableCanvas/SideButtons/";
        const string ShareDialogue = "MainUI/ModalCanvas/ModalDialogueContainer/SnapshotShareDialogue";
        const string Thanks = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel";

        [Fact]
        public void ASnapshotIsTakenSharedOnceForTheIncentiveAndTheModeCloses()
        {
            using (var scene = new MainScene())
            {
                var inventory = scene.Resolve<InventoryManager>();
                // The button is absent below level 3, so its later appearance comes from the
                // level-up.
                Assert.Null(GameObject.Find(SnapshotButton));
                // Level 3, as a level-up event announces it (the level-up dialogue left out).
                scene.Resolve<WorldManager>().GetInventory().Level = 3;
                inventory.OnPlayerLevelUp(3);
                // Forcing the share incentive active is what makes the first share pay; without
                // it, the coin wait below would time out.
                scene.Resolve<ShareIncentiveManager>().ForceIncentivisedShareRewardActive();
                MainScene.RunUntil(() => GameObject.Find(SnapshotButton) != null, "the snapshot button");

                MainScene.Command(SnapshotButton);
                // Both conditions are awaited, the scene loaded and its shutter findable, before
                // any button command is sent into it.
                MainScene.RunUntil(() => SceneManager.GetSceneByName("SnapshotModeUI").isLoaded && GameObject.Find(Buttons + "ShutterButton") != null, "snapshot mode");
                Assert.True(scene.Resolve<PermissionManager>().IsStoragePermissionGranted());

                var widget = GameObject.Find(Widget).GetComponent<SnapshotWidget>();
                // The position is recorded before the drag so the NotEqual below can show that the
                // drag moved the widget.
                Vector3 framed = widget.transform.position;
                MainScene.Command("drag " + Widget + " -100,50");
                MainScene.Command(Buttons + "SmallCameraButton");
                Assert.NotEqual(framed, widget.transform.position);
                Assert.Equal(SnapshotCameraSize.Small, widget.CurrentSize);
                MainScene.Command(Buttons + "ShutterButton");
                MainScene.RunUntil(() => GameObject.Find(ShareDialogue) != null, "the share dialogue");
                // The shot is saved as MyCatCafe.png under _dataPath, the data folder from
                // EngineTest.
                Assert.True(File.Exists(Path.Combine(_dataPath, "MyCatCafe.png")));

                // This is the SC baseline before sharing; the wait below passes on any increase
                // over it.
                long coins = inventory.GetCurrency(Currency.SC);
                MainScene.Command(ShareDialogue + "/Container/ButtonGroup/TwitterButton");
                MainScene.RunUntil(() => inventory.GetCurrency(Currency.SC) > coins, "the share incentive");
                // The rewarded amount is kept to show that the second share adds nothing.
                long rewarded = inventory.GetCurrency(Currency.SC);
                MainScene.RunUntil(() => GameObject.Find(Thanks) != null, "the thanks for sharing");
                // The thanks dialogue is confirmed before shooting again.
                MainScene.Command(Thanks + "/Confirm");

                MainScene.Command(Buttons + "ShutterButton");
                MainScene.RunUntil(() => GameObject.Find(ShareDialogue) != null, "the share dialogue again");
                MainScene.Command(ShareDialogue + "/Container/ButtonGroup/TwitterButton");
                // A fixed 30 frames is run instead of a RunUntil, because the expected outcome is
                // no change, and waiting for an increase would only time out.
                EngineStandIn.RunFrames(30);
                Assert.Equal(rewarded, inventory.GetCurrency(Currency.SC));
                // Both shutter presses count as TakeSnapshot events, though only the first share
                // paid.
                Assert.Equal(2, scene.Resolve<WorldManager>().GetEventCount(TrackedEvent.TakeSnapshot));

                MainScene.Command(Buttons + "CloseButton");
                MainScene.RunUntil(() => !SceneManager.GetSceneByName("SnapshotModeUI").isLoaded, "snapshot mode closed");
            }
        }

        [Fact]
        public void AFullCafeSnapshotOfACafeNarrowerThanTheScreenIsSaved()
        {
            using (var scene = new MainScene())
            {
                // A cafe four units wide, left of the middle: one frame shows all of it, and its right edge is inside the screen.
                var bounds = (RectTransform)scene.Resolve<CatCafe.CameraControl.CameraBounds>().transform;
                bounds.sizeDelta = new Vector2(4f, bounds.sizeDelta.y);
                bounds.position = new Vector3(-1f, bounds.position.y, bounds.position.z);
                scene.Resolve<WorldManager>().GetInventory().Level = 3;
                scene.Resolve<InventoryManager>().OnPlayerLevelUp(3);
                // No incentive is forced here; this test checks only that the full-cafe picture is
                // saved.
                MainScene.RunUntil(() => GameObject.Find(SnapshotButton) != null, "the snapshot button");

                MainScene.Command(SnapshotButton);
                MainScene.RunUntil(() => SceneManager.GetSceneByName("SnapshotModeUI").isLoaded && GameObject.Find(Buttons + "ShutterButton") != null, "snapshot mode");
                // The large camera takes its full-cafe picture as it is chosen.
                MainScene.Command(Buttons + "LargeCameraButton");
                // There is no wait for a condition: within 30 frames the file must exist and the
                // share dialogue must already be showing.
                EngineStandIn.RunFrames(30);
                Assert.True(File.Exists(Path.Combine(_dataPath, "MyCatCafe.png")));
                Assert.NotNull(GameObject.Find(ShareDialogue));
            }
        }

        [Fact]
        public void ACatServingACustomerMatchesThePhotoGoalOfACatWithACustomer()
        {
            using (var scene = new MainScene())
            {
                var customer = CustomerTests.ArrivingCustomer(scene);
                var cat = scene.Resolve<WorldManager>().GetCatForItemID("CAT_003");
                // The interaction is created only once the customer waits for service.
                MainScene.RunUntil(() => ((CatCafe.AI.CustomerAI)customer.Behaviour.AI).CurrentAction == CustomerAction.WaitForService, "the customer waiting");
                scene.Resolve<InteractionManager>().CreateNewCatInteraction(customer, cat);
                // The goal's objective (its data's interaction state) is met by what the shot finds of the serving cat.
                var objective = new CatCafe.Instances.SnapshotContentInstance("-", SnapshotObjectiveType.Cat, SnapshotInteractionState.Interacting);
                // The instance is built from the cat as it is at this moment, during its
                // interaction with the customer.
                Assert.True(objective.IsSatisfiedBy(new CatCafe.Instances.SnapshotContentInstance(cat)));
            }
        }
    }
}
