/*
 * Resolves the game's icon and currency sprites, using lookup tables that go from currency to icon
 * type and from icon type to an atlas and sprite name. It also loads sprites directly from
 * Resources by path, from database entries for upgrade items and furniture, and from the hints
 * folder. Atlas lookups go through a new SpriteStorage, which fetches the sprite when its Sprite
 * property is read. The DataManager and IGEventManager given to the constructor are kept for later
 * calls: the first supplies the item and furniture database lookups, and the second decides which
 * name event currency resolves to.
 */
using CatCafe.Enums;
using CatCafe.UI;
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Managers
{
    public class SpriteResourceManager
    {
        /// <summary>
        /// Supplies CatUpgradeItemDB and FurnitureDB, whose entries hold the Resources paths for
        /// item and furniture sprites.
        /// </summary>
        private DataManager _dataManager;
        /// <summary>
        /// Read on each event-currency lookup, so the returned name follows whichever event is
        /// active at the time of the call.
        /// </summary>
        private IGEventManager _igEventManager;

		/// <summary>
		/// Maps a currency to the icon type whose atlas entry draws it; the icon type is then used
		/// as a key into SpriteToAtlas.
		/// </summary>
		private readonly IDictionary<Currency, IconSpriteType> CurrencyToSpriteType = new Dictionary<Currency, IconSpriteType>
		{
			{ Currency.RealCurrency, IconSpriteType.XP },
			{ Currency.Hearts, IconSpriteType.Hearts },
			{ Currency.Tokens, IconSpriteType.Tokens },
			{ Currency.HC, IconSpriteType.HC },
			{ Currency.KittenCurrency, IconSpriteType.KittenCurrency },
			{ Currency.SC, IconSpriteType.SC },
			{ Currency.XP, IconSpriteType.XP },
		};

		/// <summary>
		/// Maps a shop currency to its ordered list of tiered icons, so the list index picks the
		/// tier; for example, index 2 of the SC list is ShopFish2, which SpriteToAtlas maps to
		/// "Fish_03" in the "Currencies" atlas.
		/// </summary>
		public readonly IDictionary<Currency, List<IconSpriteType>> CurrencyToTieredShopSpriteType = new Dictionary<Currency, List<IconSpriteType>>
		{
			{ Currency.SC, new List<IconSpriteType>{IconSpriteType.ShopFish0, IconSpriteType.ShopFish1, IconSpriteType.ShopFish2, IconSpriteType.ShopFish3, IconSpriteType.ShopFish4, IconSpriteType.ShopFish5 }},
			{ Currency.Tokens, new List<IconSpriteType>{ IconSpriteType.ShopTokens0, IconSpriteType.ShopTokens1, IconSpriteType.ShopTokens2, IconSpriteType.ShopTokens3, IconSpriteType.ShopTokens4, IconSpriteType.ShopTokens5 }},
			{ Currency.HC, new List<IconSpriteType>{ IconSpriteType.ShopHC0, IconSpriteType.ShopHC1, IconSpriteType.ShopHC2, IconSpriteType.ShopHC3, IconSpriteType.ShopHC4, IconSpriteType.ShopHC5 }}
		};

		/// <summary>
		/// Maps each icon type to the atlas it lives in and the sprite name inside that atlas;
		/// several highlighted HUD states share the "Back_Icon" sprite, so they look the same.
		/// </summary>
		public readonly IDictionary<IconSpriteType, SpriteToAtlasStorage> SpriteToAtlas = new Dictionary<IconSpriteType, SpriteToAtlasStorage>
		{
			{ IconSpriteType.HC, new SpriteToAtlasStorage("Sprites/Currencies", "KittyKash")},
			{ IconSpriteType.SC, new SpriteToAtlasStorage("Sprites/Currencies", "FishCoin")},
			{ IconSpriteType.Tokens, new SpriteToAtlasStorage("Sprites/Currencies", "Token")},
			{ IconSpriteType.Hearts, new SpriteToAtlasStorage("Sprites/Currencies", "Heart")},
			{ IconSpriteType.XP, new SpriteToAtlasStorage("Sprites/Currencies", "LevelStar")},
			{ IconSpriteType.HeartHUD, new SpriteToAtlasStorage("Sprites/Currencies", "HeartHUD")},
			{ IconSpriteType.BonusHeart, new SpriteToAtlasStorage("Sprites/Currencies", "HeartOrange")},

			{ IconSpriteType.NoteCard, new SpriteToAtlasStorage("Sprites/Currencies", "Harvest_Card")},
			{ IconSpriteType.NoteCardFG, new SpriteToAtlasStorage("Sprites/Currencies", "Harvest_CardFG")},
			{ IconSpriteType.EventCurrencyIcon, new SpriteToAtlasStorage("Sprites/Currencies", "EventCurrency")},

			{ IconSpriteType.DeliveryStartOpening, new SpriteToAtlasStorage("DynamicHUD", "Basket_Icon_Empty")},
			{ IconSpriteType.DeliveryReady, new SpriteToAtlasStorage("DynamicHUD", "Basket_Icon_Max")},
			{ IconSpriteType.DeliveryQueueEmpty, new SpriteToAtlasStorage("DynamicHUD", "Basket_Icon")},

			{ IconSpriteType.DeliveryStartOpeningHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},
			{ IconSpriteType.DeliveryQueueFullHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},
			{ IconSpriteType.DeliveryQueueEmptyHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},

            { IconSpriteType.KittenEventActive, new SpriteToAtlasStorage("DynamicHUD", "KittenFace_Active")},
            { IconSpriteType.KittenEventNormal, new SpriteToAtlasStorage("DynamicHUD", "KittenFace_Default")},

			{ IconSpriteType.CatInventoryNormal, new SpriteToAtlasStorage("DynamicHUD", "Cat_Icon")},
			{ IconSpriteType.CatInventoryAlert, new SpriteToAtlasStorage("DynamicHUD", "Cat_Icon_New")},
			{ IconSpriteType.CatInventoryNormalHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},
			{ IconSpriteType.CatInventoryAlertHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},

			{ IconSpriteType.ToDoIconNormal, new SpriteToAtlasStorage("DynamicHUD", "Goal_Icon")},
			{ IconSpriteType.ToDoIconAlert, new SpriteToAtlasStorage("DynamicHUD", "Goal_Icon_New")},
			{ IconSpriteType.ToDoIconNormalHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},
			{ IconSpriteType.ToDoIconAlertHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},

			{ IconSpriteType.ShopIconNormal, new SpriteToAtlasStorage("DynamicHUD", "Shop_Icon")},
			{ IconSpriteType.ShopIconAlert, new SpriteToAtlasStorage("DynamicHUD", "Shop_Icon_New")},
			{ IconSpriteType.ShopIconNormalHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},
			{ IconSpriteType.ShopIconAlertHighlighted, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},

			{ IconSpriteType.FurnitureInventoryIn, new SpriteToAtlasStorage("DynamicHUD", "Furniture_Icon_In")},
			{ IconSpriteType.FurnitureInventory, new SpriteToAtlasStorage("DynamicHUD", "Furniture_Icon")},

			{ IconSpriteType.FurnitureIcon, new SpriteToAtlasStorage("DynamicHUD", "Furniture_Icon")},

			{ IconSpriteType.BackIcon, new SpriteToAtlasStorage("DynamicHUD", "Back_Icon")},

			{ IconSpriteType.WoodenCrate, new SpriteToAtlasStorage("Sprites/Customisations/Decos/Misc", "FURN_015")},

			{ IconSpriteType.ThoughtBubble3, new SpriteToAtlasStorage("ThoughtBubbles", "ThoughtBubble_3")},
			{ IconSpriteType.ThoughtBubble2, new SpriteToAtlasStorage("ThoughtBubbles", "ThoughtBubble_2")},
			{ IconSpriteType.ThoughtBubble1, new SpriteToAtlasStorage("ThoughtBubbles", "ThoughtBubble_1")},
			{ IconSpriteType.Attention, new SpriteToAtlasStorage("ThoughtBubbles", "AttentionIcon")},

			{ IconSpriteType.CatnipEvent, new SpriteToAtlasStorage("DynamicHUD", "CatnipEventIcon")},
			{ IconSpriteType.MatatabiEvent, new SpriteToAtlasStorage("DynamicHUD", "MatatabiEventIcon")},
			{ IconSpriteType.LeavesEvent, new SpriteToAtlasStorage("DynamicHUD", "LeavesEventIcon")},
			{ IconSpriteType.PaperBallEvent, new SpriteToAtlasStorage("DynamicHUD", "PaperEventIcon")},
			{ IconSpriteType.BonusTokenEvent, new SpriteToAtlasStorage("DynamicHUD", "TokenEventIcon")},
			{ IconSpriteType.BonusFishEvent, new SpriteToAtlasStorage("DynamicHUD", "FishEventIcon")},

			{ IconSpriteType.IconHelp, new SpriteToAtlasStorage("DynamicHUD", "Icon_Help_Dynamic") },

			{ IconSpriteType.DeliveryBasketCommon, new SpriteToAtlasStorage("DynamicHUD", "Basket_Common")},
			{ IconSpriteType.DeliveryBasketUncommon, new SpriteToAtlasStorage("DynamicHUD", "Basket_Uncommon")},
			{ IconSpriteType.DeliveryBasketRare, new SpriteToAtlasStorage("DynamicHUD", "Basket_Rare")},
			{ IconSpriteType.DeliveryBasketEpic, new SpriteToAtlasStorage("DynamicHUD", "Basket_Epic")},
			{ IconSpriteType.DeliveryBasketLegendary, new SpriteToAtlasStorage("DynamicHUD", "Basket_Legendary")},

			{ IconSpriteType.DeliveryBasketCommonFront, new SpriteToAtlasStorage("DynamicHUD", "Basket_Common_Front")},
			{ IconSpriteType.DeliveryBasketUncommonFront, new SpriteToAtlasStorage("DynamicHUD", "Basket_Uncommon_Front")},
			{ IconSpriteType.DeliveryBasketRareFront, new SpriteToAtlasStorage("DynamicHUD", "Basket_Rare_Front")},
			{ IconSpriteType.DeliveryBasketEpicFront, new SpriteToAtlasStorage("DynamicHUD", "Basket_Epic_Front")},
			{ IconSpriteType.DeliveryBasketLegendaryFront, new SpriteToAtlasStorage("DynamicHUD", "Basket_Legendary_Front")},

			{ IconSpriteType.ShopFish0, new SpriteToAtlasStorage("Currencies", "Fish_01")},
			{ IconSpriteType.ShopFish1, new SpriteToAtlasStorage("Currencies", "Fish_02")},
			{ IconSpriteType.ShopFish2, new SpriteToAtlasStorage("Currencies", "Fish_03")},
			{ IconSpriteType.ShopFish3, new SpriteToAtlasStorage("Currencies", "Fish_04")},
			{ IconSpriteType.ShopFish4, new SpriteToAtlasStorage("Currencies", "Fish_05")},
			{ IconSpriteType.ShopFish5, new SpriteToAtlasStorage("Currencies", "Fish_06")},

			{ IconSpriteType.ShopHC0, new SpriteToAtlasStorage("Currencies", "Kittykash_01")},
			{ IconSpriteType.ShopHC1, new SpriteToAtlasStorage("Currencies", "Kittykash_02")},
			{ IconSpriteType.ShopHC2, new SpriteToAtlasStorage("Currencies", "Kittykash_03")},
			{ IconSpriteType.ShopHC3, new SpriteToAtlasStorage("Currencies", "Kittykash_04")},
			{ IconSpriteType.ShopHC4, new SpriteToAtlasStorage("Currencies", "Kittykash_05")},
			{ IconSpriteType.ShopHC5, new SpriteToAtlasStorage("Currencies", "Kittykash_06")},

			{ IconSpriteType.ShopTokens0, new SpriteToAtlasStorage("Currencies", "Token_01")},
			{ IconSpriteType.ShopTokens1, new SpriteToAtlasStorage("Currencies", "Token_02")},
			{ IconSpriteType.ShopTokens2, new SpriteToAtlasStorage("Currencies", "Token_03")},
			{ IconSpriteType.ShopTokens3, new SpriteToAtlasStorage("Currencies", "Token_04")},
			{ IconSpriteType.ShopTokens4, new SpriteToAtlasStorage("Currencies", "Token_05")},

			{ IconSpriteType.GuidanceArrow, new SpriteToAtlasStorage("DynamicHUD", "SoftGuidanceArrow")},

			{ IconSpriteType.CatNew, new SpriteToAtlasStorage("DynamicHUD", "CatNew")},
		};

		/// <summary>
		/// Only stores the two managers; nothing is loaded here, so every lookup happens when a
		/// method is called.
		/// </summary>
		public SpriteResourceManager(DataManager dataManager, IGEventManager igEventManager)
        {
            _dataManager = dataManager;
            _igEventManager = igEventManager;
		}

        /// <summary>
        /// Loads one sprite out of the named atlas, going through SpriteStorage and not through the
        /// SpriteToAtlas table, so callers can pass an AtlasName and SpriteName pair taken from
        /// that table.
        /// </summary>
        public UnityEngine.Sprite LoadSpriteFromBundle(string bundle, string spriteName)
        {
            UnityEngine.Sprite sprite = null;

            // A new storage is built on every call, so this method keeps no sprite between calls.
            SpriteStorage cachedStorage = new SpriteStorage(bundle, spriteName);
            sprite = cachedStorage.Sprite;

            // When the atlas or sprite cannot be found, the failure is logged with both names, and
            // a sprite built on a fresh 1x1 texture is returned in place of null.
            if(sprite == null)
            {
                Debug.LogFormat("<color=red>Sprite doesn't exist {0}/{1}</color>", bundle, spriteName);
                sprite = Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero);
            }
            return sprite;
        }

        /// <summary>
        /// Resources.Load returns null when no sprite asset exists at the path, and this method
        /// hands that null straight to the caller.
        /// </summary>
        public Sprite LoadSprite(string spritePath)
        {
            return Resources.Load<Sprite>(spritePath);
        }

        /// <summary>
        /// Returns the sprite name used for a currency's icon; the fixed names match the SpriteName
        /// values of the "Sprites/Currencies" entries in SpriteToAtlas.
        /// </summary>
        public string GetCurrencySpriteName(Currency currency)
        {
            // Fallback for any currency without a case below, such as RealCurrency or
            // KittenCurrency, so those currencies show the heart sprite name.
            string spriteName = "Heart";

            switch (currency)
            {
				// Event currency has no fixed art; its name comes from the active event, or from
				// the catnip name when no event is running.
				case Currency.EventCurrency:
					spriteName = GetSpriteForCurrentlyActiveEvent();
					break;
                case Currency.HC:
                    spriteName = "KittyKash";
                    break;
                case Currency.Hearts:
                    spriteName = "Heart";
                    break;
                case Currency.SC:
                    spriteName = "FishCoin";
                    break;
                case Currency.Tokens:
                    spriteName = "Token";
                    break;
                case Currency.XP:
                    spriteName = "LevelStar";
                    break;
            }

            return spriteName;
        }

		///Returns the image path of the active event, or a default name when no event is active
		public string GetSpriteForCurrentlyActiveEvent()
		{
			// ActiveIGEvent is read only after EventIsActive is true, so this method never reads
			// an event while none is running.
			if (_igEventManager.EventIsActive)
			{
				return _igEventManager.ActiveIGEvent.EventImagePath;
			}
			//Return a "default" name when no event is active.
			else
			{
				return "EventItem_Catnip";
			}
		}

		/// <summary>
		/// Looks up the upgrade item by its ID and loads the sprite stored at that entry's Path
		/// from Resources.
		/// </summary>
		public Sprite GetSpriteForUpgradeItemID(string itemID)
        {
            return Resources.Load<Sprite>(_dataManager.CatUpgradeItemDB.GetByID(itemID).Path);
        }

        /// <summary>
        /// Loads the preview image (PreviewResourcePath) of a furniture entry, not its in-scene
        /// art.
        /// </summary>
        public Sprite GetPreviewSpriteForFurnitureID(string furnitureID)
        {
            return Resources.Load<Sprite>(_dataManager.FurnitureDB.GetByID(furnitureID).PreviewResourcePath);
        }
        public Sprite GetSpriteForGoalHelpSpriteName(string goalHelpSpriteName)
        {
            // Hint sprites sit under a fixed Resources folder, so a name such as "Tap" loads
            // "Sprites/Hints/Tap".
            return Resources.Load<Sprite>("Sprites/Hints/" + goalHelpSpriteName);
        }
    }
}
