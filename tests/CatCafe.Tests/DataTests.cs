/*
 * Builds a DataManager in a container bound the way GlobalInstaller binds it, then checks the
 * loaded game data. One test loads every blob, watches the log for load errors, and cross-checks
 * that IDs named in one table exist in the table they point to. The other gives the manifest a
 * language file that was never downloaded and checks that the built-in strings survive.
 * AssertRewardExists sorts each reward ID by its prefix to the table or code list it must match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Injection;
using CatCafe.Managers;
using UnityEngine;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class DataTests : EngineTest
    {
        /// <summary>DataManager and what it injects, bound as GlobalInstaller binds them.</summary>
        private static DataManager CreateDataManager()
        {
            var container = new DiContainer();
            // The GameObject is named "ProjectContext" only for show; GlobalSettings is handed
            // over as a ready instance, not made by the container.
            container.BindInstance(new GameObject("ProjectContext").AddComponent<GlobalSettings>()).AsSingle();
            container.Bind<CustomerNameManager>().FromNew().AsSingle();
            container.Bind<CustomerRegionToColorsManager>().FromNew().AsSingle();
            container.Bind<DataManager>().FromNew().AsSingle();
            container.Bind<DeviceManager>().FromNew().AsSingle();
            container.Bind<LocalizationManager>().FromNew().AsSingle();
            container.Bind<EncryptionManager>().FromNew().AsSingle();
            // Resolving DataManager builds the managers it injects from the singles bound above,
            // so each is made once per container.
            return container.Resolve<DataManager>();
        }

        [Fact]
        public void LoadDataBlobsLoadsEveryBlobAndTheRowsHoldTogether()
        {
            var loadErrors = new List<string>();
            // This catches any load failure that is logged rather than thrown; only messages
            // starting "Error loading" count.
            Application.logMessageReceived += (message, stack, type) => { if (message.StartsWith("Error loading")) loadErrors.Add(message); };
            DataManager data = CreateDataManager();
            data.LoadDataBlobs();

            Assert.Empty(loadErrors);
            Assert.Contains("GDPR_PRIVACY_POLICY_TITLE", data.LocalisedStrings.Keys);
            Assert.NotNull(data.MiscConfigData);
            Assert.NotEmpty(data.CustomerNameManager.AfricaFemaleNamesDB.Items);
            Assert.Equal("Kwame", data.CustomerNameManager.LookupFirstName("AFM_001", Region.Africa, true));
            Assert.Equal("Arjun", data.CustomerNameManager.LookupFirstName("SAM_001", Region.SouthAsia, true));
            Assert.NotEmpty(data.NewsDB.Items);

            // IDs the code names, and the IDs rows name.
            foreach (string id in new[] { "CAT_003", "CAT_032" }) Assert.NotNull(data.CatsDB.GetByID(id));
            foreach (string id in new[] { "FURN_018", "FURN_021", "FURN_023" }) Assert.NotNull(data.FurnitureDB.GetByID(id));
            Assert.NotNull(data.CatUpgradeItemDB.GetByID("I_UP_C1"));
            Assert.NotNull(data.PlayerLevelDB.GetByID("2"));
            // Each cat must point at two upgrade items that exist, and its first trait must have a
            // personality animation row; a cat with no traits throws here.
            foreach (CatItemData cat in data.CatsDB.Items)
            {
                Assert.NotNull(data.CatUpgradeItemDB.GetByID(cat.UpgradeItem1));
                Assert.NotNull(data.CatUpgradeItemDB.GetByID(cat.UpgradeItem2));
                Assert.Contains(data.PersonalityAnimationsDB.Items, p => p.Trait == cat.Traits[0]);
            }
            foreach (NewGameFurnitureData furniture in data.NewGameFurnitureDB.Items) Assert.NotNull(data.FurnitureDB.GetByID(furniture.ItemID));
            // Each listing in a shop section must name a pack whose PackType equals the section's
            // ShopPackType.
            foreach (ShopSectionData section in data.ShopSectionDB.Items)
                foreach (ShopPackListingData listing in section.ShopPacks) Assert.Equal(section.ShopPackType, data.ShopPackDB.GetByID(listing.ID).PackType);
            // Every reward string from packs, deliveries, event tiers and both replacement
            // rewards, level-ups, compartment minigames and goals goes through AssertRewardExists.
            var rewards = data.ShopPackDB.Items.SelectMany(p => p.Contents)
                .Concat(data.DeliveryItemsDB.Items.SelectMany(d => d.Contents))
                .Concat(data.InGameEventDB.Items.SelectMany(e => e.TierRewards.Append(e.ReplacementReward).Append(e.SecondaryReplacementReward)))
                .Concat(data.PlayerLevelUpRewardsDB.Items.SelectMany(r => r.Rewards))
                .Concat(data.CompartmentMinigameDataDB.Items.SelectMany(c => c.Rewards))
                .Concat(data.GoalItemsDB.Items.Select(g => g.RewardType));
            foreach (string reward in rewards) AssertRewardExists(data, reward);
            foreach (GoalItemData goal in data.GoalItemsDB.Items) Assert.NotNull(data.CatsDB.GetByID(goal.CatID));
            // Single throws unless exactly one mix row has the part's type, and that row's
            // SlotValues count must equal the part's Resources count.
            foreach (PartItemData part in data.CustomerPartsDB.Items)
                Assert.Equal(part.Resources.Length, data.PartTypeToMixesDB.Items.Single(m => m.PartType == part.Type).SlotValues.Length);
            var customerParts = data.VIPCustomerDB.Items.SelectMany(v => v.Parts).Concat(data.UniqueCustomerDB.Items.SelectMany(u => u.Parts));
            foreach (var component in customerParts) Assert.NotNull(data.CustomerPartsDB.GetByID(component.PartID));
            foreach (UniqueCustomerData customer in data.UniqueCustomerDB.Items) Assert.NotNull(data.UniqueCustomerOccupationDB.GetByID(customer.Occupation));
            foreach (Region region in Enum.GetValues(typeof(Region)))
            {
                Assert.Contains(data.RegionToColorsManager.SkinColorWeightsDB.Items, w => w.Region == region);
                Assert.Contains(data.RegionToColorsManager.HairColorWeightsDB.Items, w => w.Region == region);
                Assert.Contains(data.RegionToColorsManager.EyeColorWeightsDB.Items, w => w.Region == region);
            }
            // GoalCreator draws below the count of non-AllComplete rows, so those rows come first.
            var goalTypes = data.GoalCreationItemsDB.Items.Select(g => g.GoalType).ToList();
            // OrderBy is stable and sorts false before true, so the list is unchanged only if no
            // AllComplete row comes before another type: [A, AllComplete, B] sorts to [A, B,
            // AllComplete] and fails.
            Assert.Equal(goalTypes.OrderBy(t => t == GoalType.AllComplete), goalTypes);
        }

        [Fact]
        public void AManifestLanguageFileThatFailsToLoadKeepsTheBuiltInStrings()
        {
            DataManager data = CreateDataManager();
            // The manifest names an English table, but no such file was downloaded.
            data.DLCManifestItems.SetItems(new List<ManifestItemData> { new ManifestItemData { file = "English", type = "json" } });

            data.LoadDLCStringsIfExistsInManifest();

            // Both the live table and the fallback must still hold a built-in key after the failed
            // load.
            Assert.Contains("GDPR_PRIVACY_POLICY_TITLE", data.LocalisedStrings.Keys);
            Assert.Contains("GDPR_PRIVACY_POLICY_TITLE", data.LocalisedStringsFallback.Keys);
        }

        private static void AssertRewardExists(DataManager data, string reward)
        {
            // Only the part before the first ':' is the ID; "FURN_018:2" is checked as "FURN_018".
            string id = reward.Split(':')[0];
            if (id.StartsWith("CAT_")) Assert.NotNull(data.CatsDB.GetByID(id));
            else if (id.StartsWith("FURN_")) Assert.NotNull(data.FurnitureDB.GetByID(id));
            else if (id.StartsWith("I_UP_")) Assert.NotNull(data.CatUpgradeItemDB.GetByID(id));
            else if (id.StartsWith("EVBOOST_")) Assert.Equal(ItemType.EventBooster, ItemManager.GetItemTypeForID(id));
            else if (id.StartsWith("BASK_")) Assert.Equal(id.Substring(5), data.DeliveryItemsDB.GetByID(id.Substring(5))?.PackID);
            else Assert.Contains(id, new[] { "SC", "HC", "FC", "Tokens", "Hearts", "XP", "EC", "FCM", "C", "U", "R", "E", "L" });
        }
    }
}
