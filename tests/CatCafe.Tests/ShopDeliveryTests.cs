/*
 * Plays shop, delivery, club, free-video and tutorial flows in the main scene as taps. Tap waits
 * for a path to appear, clicks it and lets a second of game time pass. OpenBasket swipes the
 * reward basket open, taps through its cards until Close shows, and closes it. Assertions read
 * currencies, deliveries and goals from managers resolved from the scene, and read texts from UI
 * found by path. Some tests first raise the player to level 3 with 400 XP, confirming one level-up
 * dialogue per level gained.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.UIButton;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The shop, deliveries and their reward basket, player levels and the tutorial, driven through the main scene
    /// as a player taps them.
    /// </summary>
    [Collection("Engine")]
    public class ShopDeliveryTests : EngineTest
    {
        const string Shop = "MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/ShopButton";
        const string Rewards = "MainUI/WindowsCanvas/DeliveryRewards/";
        /// <summary>
        /// Clone names repeat across rows and cards, so this path reaches whichever card Find
        /// returns first. The tests rely on that card being the 100-fish pack.
        /// </summary>
        const string Card = "MainUI/WindowsCanvas/ShopUI/Viewport/Content/Rows/ShopRow(Clone)/LayoutChild/ShopCard(Clone)/Card/";
        const string Buy = "MainUI/WindowsCanvas/ShopCardInformationUI/ShopCardInformationCard/SizeAndScale/BuyButton";
        const string Modal = "MainUI/ModalCanvas/ModalDialogueContainer/";
        const string LevelUp = Modal + "ModalLevelUpDialoguePanel/Container/";
        const string Slot = "MainUI/WindowsCanvas/DeliveryContainer/DeliverySlots/SlotHolder/DeliverySlot(Clone)/DeliveryAvailable/";

        /// <summary>Taps the object at the path once it shows, then lets a second pass.</summary>
        internal static void Tap(string path)
        {
            // The path also serves as the description shown if the object never appears.
            MainScene.RunUntil(() => GameObject.Find(path) != null, path);
            Assert.True(EngineStandIn.Click(path));
            EngineStandIn.RunSeconds(1f);
        }

        /// <summary>The basket is swiped up, its cards tapped through, and the rewards closed.</summary>
        static void OpenBasket()
        {
            // Two seconds pass before the swipe, and then a drag of 300 upward on the tap area
            // opens the basket.
            MainScene.RunUntil(() => GameObject.Find(Rewards + "TapArea") != null, "the reward basket");
            EngineStandIn.RunSeconds(2f);
            EngineStandIn.Deliver(EngineStandIn.Drag(Rewards + "TapArea", "0,300"));
            // The predicate taps and waits half a second on every check, so it keeps tapping
            // through the reward cards until Close exists.
            MainScene.RunUntil(() =>
            {
                EngineStandIn.Click(Rewards + "TapArea");
                EngineStandIn.RunSeconds(0.5f);
                return GameObject.Find(Rewards + "Close") != null;
            }, "the rewards' close button");
            Tap(Rewards + "Close");
            // Closing removes the tap area along with the basket.
            Assert.Null(GameObject.Find(Rewards + "TapArea"));
        }

        [Fact]
        public void SoftCurrencyPackIsBoughtAndItsBasketCollected()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                Tap(Shop);
                Tap(Card + "SpecialBackground");
                long sc = inventory.GetCurrency(Currency.SC);
                Tap(Buy);
                // The pack's price is paid and its basket's 20 fish given as it opens.
                Assert.Equal(sc - 100 + 20, inventory.GetCurrency(Currency.SC));
                OpenBasket();
            }
        }
    
        [Fact]
        public void EarnedDeliveryIsStartedHurriedWithHardCurrencyAndCollected()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                DeliveryManager deliveries = scene.Resolve<DeliveryManager>();
                // Experience to level 3, where deliveries can be hurried; each level shows its dialogue.
                inventory.ModifyCurrency(Currency.XP, 400);
                Assert.Equal(3, inventory.GetPlayerLevel());
                Tap(LevelUp + "Confirm");
                Tap(LevelUp + "Confirm");
                // Once both dialogues are confirmed, no level-up dialogue is left.
                Assert.Null(GameObject.Find(LevelUp + "Confirm"));

                // 40 hearts earn exactly one delivery.
                inventory.ModifyCurrency(Currency.Hearts, 40);
                Assert.Single(deliveries.EarnedDeliveries);
                Tap("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/DeliveryButton");
                Tap(Slot + "DeliveryRoot/DeliveryImage");
                Tap(Slot + "DeliveryRoot/MoreInfo/StartDeliveryButton/Button");
                Assert.True(deliveries.EarnedDeliveries[0].TimerIsCountingDown);

                // The first tap on hurry asks to confirm; the second pays, and the server takes it too.
                long hc = inventory.GetCurrency(Currency.HC);
                // LastHCTransaction is read so the test can see that the server recorded the
                // spend, not just the local balance.
                int transaction = scene.Resolve<WorldManager>().GetInventory().LastHCTransaction;
                Tap(Slot + "DeliveryRoot/DeliveryInfo/HurryButton/Button");
                Tap(Slot + "DeliveryRoot/DeliveryInfo/HurryButton/Button");
                Assert.True(inventory.GetCurrency(Currency.HC) < hc);
                Assert.True(scene.Resolve<WorldManager>().GetInventory().LastHCTransaction > transaction);

                // After hurrying, the basket has arrived and can be tapped and opened at once.
                Tap(Slot + "BasketArrived");
                OpenBasket();
                Assert.Empty(deliveries.EarnedDeliveries);
                // The collected slot is gone without an error.
                Assert.Null(GameObject.Find(Modal + "ModalErrorDialoguePanel"));
            }
        }
    
        [Fact]
        public void StorePackAnswersUnpaidAndAPackBeyondTheBalanceAsksForMoreCurrency()
        {
            using (var scene = new MainScene())
            {
                Tap(Shop);
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                // Changing the balance by 50 minus itself sets soft currency to exactly 50; from
                // 120, for example, the change is -70.
                inventory.ModifyCurrency(Currency.SC, 50 - inventory.GetCurrency(Currency.SC));
                Tap(Card + "SpecialBackground");
                Assert.Equal("Buy", GameObject.Find(Buy + "/BuyText").GetComponent<Text>().text);
                Tap(Buy);
                // The refused purchase leaves the balance at 50 and shows the not-enough-fish
                // prompt instead.
                Assert.Equal(50, inventory.GetCurrency(Currency.SC));
                Assert.Equal("Not enough Fish", GameObject.Find(Modal + "PurchaseMoreCurrencyPrompt/Title").GetComponent<Text>().text);
                Tap(Modal + "PurchaseMoreCurrencyPrompt/Confirm");
                // Confirming the prompt leaves the shop open.
                Assert.True(scene.Resolve<ShopUI>().gameObject.activeSelf);
                // The store's basket (its path is shared with the cards before it, so it is tapped where it
                // is): a second tap on buy confirms, and the store refuses it unpaid.
                ShopCard basket = Object.FindObjectsOfType<ShopCard>().Single(c => c.ShopPackID == "PACK_BASKET_STORE");
                // The card's button is clicked directly, with an event that has no EventSystem.
                basket.Card.transform.Find("NormalBackground").GetComponent<CustomButton>().OnPointerClick(new PointerEventData(null));
                EngineStandIn.RunSeconds(1f);
                Tap(Buy);
                Tap(Buy);
                Assert.Equal("The purchase failed.", GameObject.Find(Modal + "ModalErrorDialoguePanel/Description").GetComponent<Text>().text);
                Tap(Modal + "ModalErrorDialoguePanel/Confirm");
            }
        }

        [Fact]
        public void ATapOnTheShopButtonUnderAnOpenCardDetailLandsOnItsBlocker()
        {
            using (new MainScene())
            {
                Tap(Shop);
                Tap(Card + "SpecialBackground");
                // While the card detail is open its blocker takes the tap, so Click reports that
                // the shop button was not hit.
                Assert.False(EngineStandIn.Click(Shop));
                EngineStandIn.RunSeconds(1f);
                // The faux close button dismisses the detail, after which no Buy button is left.
                Tap("MainUI/WindowsCanvas/ShopCardInformationUI/ShopCardInformationCard/SizeAndScale/FauxCloseButton");
                Assert.Null(GameObject.Find(Buy));
            }
        }

        [Fact]
        public void ClubIsRefusedUnpaidAndAPaidOneGivesItsDailyBonusOnce()
        {
            using (var scene = new MainScene())
            {
                const string Area = "MainUI/WindowsCanvas/ShopUI/Viewport/Content/FCMShopArea/";
                FCMManager club = scene.Resolve<FCMManager>();
                Tap(Shop);
                // The non-member area opens the membership panel. Its buy is refused with an error
                // dialogue and leaves the player outside the club.
                Tap(Area + "MemberNOPE/Backing");
                Tap("MainUI/WindowsCanvas/ObdevikClubMembershipPanel/Container/Buttons/BuySubscription");
                Tap(Modal + "ModalErrorDialoguePanel/Confirm");
                Assert.False(club.IsPlayerFCM());
                Tap("MainUI/WindowsCanvas/ObdevikClubMembershipPanel/Container/Close");

                // Paid, as only a test can make it: the store completes the subscription.
                scene.Resolve<IAPManager>()._debugGiveFreePurchase("catcafe.subscription.fcm");
                EngineStandIn.RunSeconds(1f);
                Assert.True(club.IsPlayerFCM());
                // A new membership reports 30 days left.
                Assert.Equal(30, club.GetPortionalDaysOfMembershipRemaining());
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                long hc = inventory.GetCurrency(Currency.HC);
                Tap(Area + "MemberYES/ClaimButton");
                // The first claim adds hard currency; the second claim straight after adds none.
                Assert.True(inventory.GetCurrency(Currency.HC) > hc);
                hc = inventory.GetCurrency(Currency.HC);
                Tap(Area + "MemberYES/ClaimButton");
                Assert.Equal(hc, inventory.GetCurrency(Currency.HC));
            }
        }
    
        [Fact]
        public void FreeVideoBasketIsWatchedForARareBasket()
        {
            using (var scene = new MainScene())
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                inventory.ModifyCurrency(Currency.XP, 400);
                Tap(LevelUp + "Confirm");
                Tap(LevelUp + "Confirm");
                Tap("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/DeliveryButton");
                // The watch button sits on the placeholder slot that stands for the empty rack.
                Tap("MainUI/WindowsCanvas/DeliveryContainer/DeliverySlots/SlotHolder/DeliverySlotPlaceHolder(Clone)/DeliveryVideoBonus/WatchButton");
                // The video watched, a basket of rarity 2 is put on the empty rack.
                Assert.Equal(2, scene.Resolve<DeliveryManager>().EarnedDeliveries.Single().DeliveryItemData.Rarity);
            }
        }
    
        [Fact]
        public void TutorialRunsFromItsFirstStepToTheFinishDialogue()
        {
            using (var scene = new MainScene())
            {
                const string Tutorial = "MainUI/WindowsCanvas/TutorialUIContainer/Card/";
                StatisticsManager stats = scene.Resolve<StatisticsManager>();
                GoalManager goals = scene.Resolve<GoalManager>();
                // The cat-inventory circle waits transparent for its first pulse, with a sprite for look to print.
                Image catHint = GameObject.Find("MainUI/CatCircleHintCanvas/Hint").GetComponent<Image>();
                Assert.Equal(0f, catHint.color.a);
                Assert.NotNull(catHint.sprite);
                Tap(Tutorial + "HelpIcon");
                Tap(Modal + "ModalGoalHelperDialoguePanel/Container/Confirm");

                // As the café reports them: the starting cat adopted, then assigned to a customer.
                long sc = scene.Resolve<InventoryManager>().GetCurrency(Currency.SC);
                // Single throws unless the café holds exactly one cat at this point.
                scene.Resolve<WorldManager>().GetAllCats().Single().Level = 1;
                stats.SendEvent(TrackedEvent.AdoptCat);
                // Each event is confirmed by waiting for the first goal to change: first to the
                // Assign type, then to a goal that is no longer SoloGoal.
                MainScene.RunUntil(() => goals._goalInstances[0].Type == GoalType.Assign, "the second step");
                // The interaction event is sent with an empty detail dictionary.
                stats.SendEvent(TrackedEvent.CustomerInteraction, new System.Collections.Generic.Dictionary<string, string>());
                MainScene.RunUntil(() => !goals._goalInstances[0].SoloGoal, "the end of the tutorial's steps");
                Tap(Modal + "ModalNotificationDialoguePanel/Confirm");
                // Finishing the tutorial pays at least 20 soft currency.
                Assert.True(scene.Resolve<InventoryManager>().GetCurrency(Currency.SC) >= sc + 20);
                // Assert.False on a GameObject uses Unity's bool conversion, so the container must
                // be missing or destroyed; Find already misses inactive objects.
                Assert.False(GameObject.Find("MainUI/WindowsCanvas/TutorialUIContainer"));
            }
        }
    }
}
