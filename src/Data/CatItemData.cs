/*
 * Serializable cat item record that extends ItemData with plain public fields, so the serializer
 * stores each value as it is set.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data {

[Serializable]
public class CatItemData : ItemData {
        public string Name;
        public string Species;
        public ItemRarity Rarity;
        public int LevelUnlocked;
        public string Description;
        public CatTrait[] Traits;
        public string ResourceTag;
        public string HairType;

        public string UpgradeItem1;
        public string UpgradeItem2;

        /// <summary>
        /// Both status fields are enum values from CatCafe.Enums.
        /// </summary>
        public CatIsActiveStatus IsActiveStatus;

        public CatObtainMethod ObtainMethod;
}

}
