using System.IO;
using CatCafe.Enums;
using CatCafe.Managers;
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
        const string Buttons = "SnapshotModeUI/SnapshotCanvas/ResizableCanvas/SideButtons/";
        const string ShareDialogue = "MainUI/ModalCanvas/ModalDialogueContainer/SnapshotShareDialogue";
        const string Thanks = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel";

        [Fact]
        public void ASnapshotIsTakenSharedOnceForTheIncentiveAndTheModeCloses()
        {
            using (var scene = new MainScene())
            {
                var inventory = scene.Resolve<InventoryManager>();
                Assert.Null(GameObject.Find(SnapshotButton));
                // Level 3, as a level-up event announces it (the level-up dialogue left out).
                scene.Resolve<WorldManager>().GetInventory().Level = 3;
                inventory.OnPlayerLevelUp(3);
                scene.Resolve<ShareIncentiveManager>().ForceIncentivisedShareRewardActive();
                MainScene.RunUntil(() => GameObject.Find(SnapshotButton) != null, "the snapshot button");

                Command(SnapshotButton);
                MainScene.RunUntil(() => SceneManager.GetSceneByName("SnapshotModeUI").isLoaded && GameObject.Find(Buttons + "ShutterButton") != null, "snapshot mode");
                Assert.True(scene.Resolve<PermissionManager>().IsStoragePermissionGranted());

                Command("drag SnapshotModeUI/SnapshotCanvas/ResizableCanvas/SnapshotWidget -100,50");
                Command(Buttons + "SmallCameraButton");
                Command(Buttons + "ShutterButton");
                MainScene.RunUntil(() => GameObject.Find(ShareDialogue) != null, "the share dialogue");
                Assert.True(File.Exists(Path.Combine(_dataPath, "MyCatCafe.png")));

                long coins = inventory.GetCurrency(Currency.SC);
                Command(ShareDialogue + "/Container/ButtonGroup/TwitterButton");
                MainScene.RunUntil(() => inventory.GetCurrency(Currency.SC) > coins, "the share incentive");
                long rewarded = inventory.GetCurrency(Currency.SC);
                MainScene.RunUntil(() => GameObject.Find(Thanks) != null, "the thanks for sharing");
                Command(Thanks + "/Confirm");

                Command(Buttons + "ShutterButton");
                MainScene.RunUntil(() => GameObject.Find(ShareDialogue) != null, "the share dialogue again");
                Command(ShareDialogue + "/Container/ButtonGroup/TwitterButton");
                EngineStandIn.RunFrames(30);
                Assert.Equal(rewarded, inventory.GetCurrency(Currency.SC));

                Command(Buttons + "CloseButton");
                MainScene.RunUntil(() => !SceneManager.GetSceneByName("SnapshotModeUI").isLoaded, "snapshot mode closed");
            }
        }

        static void Command(string line)
        {
            EngineStandIn.Deliver(Host.Program.Command(line));
            EngineStandIn.RunFrames(20);
        }
    }
}
