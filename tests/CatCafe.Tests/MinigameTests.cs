/*
 * Each test builds the started main scene, resolves its managers and opens a minigame through
 * MinigameManager. It either creates the game outright with CreateMinigame or starts it and then
 * taps its MinigameInitiator. It then finds the minigame's object by type and plays it with the
 * Drag and Click helpers. The counts passed to Frames pace the engine between steps, so an
 * animation or a drop has frames in which to finish before a check reads IsMinigameActive or the
 * minigame's own fields. The four cat games take their cat from StartingCatInTheCafe.
 */
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Minigame;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The minigames in the main scene as the host builds it, played with drags and taps as a player plays them.
    /// </summary>
    [Collection("Engine")]
    public class MinigameTests : EngineTest
    {
        /// <summary>
        /// Runs the engine one frame at a time, count times; a count of zero or less runs none.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineStandIn.RunFrame();
        }

        /// <summary>
        /// The target is either another object's path, as for the cup, or a list of x,y points
        /// joined by semicolons, as the cat and treat drags pass. The 30 frames after delivery let
        /// the drop take effect before the caller asserts.
        /// </summary>
        static void Drag(Transform from, string to)
        {
            EngineStandIn.Deliver(EngineStandIn.Drag(EngineStandIn.PathOf(from), to));
            Frames(30);
        }

        [Fact]
        public void ACoffeeIsMadeWithDragsAndServed()
        {
            // Disposing the scene waits for every pending reply before it stops the server, so the
            // next test starts with no request left over.
            using (var scene = new MainScene())
            {
                var customers = scene.Resolve<CustomerManager>();
                // The customer arrives over several frames, so the test waits until the world
                // lists one and then uses the first.
                customers.StartLoadingCustomer();
                MainScene.RunUntil(() => scene.Resolve<WorldManager>().GetAllCustomersInWorld().Any(), "a customer");
                var minigames = scene.Resolve<MinigameManager>();
                minigames.CreateMinigame(scene.Resolve<WorldManager>().GetAllCustomersInWorld().First(), MinigameType.Coffee);
                Frames(30);
                // This lookup by type expects exactly one coffee minigame to be open, the one just
                // created.
                var coffee = Object.FindObjectOfType<MinigameMakeCoffee>();
                Transform table = coffee.transform.Find("Window/Table");
                // Only the cup's path is needed as a drag target; the Drink component underneath
                // is what records the ingredients.
                string cup = EngineStandIn.PathOf(table.Find("Drink"));
                var drink = table.GetComponentInChildren<Drink>();

                // An ingredient the order does not ask for is refused.
                var wrong = new[] { "Coffee", "Milk", "Sugar", "Tea" }.First(i => !coffee.ingredientsNeeded.Any(n => n.ToString() == i));
                // The wrong ingredient is dragged from the table child that carries its name. If
                // all four names were needed, First would already have thrown on the line above.
                Drag(table.Find(wrong), cup);
                Assert.Empty(drink.contents);

                // Assert.Equal compares the two sequences element by element, so the drink must
                // record the ingredients in the order they were dropped, which is the order of
                // ingredientsNeeded.
                foreach (var ingredient in coffee.ingredientsNeeded)
                {
                    Drag(table.Find(ingredient.ToString()), cup);
                }
                Assert.Equal(coffee.ingredientsNeeded, drink.contents);

                // Serving means dropping the drink on the order window. The extra 150 frames let
                // the game close, so both the manager's flag and the minigame object are gone
                // afterwards.
                Drag(drink.transform, EngineStandIn.PathOf(coffee.transform.Find("Window/Order")));
                Frames(150);
                Assert.False(minigames.IsMinigameActive);
                Assert.Null(Object.FindObjectOfType<MinigameMakeCoffee>());
            }
        }

        /// <summary>
        /// The starting cat's instance appears in the world only after the save has loaded, so it
        /// is awaited first. Only then is a behaviour made for it in the café, which the brush test
        /// reads through cat.Behaviour.
        /// </summary>
        static CatInstance StartingCatInTheCafe(MainScene scene)
        {
            var world = scene.Resolve<WorldManager>();
            MainScene.RunUntil(() => world.GetCatForItemID("CAT_003") != null, "the starting cat");
            CatInstance cat = world.GetCatForItemID("CAT_003");
            scene.Resolve<CatManager>().CreateCatInWorldFromInstance(cat);
            return cat;
        }

        [Fact]
        public void ACatIsBrushedWithADrag()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = StartingCatInTheCafe(scene);
                // The level is set before the minigame is created, so the game is built from a
                // level-1 cat.
                cat.Level = 1;
                var minigames = scene.Resolve<MinigameManager>();
                minigames.CreateMinigame(cat, MinigameType.Brush);
                Frames(30);
                var brushing = Object.FindObjectOfType<MinigameBrushCat>();
                // The café's cat lies behind the minigame's input blocker: a tap lands on the blocker.
                Assert.False(EngineStandIn.Click(EngineStandIn.PathOf(cat.Behaviour.transform)));

                // A single point makes one short stroke: it is enough to brush a part, but the
                // game stays open afterwards.
                Drag(brushing.transform.Find("Window/Cat"), "200,0");
                // One stroke brushes a part of the cat; strokes across it, back and forth, finish it.
                Assert.True(minigames.IsMinigameActive);
                // Six points alternate between -350 and 350, sweeping across the cat three times
                // each way.
                Drag(brushing.transform.Find("Window/Cat"), "-350,0;350,0;-350,0;350,0;-350,0;350,0");
                Frames(150);
                Assert.False(minigames.IsMinigameActive);
            }
        }

        [Fact]
        public void TheCatStopsBeingPattedOnceTheToyIsLetGo()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = StartingCatInTheCafe(scene);
                var minigames = scene.Resolve<MinigameManager>();
                minigames.CreateMinigame(cat, MinigameType.CatToy);
                Frames(30);
                var toy = Object.FindObjectOfType<MinigameCatToy>();
                // The idle animation name is read before any drag, so it can be compared after the
                // pull.
                var dummyCat = toy.transform.Find("Window/DummyCat").GetComponent<Spine.Unity.SkeletonAnimation>();
                string idle = dummyCat.AnimationName;

                // A short pull pats the cat; half a second after the toy is let go it sits idle again.
                Drag(toy.transform.Find("Window/CatToyBehaviour"), "4,0");
                // No frames are run beyond Drag's own 30, so those frames must cover the cat's
                // return to idle while the game is still open.
                Assert.True(minigames.IsMinigameActive);
                Assert.Equal(idle, dummyCat.AnimationName);
            }
        }

        [Fact]
        public void AMessIsCleanedWithADrag()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = StartingCatInTheCafe(scene);
                var minigames = scene.Resolve<MinigameManager>();
                // StartMinigame, unlike CreateMinigame, first shows an initiator that has to be
                // tapped. The two frames let it appear.
                minigames.StartMinigame(cat, MinigameType.CleanPawPrints);
                Frames(2);
                EngineStandIn.Click(EngineStandIn.PathOf(Object.FindObjectOfType<MinigameInitiator>().transform));
                Frames(60);

                // Scrubbed across both messes and back, paw prints or a coffee spill are clean.
                Drag(Object.FindObjectOfType<PawPrintsMGPaws>().transform, "-340,-48;340,-48;340,48;-340,48");
                Frames(150);
                Assert.False(minigames.IsMinigameActive);
            }
        }

        [Fact]
        public void TreatsThrownToTheCatEndItsMinigameAfterOneThrownAway()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = StartingCatInTheCafe(scene);
                var minigames = scene.Resolve<MinigameManager>();
                minigames.CreateMinigame(cat, MinigameType.ThrowCatTreat);
                Frames(60);
                var throwing = Object.FindObjectOfType<MinigameThrowCatTreat>();
                // The same treat object is dragged for every throw, because a missed treat returns
                // to be thrown again.
                Transform treat = throwing.ThrowableCatTreat.transform;

                // Thrown away from the cat, the treat falls, comes back and is thrown again.
                Drag(treat, "-400,400");
                // One drag away from the cat followed by 60 frames gives exactly one failed catch.
                Frames(60);
                Assert.Equal(1, throwing.ConsecutiveCatchesFailed);
                // Each throw straight up, with 120 frames to land, counts as a catch. The failed
                // throw above does not count toward the required number, so only this many catches
                // end the game.
                for (int i = 0; i < MinigameThrowCatTreat.CATCHES_REQUIRED_FOR_COMPLETION; i++)
                {
                    Drag(treat, "0,500");
                    Frames(120);
                }
                Assert.False(minigames.IsMinigameActive);
            }
        }

        [Fact]
        public void OneCompartmentOpensFreeAndAnotherForAVideo()
        {
            using (var scene = new MainScene())
            {
                var minigames = scene.Resolve<MinigameManager>();
                minigames.StartOpenCompartmentsMinigame();
                Frames(2);
                // Here the tap on the initiator is asserted, so the test fails if the initiator
                // could not be clicked.
                Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(Object.FindObjectOfType<MinigameInitiator>().transform)));
                Frames(90);
                var chest = Object.FindObjectOfType<MinigameOpenCompartments>();
                // Compartments are addressed by appending an index to this path, as in
                // Compartment0 or Compartment1.
                string compartments = EngineStandIn.PathOf(chest.transform.Find("ChestHolder")) + "/Compartment";

                EngineStandIn.Click(compartments + "0");
                Frames(90);
                // Each opened compartment adds 0.25 to the progress: one opened gives 0.25, and
                // two give 0.5.
                Assert.Equal(0.25f, chest.CurrentProgress);
                // One opening a game: the second compartment stays shut until a video is watched.
                EngineStandIn.Click(compartments + "1");
                Frames(90);
                Assert.Equal(0.25f, chest.CurrentProgress);

                // The video button sits in the main UI's minigame container, not in the chest.
                // After it is pressed, the second compartment opens and the progress reaches 0.5.
                Assert.True(EngineStandIn.Click("MainUI/WindowsCanvas/MinigameContainer/VideoMinigameExtraUI/VideoButtonHolder"));
                Frames(90);
                EngineStandIn.Click(compartments + "1");
                Frames(90);
                Assert.Equal(0.5f, chest.CurrentProgress);
            }
        }

        [Fact]
        public void ASecondCompartmentGameRunsOnlyItsOwnVideoAndClose()
        {
            using (var scene = new MainScene())
            {
                var minigames = scene.Resolve<MinigameManager>();
                var inventory = scene.Resolve<InventoryManager>();
                const string extraUI = "MainUI/WindowsCanvas/MinigameContainer/VideoMinigameExtraUI/";
                // Both stay null until the loop's first pass. After the loop they refer to the
                // second game's chest.
                MinigameOpenCompartments chest = null;
                string compartments = null;
                // The first game is closed after its free compartment, with the video offered and not watched.
                for (int game = 0; game < 2; game++)
                {
                    // Before the second game starts, the first is closed with Continue, and 400
                    // frames let it close completely.
                    if (game == 1)
                    {
                        Assert.True(EngineStandIn.Click(extraUI + "ContinueButtonHolder"));
                        Frames(400);
                    }
                    minigames.StartOpenCompartmentsMinigame();
                    Frames(2);
                    Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(Object.FindObjectOfType<MinigameInitiator>().transform)));
                    Frames(90);
                    chest = Object.FindObjectOfType<MinigameOpenCompartments>();
                    compartments = EngineStandIn.PathOf(chest.transform.Find("ChestHolder")) + "/Compartment";
                    EngineStandIn.Click(compartments + "0");
                    Frames(90);
                }

                // In the second game one video allows one more compartment, and the close rewards once.
                Assert.True(EngineStandIn.Click(extraUI + "VideoButtonHolder"));
                // The one video allows compartment 1 but not compartment 2, so the progress stops
                // at 0.5 after the two taps.
                Frames(90);
                EngineStandIn.Click(compartments + "1");
                Frames(90);
                EngineStandIn.Click(compartments + "2");
                Frames(300);
                Assert.Equal(0.5f, chest.CurrentProgress);
                // The expected coins are taken before the close. After Continue and 400 frames,
                // the balance must have grown by exactly one MinigameReward.
                long coins = inventory.GetCurrency(Currency.HC) + chest.MinigameReward;
                Assert.True(EngineStandIn.Click(extraUI + "ContinueButtonHolder"));
                Frames(400);
                Assert.Equal(coins, inventory.GetCurrency(Currency.HC));
            }
        }
    }
}
