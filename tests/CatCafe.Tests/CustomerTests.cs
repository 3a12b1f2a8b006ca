/*
 * Checks that customers reach the main scene and behave there: they arrive once the starting cat
 * is placed, they come again after a reload, and a waiting customer reacts to taps, to pairing
 * with a cat, and to being moved off its spot. ArrivingCustomer is the shared setup. It places
 * CAT_003 in the world and waits for a customer whose GameObject is active. Most tests then wait
 * for the customer's AI to reach WaitForService before they tap, pair or move it. Each test
 * disposes its MainScene, and the EngineTest base gives it a fresh data folder.
 */
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.ModalDialogue;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// Customers in the main scene as the host builds it: they come once a cat is adopted, for a returning player too,
    /// and a VIP's bio opens from its name tag.
    /// </summary>
    [Collection("Engine")]
    public class CustomerTests : EngineTest
    {
        internal static CustomerInstance ArrivingCustomer(MainScene scene)
        {
            // Waits until the world lists CAT_003, so the lookup on the next line cannot return
            // null.
            var world = scene.Resolve<WorldManager>();
            MainScene.RunUntil(() => world.GetCatForItemID("CAT_003") != null, "the starting cat");
            CatInstance cat = world.GetCatForItemID("CAT_003");
            scene.Resolve<CatManager>().CreateCatInWorldFromInstance(cat);
            cat.Level = 1;
            // Only an active GameObject counts, so a customer that exists but is still hidden does
            // not end the wait.
            MainScene.RunUntil(() => world.GetAllCustomersInWorld().Any(c => c.Behaviour.gameObject.activeSelf), "a customer");
            return world.GetAllCustomersInWorld().First();
        }

        [Fact]
        public void CustomersArriveOnceACatIsAdopted()
        {
            using (var scene = new MainScene())
            {
                // Behaviour is cast to CustomerBehaviour to reach PartsAreSetUp.
                var customer = (CustomerBehaviour)ArrivingCustomer(scene).Behaviour;
                Assert.True(customer.PartsAreSetUp);
            }
        }

        [Fact]
        public void CustomersComeToAReturningPlayer()
        {
            using (var scene = new MainScene())
            {
                // Waiting for the starting cat before reloading means the reloaded scene starts
                // from a game that has already begun.
                MainScene.RunUntil(() => scene.Resolve<WorldManager>().GetCatForItemID("CAT_003") != null, "the starting cat");
                SceneManager.LoadScene(Host.Start.MainScene);
                // The ?. and == true make the condition false while no StartableManager exists
                // between the two scene loads.
                MainScene.RunUntil(() => Object.FindObjectOfType<StartableManager>()?.IsGameStarted() == true, "the game start");
                // The managers are resolved from the reloaded scene's SceneContext, not through
                // scene.Resolve.
                var container = Object.FindObjectOfType<Zenject.SceneContext>().Container;
                Assert.False(container.Resolve<WorldManager>().GetInventory().firstTimePlaying);
                Assert.True(container.Resolve<CustomerManager>().CheckForCustomerArrival);
            }
        }

        [Fact]
        public void AVIPsBioOpensFromItsNameTag()
        {
            using (var scene = new MainScene())
            {
                var vip = scene.Resolve<DataManager>().VIPCustomerDB.GetByID("VIP_001");
                // The VIP is queued before ArrivingCustomer runs, so the customer that arrives is
                // expected to be this VIP, which Assert.IsType checks and casts.
                scene.Resolve<VIPManager>().QueueVIPArrival(vip);
                var customer = Assert.IsType<VIPCustomerInstance>(ArrivingCustomer(scene));
                // A VIP shows as one from its second visit, with a trait found on the first.
                customer.HasDoneFirstSession = true;
                customer.UnlockedTraits = new[] { CatCafe.Enums.CatTrait.Friendly };

                var behaviour = (CustomerBehaviour)customer.Behaviour;
                // The tap only shows the name tag once the VIP waits for service.
                MainScene.RunUntil(() => ((CatCafe.AI.CustomerAI)behaviour.AI).CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the VIP waiting");
                // A tap on the waiting customer shows its name tag, whose icon opens the bio.
                Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(behaviour.transform)));
                // Five frames pass so the name tag can appear before its BioButton is clicked.
                EngineStandIn.RunFrames(5);
                Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(behaviour.BioButton.transform)));
                CustomerBioPanel bio = (CustomerBioPanel)scene.Resolve<ModalDialogueContainer>().VIPCustomerBioPanel;
                EngineStandIn.RunFrames(30);
                Assert.True(bio.gameObject.activeSelf);
                // The NameValue text only has to begin with the customer's name, so text after the
                // name does not fail the check.
                Assert.StartsWith(scene.Resolve<CustomerManager>().GetCustomerName(customer), bio.GetComponentsInChildren<Text>().First(t => t.name == "NameValue").text);
            }
        }

        [Fact]
        public void TappingAWaitingCustomersBubbleOpensTheCatList()
        {
            using (var scene = new MainScene())
            {
                CustomerInstance customer = ArrivingCustomer(scene);
                MainScene.RunUntil(() => ((CatCafe.AI.CustomerAI)customer.Behaviour.AI).CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the customer waiting");
                // The thought bubble, not the customer's body, is clicked, and this opens the item
                // selection scroll view.
                Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(((CustomerBehaviour)customer.Behaviour).ThoughtBubble.transform)));
                EngineStandIn.RunFrames(30);
                Assert.True(scene.Resolve<ItemSelectionScrollViewManager>().IsItemSelectionScrollviewOpen());
            }
        }

        [Fact]
        public void ACustomerPairedWithACatPaysInHeartsAndLeaves()
        {
            using (var scene = new MainScene())
            {
                var world = scene.Resolve<WorldManager>();
                CustomerInstance customer = ArrivingCustomer(scene);
                MainScene.RunUntil(() => ((CatCafe.AI.CustomerAI)customer.Behaviour.AI).CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the customer waiting");
                // CAT_003 is the cat placed by ArrivingCustomer, so the customer is paired with a
                // cat already in the world.
                scene.Resolve<InteractionManager>().CreateNewCatInteraction(customer, world.GetCatForItemID("CAT_003"));
                EngineStandIn.RunFrames(30);
                // The session runs on the game's clock; moving it on ends the session.
                world.GetScheduleInstance().TimeCheated += System.TimeSpan.FromMinutes(5);
                MainScene.RunUntil(() => world.GetAllCollectables().Any(), "the customer's hearts");
                EngineStandIn.RunFrames(30);
                // Hearts are read after the collectable appears, so only the tap below can raise
                // them.
                long hearts = world.GetInventory().Hearts;

                Assert.True(EngineStandIn.Click(EngineStandIn.PathOf(world.GetAllCollectables().First().Behaviour.transform)));
                MainScene.RunUntil(() => world.GetInventory().Hearts > hearts, "the hearts collected");
                // Collecting the hearts is followed by the customer leaving the world's list.
                MainScene.RunUntil(() => !world.GetAllCustomersInWorld().Contains(customer), "the customer gone");
            }
        }

        [Fact]
        public void AWaitingCustomerOutsideTheWaitingAreaWalksBackToIt()
        {
            using (var scene = new MainScene())
            {
                CustomerInstance customer = ArrivingCustomer(scene);
                var ai = (CatCafe.AI.CustomerAI)customer.Behaviour.AI;
                MainScene.RunUntil(() => ai.CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the customer waiting");
                var bounds = scene.Resolve<WaitingAreaBounds>();
                // The customer stands at the door, out of the waiting area, when it next decides what to do.
                customer.Behaviour.transform.position = scene.Resolve<NavigationManager>().GetDoorPosition();
                // This confirms that the door really lies outside the waiting area, so the check
                // below is meaningful.
                Assert.False(bounds.IsPointInBounds(customer.Behaviour.transform.position));
                // Setting Unsure makes the AI choose a new action, and within two frames it must
                // pick MoveToWaitingArea.
                ai.CurrentAction = CatCafe.Enums.CustomerAction.Unsure;
                EngineStandIn.RunFrames(2);
                Assert.Equal(CatCafe.Enums.CustomerAction.MoveToWaitingArea, ai.CurrentAction);

                MainScene.RunUntil(() => ai.CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the customer waiting again");
                // After the walk back, the customer's position must lie inside the waiting area.
                Assert.True(bounds.IsPointInBounds(customer.Behaviour.transform.position));
            }
        }

        [Fact]
        public void AVIPWhoseSessionEndsWhileAwayPaysInHeartsAndLeaves()
        {
            using (var scene = new MainScene())
            {
                var world = scene.Resolve<WorldManager>();
                scene.Resolve<VIPManager>().QueueVIPArrival(scene.Resolve<DataManager>().VIPCustomerDB.GetByID("VIP_001"));
                var vip = Assert.IsType<VIPCustomerInstance>(ArrivingCustomer(scene));
                MainScene.RunUntil(() => ((CatCafe.AI.CustomerAI)vip.Behaviour.AI).CurrentAction == CatCafe.Enums.CustomerAction.WaitForService, "the VIP waiting");
                scene.Resolve<InteractionManager>().CreateNewCatInteraction(vip, world.GetCatForItemID("CAT_003"));
                EngineStandIn.RunFrames(30);

                // The app goes to the background and comes back once the session has ended.
                EngineStandIn.Pause(true);
                world.GetScheduleInstance().TimeCheated += System.TimeSpan.FromMinutes(5);
                // The checks below run with no frames after the resume, so the hearts and the
                // departure must come from the resume itself.
                EngineStandIn.Pause(false);

                string name = scene.Resolve<CustomerManager>().GetCustomerName(vip);
                // The collectable must be Hearts and carry the VIP's name as given by
                // CustomerManager.
                Assert.Contains(world.GetAllCollectables(), c => c.Currency == CatCafe.Enums.Currency.Hearts && c.CustomerName == name);
                Assert.DoesNotContain(vip, world.GetAllCustomersInWorld());
            }
        }
    }
}
