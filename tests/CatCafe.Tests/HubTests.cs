/*
 * Drives the hub scene, opened over the running main scene, the way a player would. Taps go
 * through EngineStandIn by object path, and waits go through MainScene.RunUntil. Results are read
 * from managers resolved out of the scene's container. DayGoal gets a test to a goal of a chosen
 * type. It sends the tutorial's statistics events, then rolls new daily goals until one of that
 * type exists. Tests that read goal cards call DayGoal before OpenHub, so the cards show the goals
 * the test holds.
 */
using System.Collections.Generic;
using System.Linq;
using CatCafe.Enums;
using CatCafe.Hub;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Shelf;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The hub scene over the main scene, opened with the menu bar's to-do button: goals, news,
    /// the game shelf and email subscribe.
    /// </summary>
    [Collection("Engine")]
    public class HubTests : EngineTest
    {
        /// <summary>
        /// The same button both opens and closes the hub; the first test taps it a second time to
        /// close it.
        /// </summary>
        const string ToDoButton = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ToDoButton";
        /// <summary>
        /// The panel a shelf item opens; its PlayButton acts on that item.
        /// </summary>
        const string GameInfo = "HubUI/HubModalCanvas/RunawayGameInfo";
        /// <summary>
        /// The main scene's notification dialogue, which shows thanks messages while the hub is
        /// open.
        /// </summary>
        const string Confirm = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel/Confirm";

        /// <summary>
        /// Clicking only starts the hub. Callers may look up hub objects only once HubUIController
        /// has its UIBehaviour and its animation has finished.
        /// </summary>
        static void OpenHub(MainScene scene)
        {
            // Click returns false when its target is not on screen, so a hidden button fails here.
            Assert.True(EngineStandIn.Click(ToDoButton));
            HubUIController hub = scene.Resolve<HubUIController>();
            MainScene.RunUntil(() => hub.UIBehaviour != null && !hub.IsAnimating, "the hub");
        }

        /// <summary>Taps an object of several of the same name by its path; false if it is not on screen.</summary>
        static bool Tap(Transform target)
        {
            // Returns Click's result, so a caller can assert false for a button that is hidden.
            return EngineStandIn.Click(EngineStandIn.PathOf(target));
        }

        /// <summary>The tutorial's goals done (adopt the starting cat, then give it a customer), new day's goals until one is of the type.</summary>
        static GoalInstance DayGoal(MainScene scene, GoalType type)
        {
            GoalManager goals = scene.Resolve<GoalManager>();
            StatisticsManager stats = scene.Resolve<StatisticsManager>();
            WorldManager world = scene.Resolve<WorldManager>();
            // The starting cat is created while the scene starts, so the test waits for it before
            // the statistics events below name it.
            MainScene.RunUntil(() => world.GetCatForItemID("CAT_003") != null, "the starting cat");
            world.GetCatForItemID("CAT_003").Level = 1;
            // One dictionary, keyed "CatID", is passed with both tutorial events.
            var cat = new Dictionary<string, string> { { "CatID", "CAT_003" } };
            stats.SendEvent(TrackedEvent.AdoptCat, cat);
            stats.SendEvent(TrackedEvent.CustomerInteraction, cat);
            // Asks for a fresh set at most 100 times. If no goal of the type turns up, or two do,
            // the Single below throws and fails the test.
            for (int i = 0; i < 100 && !goals._goalInstances.Any(g => g.Type == type); i++)
            {
                goals.GetNewGoals(true);
            }
            return goals._goalInstances.Single(g => g.Type == type);
        }

        [Fact]
        public void AFinishedGoalIsCollectedFromItsCardAndTheSecondTapClosesTheHub()
        {
            using (var scene = new MainScene())
            {
                GoalManager goals = scene.Resolve<GoalManager>();
                StatisticsManager stats = scene.Resolve<StatisticsManager>();
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                GoalInstance levelUp = DayGoal(scene, GoalType.LevelUpCats);
                Assert.Contains("Bon Chan", levelUp.Description);

                // The cat's level-up, as its info panel sends it, completes the level-up goal.
                stats.SendEvent(TrackedEvent.CatLevelUp, new Dictionary<string, string> { { "Cat", "CAT_003" }, { "NewLevel", "2" } });
                // A single level-up event moves the goal's count from 0 to 1.
                Assert.Equal(1, levelUp.currentAmount);

                OpenHub(scene);
                Transform cards = GameObject.Find("HubUI/HubPanel/GoalView/CardHolder").transform;
                // One card per goal, in the order of _goalInstances, so a goal's index in that
                // array picks its card.
                Assert.Equal(3, cards.childCount);
                int slot = System.Array.IndexOf(goals._goalInstances, levelUp);
                long hc = inventory.GetCurrency(Currency.HC);
                // An unfinished goal's card has no collect button to tap; the finished one pays its reward.
                Assert.False(Tap(cards.GetChild((slot + 1) % 3).Find("GoalCollectButtonHolder/CollectButton")));
                Assert.True(Tap(cards.GetChild(slot).Find("GoalCollectButtonHolder/CollectButton")));
                Assert.True(levelUp.RewardGiven);
                // The amount is the text after the first colon of RewardType; with 20 there, the
                // wait below expects HC to rise by exactly 20.
                long reward = long.Parse(levelUp.RewardType.Split(':')[1]);
                // The reward is counted over later frames, so a single check right after the tap
                // would be too early.
                MainScene.RunUntil(() => inventory.GetCurrency(Currency.HC) == hc + reward, "the reward counted");

                Assert.True(EngineStandIn.Click(ToDoButton));
                // Closing is confirmed by the HubUI scene unloading, not by a panel disappearing.
                MainScene.RunUntil(() => !SceneManager.GetSceneByName("HubUI").isLoaded, "the hub closed");
            }
        }

        [Fact]
        public void StartBasketAndTapCollectableGoalsCountTheirOwnEvents()
        {
            using (var scene = new MainScene())
            {
                StatisticsManager stats = scene.Resolve<StatisticsManager>();
                GoalInstance tokens = DayGoal(scene, GoalType.TapCollectable);
                Assert.StartsWith("Collect", tokens.Description);
                // A tapped collectible counts only in the goal's own currency.
                stats.SendEvent(TrackedEvent.TapCollectable, new Dictionary<string, string> { { "Currency", "SC" } });
                stats.SendEvent(TrackedEvent.TapCollectable, new Dictionary<string, string> { { "Currency", "Tokens" } });
                // Only one of the two events counted, which shows the goal ignores the SC
                // collectible.
                Assert.Equal(1, tokens.currentAmount);

                // Called again in the same scene: it re-sends the tutorial events and rolls goals
                // until a StartBasket goal is among them.
                GoalInstance baskets = DayGoal(scene, GoalType.StartBasket);
                Assert.StartsWith("Start", baskets.Description);
                // A started basket carries no data, so null is sent.
                stats.SendEvent(TrackedEvent.StartBasket, null);
                Assert.Equal(1, baskets.currentAmount);
            }
        }

        [Fact]
        public void ANewDayPaysYesterdaysFinishedGoalsWithoutCountingThemForTodaysBonus()
        {
            using (var scene = new MainScene())
            {
                GoalManager goals = scene.Resolve<GoalManager>();
                DayGoal(scene, GoalType.LevelUpCats);
                // A copy of the array, so the goals can still be compared after Setup replaces the
                // set.
                GoalInstance[] yesterdays = goals._goalInstances.ToArray();
                foreach (GoalInstance goal in yesterdays)
                {
                    // Each goal is finished and dated a day back, so Setup treats it as
                    // yesterday's.
                    goal.currentAmount = goal.Amount;
                    goal.DayCreated = goal.DayCreated.AddDays(-1);
                }

                // Run again as at a game start; yesterday's finished goals are paid and dropped.
                goals.Setup();
                Assert.All(yesterdays, goal => Assert.True(goal.RewardGiven));
                Assert.Empty(goals._goalInstances.Intersect(yesterdays));
                // The bonus goal counts today's finished goals, so 0 shows yesterday's goals were
                // not added to it.
                Assert.Equal(0, goals.AllCompleteGoalInstance.currentAmount);
            }
        }

        [Fact]
        public void AMinigameGoalsHelpIconExplainsItsGoal()
        {
            using (var scene = new MainScene())
            {
                GoalInstance minigame = DayGoal(scene, GoalType.Minigame);
                OpenHub(scene);
                // The card's index is the goal's place in _goalInstances.
                Transform card = GameObject.Find("HubUI/HubPanel/GoalView/CardHolder").transform.GetChild(System.Array.IndexOf(scene.Resolve<GoalManager>()._goalInstances, minigame));
                Assert.True(Tap(card.Find("HelpIcon")));
                // Frames for the help dialogue to open before its text is read.
                EngineStandIn.RunFrames(30);
                const string Help = "MainUI/ModalCanvas/ModalDialogueContainer/ModalGoalHelperDialoguePanel/Container/";
                Assert.Equal("Playing minigames", GameObject.Find(Help + "Description").GetComponent<Text>().text);
                Assert.True(EngineStandIn.Click(Help + "FakeCloseButton"));
            }
        }

        [Fact]
        public void TheNewsTabListsTheStoriesFoundAtTheGameStart()
        {
            using (var scene = new MainScene())
            {
                // The game start looked at the stories and keeps the newest one's date.
                DataManager data = scene.Resolve<DataManager>();
                // The stored date matches the newest date in NewsDB.
                Assert.Equal(data.NewsDB.Items.Max(n => n.Date), scene.Resolve<WorldManager>().GetLastRegisteredNewsStoryDate());

                OpenHub(scene);
                Assert.True(EngineStandIn.Click("HubUI/HubPanel/NewsTab"));
                // Assert.Single fails unless exactly one story is listed, and returns that story.
                NewsItem story = Assert.Single(GameObject.Find("HubUI/HubPanel/NewsView").GetComponentsInChildren<NewsItem>());
                Assert.Equal("Welcome to the cafe!", story.transform.Find("StoryTitle").GetComponent<Text>().text);
                // Opening the tab clears its attention badge, and the goal view is no longer
                // shown.
                Assert.Null(GameObject.Find("HubUI/HubPanel/NewsTab/NewsTabAttentionBadge"));
                Assert.Null(GameObject.Find("HubUI/HubPanel/GoalView"));
            }
        }

        [Fact]
        public void AShelfGameShowsItsCalendarTagAndPaysItsFirstVisitOnce()
        {
            // The callback fills the server before the scene starts, so the calendar items are
            // known when the hub opens.
            using (var scene = new MainScene(server =>
            {
                // The "event" tag shows as "New event" and the "weekendBonus" tag as "Sale!", as
                // asserted below.
                server.PutCalendarItem("Flutter", "event", 1);
                server.PutCalendarItem("Starlight", "weekendBonus", 1);
            }))
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                // With the other two games visited, Splash is the one that offers a reward.
                inventory.SetShelfItemVisited(ShelfItemType.Flutter);
                inventory.SetShelfItemVisited(ShelfItemType.Starlight);
                OpenHub(scene);
                Dictionary<ShelfItemType, ShelfGame> games = Object.FindObjectsOfType<ShelfGame>().ToDictionary(g => g.ShelfItemType);
                Assert.Equal("New event", games[ShelfItemType.Flutter].transform.Find("Tag/TextOnly/Text").GetComponent<Text>().text);
                Assert.Equal("Sale!", games[ShelfItemType.Starlight].transform.Find("Tag/TextOnly/Text").GetComponent<Text>().text);

                long hc = inventory.GetCurrency(Currency.HC);
                // hc is read once, before the loop, so asserting hc + 5 on both visits shows the
                // second visit pays nothing.
                for (int visit = 0; visit < 2; visit++)
                {
                    Assert.True(Tap(games[ShelfItemType.Splash].transform));
                    MainScene.RunUntil(() => GameObject.Find(GameInfo) != null, "the game's panel");
                    Assert.True(EngineStandIn.Click(GameInfo + "/PlayButton/Button"));
                    Assert.Equal(hc + 5, inventory.GetCurrency(Currency.HC));
                    // Only the first visit thanks the player.
                    Assert.Equal(visit == 0, EngineStandIn.Click(Confirm));
                    MainScene.RunUntil(() => GameObject.Find(GameInfo) == null, "the panel closed");
                }
                Assert.Contains(ShelfItemType.Splash, inventory.GetVisitedShelfItems());
            }
        }

        [Fact]
        public void TheEmailDialogueSubscribesTheTypedAddress()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                OpenHub(scene);
                ShelfGame email = Object.FindObjectsOfType<ShelfGame>().Single(g => g.ShelfItemType == ShelfItemType.Email);
                Assert.True(Tap(email.transform));
                MainScene.RunUntil(() => GameObject.Find(GameInfo) != null, "the panel");
                Assert.True(EngineStandIn.Click(GameInfo + "/PlayButton/Button"));
                MainScene.RunUntil(() => GameObject.Find("HubUI/HubModalCanvas/EmailInputDialogue") != null, "the email dialogue");

                // Type fills the input field, returning false if the field is not found.
                Assert.True(EngineStandIn.Type("HubUI/HubModalCanvas/EmailInputDialogue/Container/InputField", "cat@example.com"));
                Assert.True(EngineStandIn.Click("HubUI/HubModalCanvas/EmailInputDialogue/Container/SubmitButton"));
                MainScene.RunUntil(() => GameObject.Find(Confirm) != null, "the thanks");
                // The server's subscriber list holds only the typed address.
                Assert.Equal(new[] { "cat@example.com" }, scene.Server.Subscribers);
                long hc = inventory.GetCurrency(Currency.HC);
                Assert.True(EngineStandIn.Click(Confirm));
                // Confirming the thanks pays 10 HC and marks Email as visited.
                Assert.Equal(hc + 10, inventory.GetCurrency(Currency.HC));
                Assert.Contains(ShelfItemType.Email, inventory.GetVisitedShelfItems());
            }
        }
    }
}
