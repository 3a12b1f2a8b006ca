using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Delivery;
using Runaway.Extensions;
using Runaway.Extensions.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class DeliveryRewardTests
    {
        [Fact]
        public void ADeliverysRewardsBecomeItsRewardCards()
        {
            EngineStandIn.Reset();
            var container = new DiContainer();
            // The card pictures load from bundles, which are blank here; no data or event is needed.
            container.BindInstance<DataManager>(null);
            container.BindInstance<IGEventManager>(null);
            container.BindInstance(new AssetBundleManager());
            container.Bind<ResourceManager>().FromNew().AsSingle();
            container.BindFactory<DeliveryRewardCard, DeliveryRewardCard.Factory>()
                .FromComponentInNewPrefab(Resources.Load<GameObject>("Prefabs/DeliveryRewardCard"));
            var factory = container.Resolve<DeliveryRewardCard.Factory>();

            // As the delivery manager makes them: 5 fish under a 1.5 fever, 2 upgrade items, a cat.
            var rewards = new List<DeliveryRewardBase>
            {
                new DeliveryRewardBase(Currency.SC, 5, 1.5f),
                new DeliveryRewardBase(new CatUpgradeItemData { ID = "I_UP_001" }, 2),
                new DeliveryRewardBase(new CatInstance(new CatItemData { ID = "CAT_001", ResourceTag = "Tabby" }), 1),
            };
            // As the reward container makes a card for each reward.
            List<DeliveryRewardCard> cards = rewards.Select(r =>
                r.CatInstance != null ? factory.Create(r.CatInstance, 1) :
                r.CatUpgradeItem != null ? factory.Create(r.CatUpgradeItem, r.Amount) :
                factory.Create(r.Currency, r.Amount)).ToList();

            Assert.Equal(new[] { ItemType.SC, ItemType.CatUpgradeItem, ItemType.Cats }, cards.Select(c => c.ItemType));
            Text fish = cards[0].transform.SearchForNamedChild<Text>("AmountText");
            Assert.Equal("5", fish.text);
            Assert.Equal("2", cards[1].transform.SearchForNamedChild<Text>("AmountText").text);
            Assert.False(cards[2].transform.SearchForNamedChild<Text>("AmountText").gameObject.activeSelf);

            // The fever shows what the delivery paid, rounded up as it pays; a later video
            // doubling counts from the card's own amount.
            cards[0].ShowMultiple(rewards[0].AmountModifier);
            Assert.Equal("8", fish.text);
            cards[0].ShowMultiple(2f * rewards[0].AmountModifier);
            Assert.Equal("15", fish.text);
        }
    }
}
