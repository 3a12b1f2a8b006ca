/*
 * Serializable definition of one furniture item, extending ItemData with shop, placement and
 * rendering settings; FurnitureInstance, FurnitureStorageInstance and ShopItemInstance are built
 * from it, and the shop uses its ID, Name, Description and Cost to make a single-item pack priced
 * in Tokens.
 */
using System;
using UnityEngine;
using CatCafe.Enums;

namespace CatCafe.Data
{
    [System.Serializable]
    public class FurnitureItemData : ItemData
    {
        public string Name;
        public ItemRarity Rarity;
        public int LevelUnlocked;
        public string Description;
        public string ResourcePath;
        public FurnitureType FurnitureType;
        public long Cost;
        public FurnitureObtainMethod ObtainMethod;
        public float HitboxDepth;
        public FurnitureInteractionType InteractionTag;
        public int GridSizeX;
        public int GridSizeY;
        public bool OneOff;
        public string PreviewResourcePath;
        public bool IsTable;
        /// <summary>
        /// BottomLeft and TopRight give two opposite corners of a rectangle as X/Y pairs.
        /// </summary>
        public float BottomLeftX;
        public float BottomLeftY;
        public float TopRightX;
        public float TopRightY;
        public int DisplayOrder;
        public string PackedResource1;
        public string PackedResource2;
        public string PackedResource3;
        public bool IsFCMCustomisation;
        public float RendererOffsetX;
        public float RendererOffsetY;
        public float InteractionPointOffsetX;
        public float InteractionPointOffsetY;
        public bool UsesForegroundRenderer;
    }
}
