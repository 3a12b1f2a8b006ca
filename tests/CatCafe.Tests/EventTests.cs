using System;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.InGameEvent;
using CatCafe.UI.UIButton;
using System.Linq;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// In-game events past level 5 (the event button and the event scene) and the mailbox's dialogue, driven through
    /// the main scene as a player taps them.
    /// </summary>
    [Collection("Engine")]
    public class InGameEventTests : EngineTest
    {
        static void Tap(string path) => ShopDeliveryTests.Tap(path);

        const string EventButton = "MainUI/MenuPanelCanvas/EventButtonRoot/EventButton";
        const string Regular = "EventUI/RegularEventUIBehaviour/";
        const string Notification = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel/";

        /// <summary>Experience past level 5, each level's dialogue closed.</summary>
        static void ReachLevel6(MainScene scene)
        {
            scene.Resolve<InventoryManager>().ModifyCurrency(Currency.XP, 3500);
            const string Confirm = "MainUI/ModalCanvas/ModalDialogueContainer/ModalLevelUpDialoguePanel/Container/Confirm";
            for (int level = 2; level <= 6; level++) Tap(Confirm);
        }

        static GameObject FirstClaimButton() => ClaimButton(0);

        static GameObject ClaimButton(int tier)
        {
            return Object.FindObjectsOfType<RewardItem>().Single(r => r.RewardIndex == tier).transform.Find("ClaimButton").gameObject;
        }

        [Fact]
        public void RunningEventOpensFromItsButtonAndAReachedRewardIsClaimed()
        {
            using (var scene = new MainScene())
            {
                IGEventManager events = scene.Resolve<IGEventManager>();
                Assert.Null(GameObject.Find(EventButton));
                ReachLevel6(scene);
                Assert.Equal("EVENT_002", events.ActiveIGEvent.ID);
                Tap(EventButton);
                Assert.NotEqual("", GameObject.Find(Regular + "Content/ScoreSection/Rewards/TimeLeft/TimeLeftValue").GetComponent<Text>().text);

                // The first reward can't be claimed until the event currency earned in the café reaches it (its
                // list shares one path, so its claim button is tapped where it is).
                Assert.False(FirstClaimButton().activeInHierarchy);
                Tap(Regular + "FakeCloseButton");
                MainScene.RunUntil(() => GameObject.Find("EventUI") == null, "the event panel closed");
                // Earned as a currency (as a basket or mail gives it), its status-bar tween finds no counter and is killed.
                scene.Resolve<InventoryManager>().ModifyCurrency(Currency.EventCurrency, 10);
                Tap(EventButton);
                GameObject claim = FirstClaimButton();
                Assert.True(claim.activeInHierarchy);
                claim.GetComponentInChildren<CustomButton>().OnPointerClick(new PointerEventData(null));
                Assert.True(events.HasPlayerUnlockedReward(0));

                Tap(Regular + "FakeCloseButton");
                MainScene.RunUntil(() => GameObject.Find("EventUI") == null, "the event panel closed");
            }
        }

        [Fact]
        public void ClaimingTheLastTierGivesItsFurnitureAndCompletesTheEvent()
        {
            using (var scene = new MainScene())
            {
                IGEventManager events = scene.Resolve<IGEventManager>();
                ReachLevel6(scene);
                scene.Resolve<InventoryManager>().ModifyCurrency(Currency.EventCurrency, events.SumOfTargets(events.MaximumTier, 0));
                Tap(EventButton);
                for (int tier = 0; tier <= events.MaximumTier; tier++)
                {
                    ClaimButton(tier).GetComponentInChildren<CustomButton>().OnPointerClick(new PointerEventData(null));
                    EngineStandIn.RunFrames(2);
                }
                Assert.Equal(1, events.NumCompletions);
                Assert.Equal(1, scene.Resolve<WorldManager>().GetFurnitureQuantityStoredForID("FURN_061"));
            }
        }

        [Fact]
        public void DoubleRewardEventShowsItsOwnPanel()
        {
            using (var scene = new MainScene())
            {
                // The calendar moved on to the double fish event.
                IGEventData leaves = scene.Resolve<DataManager>().InGameEventDB.GetByID("EVENT_002");
                IGEventData fish = scene.Resolve<DataManager>().InGameEventDB.GetByID("EVENT_003");
                leaves.EventStartTime = leaves.EventStartTime.AddDays(-30);
                fish.EventStartTime = scene.Resolve<TimeManager>().GetTime().AddDays(-1);
                ReachLevel6(scene);
                Tap(EventButton);
                Assert.Equal("Double Fish", GameObject.Find("EventUI/DoubleRewardEventPanel/Container/Title").GetComponent<Text>().text);
                Assert.Null(GameObject.Find("EventUI/RegularEventUIBehaviour"));
                // The device's back key closes it.
                EngineStandIn.Deliver(Host.Program.Command("back"));
                MainScene.RunUntil(() => GameObject.Find("EventUI") == null, "the event panel closed");
            }
        }

        [Fact]
        public void MailShowsItsDialogueAndGrantsItsItem()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                long hc = inventory.GetCurrency(Currency.HC);
                long user = scene.Resolve<PlayerAccountManager>().AccountInformation.GameUserData.id;
                // The start's own mail check answered first, or it would find the mail as well.
                MainScene.RunUntilAnswered();
                scene.Server.PutMail(user, "HC", 25, "A gift from the café");
                scene.Server.PutMail(user, "N", 0, "Just saying hello");
                // The game's own mail check, every CheckMailFrequency seconds, fetches them.

                MainScene.RunUntil(() => GameObject.Find(Notification + "Confirm") != null, "the mail's dialogue");
                Assert.Equal("A gift from the café", GameObject.Find(Notification + "Description").GetComponent<Text>().text);
                Assert.Equal(hc + 25, inventory.GetCurrency(Currency.HC));
                Tap(Notification + "Confirm");
                MainScene.RunUntil(() => GameObject.Find(Notification + "Description")?.GetComponent<Text>().text == "Just saying hello", "the message-only mail");
            }
        }
    }
}
