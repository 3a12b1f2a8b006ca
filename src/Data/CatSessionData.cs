/*
 * Stores one level's session settings: for each of five rarities, a session length in seconds and
 * a heart reward. The two lookups each pick the field that matches a rarity. Any rarity outside
 * the five cases gives zero, which is TimeSpan.Zero or 0 hearts.
 */
using CatCafe.Enums;
using System;

namespace CatCafe.Data
{
    [Serializable]
    public class CatSessionData : ItemData
    {
        /// <summary>
        /// InteractionManager finds the row to use by matching this value against a cat's level, a
        /// customer's desired level or the constant 10.
        /// </summary>
        public int Level;
        /// <summary>
        /// The five time fields are counts of seconds, because GetSessionTimeForRarity passes them
        /// to TimeSpan.FromSeconds.
        /// </summary>
        public long CommonTime;
        public long UncommonTime;
        public long RareTime;
        public long EpicTime;
        public long LegendaryTime;
        public long CommonHeartRewards;
        public long UncommonHeartRewards;
        public long RareHeartRewards;
        public long EpicHeartRewards;
        public long LegendaryHeartRewards;

        /// <summary>
        /// For example, a RareTime of 300 gives a five-minute TimeSpan for ItemRarity.Rare.
        /// </summary>
        public TimeSpan GetSessionTimeForRarity(ItemRarity rarity)
        {
            long time = 0;
            switch (rarity)
            {
                case ItemRarity.Common:
                    time = CommonTime;
                    break;
                case ItemRarity.Uncommon:
                    time = UncommonTime;
                    break;
                case ItemRarity.Rare:
                    time = RareTime;
                    break;
                case ItemRarity.Epic:
                    time = EpicTime;
                    break;
                case ItemRarity.Legendary:
                    time = LegendaryTime;
                    break;
            }

            return TimeSpan.FromSeconds(time);
        }

        /// <summary>
        /// InteractionManager casts the returned long to int to get the heart reward for an
        /// interaction.
        /// </summary>
        public long GetHeartsForRarity(ItemRarity rarity)
        {
            long hearts = 0;
            switch (rarity)
            {
                case ItemRarity.Common:
                    hearts = CommonHeartRewards;
                    break;
                case ItemRarity.Uncommon:
                    hearts = UncommonHeartRewards;
                    break;
                case ItemRarity.Rare:
                    hearts = RareHeartRewards;
                    break;
                case ItemRarity.Epic:
                    hearts = EpicHeartRewards;
                    break;
                case ItemRarity.Legendary:
                    hearts = LegendaryHeartRewards;
                    break;
            }

            return hearts;
        }
    }
}
