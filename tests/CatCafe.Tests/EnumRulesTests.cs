/*
 * Checks that ItemRarityHelper converts rarities to and from letter codes, and steps them up or
 * down.
 */
using CatCafe.Enums;
using Xunit;

namespace CatCafe.Tests
{
    public class EnumRulesTests
    {
        [Fact]
        public void RarityStepsFollowTheCodesAndClampAtTheEnds()
        {
            Assert.Equal(ItemRarity.Epic, ItemRarityHelper.Upgrade(ItemRarityHelper.GetRarityFromString("R")));
            Assert.Equal("U", ItemRarityHelper.GetStringFromRarity(ItemRarityHelper.Downgrade(ItemRarity.Rare)));
            // At either end, Upgrade and Downgrade return the rarity unchanged.
            Assert.Equal(ItemRarity.Legendary, ItemRarityHelper.Upgrade(ItemRarity.Legendary));
            Assert.Equal(ItemRarity.Common, ItemRarityHelper.Downgrade(ItemRarity.Common));
        }
    }
}
