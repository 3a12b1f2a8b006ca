/*
 * Drives the main scene as a player would. Each test opens a MainScene in a using block, clicks
 * objects by their full hierarchy path through EngineStandIn, runs frames, and then checks game
 * state on instances resolved from the scene or found in the hierarchy. Tap and the helpers below
 * use fixed frame counts so each step's windows, dialogues and AI changes have played out before
 * the next step. OpenStartingCat first waits for the starting cat's instance, so its card exists
 * before the inventory is opened.
 */
using System.Collections.Generic;
using System.Linq;
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CatInventory;
using CatCafe.UI.CustomScrollRect;
using CatCafe.UI.Effects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The cats from the start, in the main scene as the host builds it, tapped as a player taps:
    /// the starting cat adopted from the inventory, an upgrade refused and then made, the
    /// inventory's sorts, and the rate prompt after the fourth adoption.
    /// </summary>
    [Collection("Engine")]
    public class CatTests : EngineTest
    {
        /// <summary>
        /// Full paths from the MainUI root. Inventory, Info and Modal end in a slash so child names
        /// can be appended directly, as LevelUp does with Info.
        /// </summary>
        const string InventoryButton = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/CatInventoryButton";
        const string Inventory = "MainUI/WindowsCanvas/CatInventoryContainer/BG/";
        const string Info = "MainUI/WindowsCanvas/CatInfoContainer/Window/";
        const string LevelUp = Info + "InfoBG/Mask/Container/Content/LevelUpSection/LevelUpButton";
        const string Modal = "MainUI/ModalCanvas/ModalDialogueContainer/";

        static void Tap(string path)
        {
            // The path is the failure message, so a failed click names the object that could not
            // be clicked. The 60 frames afterwards let the click's effects finish before the
            // caller's next step or assert.
            Assert.True(EngineStandIn.Click(path), path);
            for (int i = 0; i < 60; i++) EngineStandIn.RunFrame();
        }

        /// <summary>Each level-up's dialogue answered, as a player closes them.</summary>
        static void CloseLevelUps()
        {
            const string confirm = Modal + "ModalLevelUpDialoguePanel/Container/Confirm";
            // This counts 300 passes, not 300 frames: a pass that finds a confirm button costs
            // Tap's 60 frames, and any other pass costs one. A dialogue that first appears after
            // the last pass is left open.
            for (int i = 0; i < 300; i++)
            {
                if (GameObject.Find(confirm) != null) Tap(confirm); else EngineStandIn.RunFrame();
            }
        }

        /// <summary>The cat inventory opened and the starting cat's card tapped: its info shows.</summary>
        static CatInstance OpenStartingCat(MainScene scene)
        {
            WorldManager world = scene.Resolve<WorldManager>();
            // Waits until WorldManager holds an instance for CAT_003, so that the inventory has
            // the card the next taps rely on.
            MainScene.RunUntil(() => world.GetCatForItemID("CAT_003") != null, "the starting cat");
            Tap(InventoryButton);
            // Cards are instantiated from a prefab, so Unity gives each one the "(Clone)" suffix
            // in its name.
            Tap(Inventory + "Viewport/Content/CatInventoryCards(Clone)");
            return world.GetCatForItemID("CAT_003");
        }

        [Fact]
        public void TheStartingCatIsAdoptedFromTheInventory()
        {
            using (var scene = new MainScene())
            {
                InventoryInstance inventory = scene.Resolve<WorldManager>().GetInventory();
                CatInstance cat = OpenStartingCat(scene);
                // SC is read after the inventory is open, so the drop checked below comes only
                // from the level-up.
                long sc = inventory.SC;
                // Level 0 means the cat is not adopted yet. The level-up to 1 is the adoption, as
                // the IsInWorld check below confirms.
                Assert.Equal(0, cat.Level);

                Tap(LevelUp);

                Assert.Equal(1, cat.Level);
                Assert.Equal(sc - 50, inventory.SC);
                Assert.True(cat.IsInWorld);
                // The behaviour placed in the world points back to this same CatInstance, so the
                // two are linked both ways.
                Assert.Same(cat, cat.Behaviour.ItemInstance);
                Assert.NotNull(cat.Behaviour.AI.BehaviourThoughtBubble);
            }
        }

        [Fact]
        public void AnUpgradeWantsItsItemsAndHeartsThenTakesThem()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = OpenStartingCat(scene);
                Tap(LevelUp);
                // Closing the info window and tapping the card again reopens it, now showing the
                // cat at level 1.
                Tap(Info + "CloseButton");
                Tap(Inventory + "Viewport/Content/CatInventoryCards(Clone)");

                Tap(LevelUp);
                // With no upgrade items held, the tap is refused: the level stays at 1 and only
                // the floaty message appears.
                Assert.Equal(1, cat.Level);
                FloatyTextBehaviour message = Object.FindObjectOfType<FloatyTextBehaviour>();
                Assert.Equal("You need more items to do this.", message.Text);

                // A requirement tapped tells what the item is.
                Tap(Info + "InfoBG/Mask/Container/Content/LevelUpReqs/Content/CatLevelUpRequirement(Clone)/ItemBorder/TooltipTarget");
                Assert.Equal("Yarn Ball", GameObject.Find("MainUI/WindowsCanvas/CatInfoContainer/RequirementTooltip/Content/Title").GetComponent<Text>().text);

                // One of each required item plus 10 hearts. I_UP_C1 reading 0 after the level-up
                // shows the upgrade took the unit given here.
                scene.Resolve<InventoryManager>().ModifyItems(new List<UpgradeItemProxy> { new UpgradeItemProxy("I_UP_C1", 1), new UpgradeItemProxy("I_UP_C2", 1) });
                cat.IncrementTotalHeartsEarned(10);
                Tap(LevelUp);

                Assert.Equal(2, cat.Level);
                Assert.Equal(0, scene.Resolve<WorldManager>().GetInventory().GetItemAmount("I_UP_C1"));
            }
        }

        [Fact]
        public void TheSortButtonOrdersTheInventoryByEachSortType()
        {
            using (var scene = new MainScene())
            {
                // Level 2 brings four more cats to adopt; the starting cat is adopted.
                scene.Resolve<InventoryManager>().ModifyCurrency(Currency.XP, 100);
                // Answers the dialogues raised by the XP gain, so the inventory taps that follow
                // are made with them closed.
                CloseLevelUps();
                OpenStartingCat(scene);
                Tap(LevelUp);
                Tap(Info + "CloseButton");
                // The Content transform is looked up once. Card order is read from its children by
                // sibling index, as they are laid out after each sort.
                Transform cards = GameObject.Find(Inventory + "Viewport/Content").transform;
                var sorts = new Dictionary<string, string>
                {
                    { "Level", "CAT_005 CAT_007 CAT_010 CAT_014 CAT_003" },
                    { "Discovered", "CAT_003 CAT_005 CAT_007 CAT_010 CAT_014" },
                    { "Trait", "CAT_003 CAT_010 CAT_005 CAT_007 CAT_014" },
                    { "Number", "CAT_003 CAT_005 CAT_007 CAT_010 CAT_014" },
                };
                // Each tap moves the button to the next sort type. The label must then read the
                // key and the cards' IDs must read the value, so the keys are listed in the order
                // the button steps through them. Discovered and Number give the same order for
                // these five cats.
                foreach (var sort in sorts)
                {
                    Tap(Inventory + "SortButton");
                    Assert.Equal(sort.Key, GameObject.Find(Inventory + "SortButton/Text").GetComponent<Text>().text);
                    Assert.Equal(sort.Value, string.Join(" ", Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i).GetComponent<CatInventoryCards>().CatItemData.ID)));
                }
            }
        }

        [Fact]
        public void TheFourthAdoptionAsksForARating()
        {
            using (var scene = new MainScene())
            {
                scene.Resolve<InventoryManager>().ModifyCurrency(Currency.XP, 100);
                CloseLevelUps();
                OpenStartingCat(scene);
                // Four level-ups from the info window, stepping to the next cat with NextButton
                // between them.
                for (int i = 0; i < 4; i++)
                {
                    Tap(LevelUp);
                    Tap(Info + "NextButton");
                }
                Tap(InventoryButton);
                Tap(InventoryButton);
                // The extra 60 frames give the prompt time to open after the inventory taps.
                for (int i = 0; i < 60; i++) EngineStandIn.RunFrame();
                Assert.True(GameObject.Find(Modal + "RatePromptDialoguePanel").activeSelf);
                Tap(Modal + "RatePromptDialoguePanel/Confirm");
                for (int i = 0; i < 60; i++) EngineStandIn.RunFrame();
                Assert.True(GameObject.Find(Modal + "RatePromptDialoguePanelStage2").activeSelf);
                Tap(Modal + "RatePromptDialoguePanelStage2/Confirm");
                // Confirming both stages is recorded on InventoryManager as an accepted rate
                // prompt.
                Assert.True(scene.Resolve<InventoryManager>().HasAcceptedRatePrompt());
            }
        }

        [Fact]
        public void TheDeliveryRackGivesAHotTip()
        {
            using (var scene = new MainScene())
            {
                Tap("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/DeliveryButton");

                // No delivery has been earned yet, so the tip is the first delivery's.
                Assert.Equal("Earn hearts from happy customers to get your first basket!", GameObject.Find("MainUI/WindowsCanvas/DeliveryContainer/HappyHint/Description").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void ACatIsTakenBackOnTheListAndPairedWithAWaitingCustomer()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = OpenStartingCat(scene);
                Tap(LevelUp);
                Tap(InventoryButton);
                Tap(InventoryButton);
                WorldManager world = scene.Resolve<WorldManager>();
                // The as casts match the AI property's use elsewhere; only the waiting state is
                // needed here, on any customer in the world.
                MainScene.RunUntil(() => world.GetAllCustomersInWorld().Any(c => (c.Behaviour.AI as CustomerAI).CurrentAction == CustomerAction.WaitForService), "a waiting customer");
                CustomerInstance customer = world.GetAllCustomersInWorld().First();

                // The customer tapped opens the cat list; the cat pulled out and put back on it leaves the café.
                Tap(EngineStandIn.PathOf(customer.Behaviour.transform));
                // Drag builds the gesture from the card's path and the given points, and Deliver
                // plays it.
                EngineStandIn.Deliver(EngineStandIn.Drag(EngineStandIn.PathOf(Object.FindObjectOfType<CatCard>().transform), "0,500;0,0"));
                for (int i = 0; i < 60; i++) EngineStandIn.RunFrame();
                Assert.False(cat.IsInWorld);
                // Unity's overloaded == reports a destroyed object as null. Assert.Null, a plain
                // reference check, would fail on the destroyed but still referenced behaviour, so
                // the test compares with == instead.
                Assert.True(cat.Behaviour == null);

                // Its card, back in the list, dragged onto the customer brings it back and pairs them.
                EngineStandIn.Deliver(EngineStandIn.Drag(EngineStandIn.PathOf(Object.FindObjectOfType<CatCard>().transform), EngineStandIn.PathOf(customer.Behaviour.transform)));
                // Twice Tap's frame count, so the returned cat and the customer both have time to
                // switch actions.
                for (int i = 0; i < 120; i++) EngineStandIn.RunFrame();
                Assert.Equal(CatAction.InteractWithCustomer, (cat.Behaviour.AI as CatAI).CurrentAction);
                Assert.Equal(CustomerAction.InteractWithCat, (customer.Behaviour.AI as CustomerAI).CurrentAction);
                // A failed pairing would open the error dialogue, so its absence shows the drop
                // was accepted.
                Assert.Null(GameObject.Find(Modal + "ModalErrorDialoguePanel"));
            }
        }

        [Fact]
        public void MiniInteractionsRunForAReturningPlayerFromLevelThree()
        {
            using (var scene = new MainScene())
            {
                scene.Resolve<InventoryManager>().ModifyCurrency(Currency.XP, 400);
                // After 400 XP the main scene is reloaded, so the game starts again for a
                // returning player at that level.
                SceneManager.LoadScene(Host.Start.MainScene);
                // The null-conditional covers the frames before the reloaded scene's
                // StartableManager exists.
                MainScene.RunUntil(() => Object.FindObjectOfType<StartableManager>()?.IsGameStarted() == true, "the game start");
                // The manager is resolved from the SceneContext found in the reloaded scene, not
                // through scene.Resolve.
                Assert.True(Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<MiniInteractionManager>().MiniInteractionsEnabled);
            }
        }

        [Fact]
        public void AnIdleCatPlaysItsStretchBetweenIdles()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = OpenStartingCat(scene);
                Tap(LevelUp);
                var animator = (CatAnimator)cat.Behaviour.AI.Animator;

                // Standing idle, the cat stretches now and then and goes back to its idle.
                animator.SetMode(AnimationMode.Idle);
                var played = new HashSet<string>();
                // 240 frames, written as 8 × 30. The animation name is sampled after each frame,
                // so the set holds every name that was current at some frame end.
                for (int i = 0; i < 8 * 30; i++)
                {
                    EngineStandIn.RunFrame();
                    played.Add(animator.SkeletonAnimation.AnimationName);
                }
                Assert.Contains("Stretch", played);
                // After the stretch, the last frame must show the cat back in Idle.
                Assert.Equal("Idle", animator.SkeletonAnimation.AnimationName);
            }
        }

        [Fact]
        public void ACatScratchingThePostDoesNotBlink()
        {
            using (var scene = new MainScene())
            {
                CatInstance cat = OpenStartingCat(scene);
                Tap(LevelUp);
                var animator = (CatAnimator)cat.Behaviour.AI.Animator;
                Spine.AnimationState state = animator.SkeletonAnimation.AnimationState;

                // The scratching pose is one with no blink: no blink starts while the cat holds it.
                animator.SetMode(AnimationMode.Scratching);
                // The entry on track 1 is taken right after the switch. Assert.Same after ten
                // seconds means no new entry replaced it, and if the track was empty it stayed
                // empty.
                Spine.TrackEntry blink = state.GetCurrent(1);
                EngineStandIn.RunSeconds(10f);
                Assert.Equal("INT_Scratch_Pole", animator.SkeletonAnimation.AnimationName);
                Assert.Same(blink, state.GetCurrent(1));
            }
        }
    }
}
