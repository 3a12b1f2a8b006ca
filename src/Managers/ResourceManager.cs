/*
 * Resolves sprites, localisation keys, collection sounds and Spine skeleton data for items,
 * currencies, cats, furniture and UI icons. Sprites arrive by two routes. Synchronous getters read
 * `_cachedAtlases`, which `CacheSpriteAtlases` fills by loading every atlas listed in
 * `_atlasCachePile` through the `AssetBundleManager`, so that coroutine has to finish first.
 * Asynchronous getters ask the `AssetBundleManager` for an atlas sprite and hand the result to a
 * callback. Enum-keyed icons go through the `SpriteResourceManager`'s `SpriteToAtlas` table and
 * then through the cached atlases. `UnloadCachedAssets` empties the cache and unloads the same
 * bundles, after which the synchronous getters need the atlases cached again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatCafe.Data;

using Runaway.Extensions.Managers;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UnityEngine.U2D;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.UI;
using Spine.Unity;

namespace CatCafe.Managers
{
    /// <summary>
    /// No constructor takes dependencies, so every field below stays null until Zenject calls
    /// `Initialise`.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Built inside `Initialise` rather than injected. It supplies the icon-enum table, the
        /// currency sprite names and the tiered shop icons used below.
        /// </summary>
        SpriteResourceManager _spriteManager;
        DataManager _dataManager;
        AssetBundleManager _assetBundleManager;

        //assetbundle atlases
        Dictionary<string, string> _atlasCachePile = new Dictionary<string, string>()
        {
            {"Currencies", "Currencies" },
            {"Customisations", "Customisations" },
            {"Items", "Items" },
            {"Traits", "Traits" },
            {"Shelf", "Shelf" },
            {"CatPortraits", "CatPortraits" },
            {"Hints", "Hints" },
            {"ThoughtBubbles", "ThoughtBubbles" },
            {"DynamicHUD", "DynamicHUD" },
        };
        /// <summary>
        /// Guards `CacheSpriteAtlases` so overlapping coroutine runs do not request the same
        /// bundles twice. It is true from before the first atlas request until after the last one
        /// returns.
        /// </summary>
        bool _atlasesLoading;
        /// <summary>
        /// Filled by `CacheAtlas` as each bundle load reports back, keyed by the atlas names in
        /// `_atlasCachePile`. Most synchronous getters index it directly with names such as "Items"
        /// or "DynamicHUD", so they throw `KeyNotFoundException` when that atlas is not cached.
        /// `GetSpriteFromCachedAtlas` logs and returns null in that case instead.
        /// </summary>
        Dictionary<string, SpriteAtlas> _cachedAtlases = new Dictionary<string, SpriteAtlas>();

#region Initialisation

        /// <summary>
        /// Zenject method injection: the container calls this after construction. The
        /// `SpriteResourceManager` is created here with the same `DataManager` and event manager,
        /// so it exists only once injection has happened.
        /// </summary>
        [Inject]
        public void Initialise(DataManager dataManager, IGEventManager iGEventManager, AssetBundleManager assetBundleManager)
        {
            _dataManager = dataManager;
            _spriteManager = new SpriteResourceManager(_dataManager, iGEventManager);
            _assetBundleManager = assetBundleManager;
        }


        /// <summary>
        /// Coroutine that requests each atlas in `_atlasCachePile` one at a time, waiting on each
        /// request before starting the next. A second caller that arrives while a run is in
        /// progress polls the flag each frame, then ends without loading anything, so it resumes
        /// only after the first run has finished.
        /// </summary>
        public IEnumerator CacheSpriteAtlases()
        {
            if (_atlasesLoading)
            {
                //wait for already running operation of this sort to finish. 
                while (_atlasesLoading)
                {
                    // Yielding null waits one frame before the flag is checked again.
                    yield return null;
                }
                yield break;
            }

            // Set before the first yield, so a caller starting later in the same frame already
            // sees a load in progress and waits.
            _atlasesLoading = true;
            foreach (var atlasName in _atlasCachePile.Keys)
            {
                // The lambda captures the `foreach` variable, which C# creates fresh for each
                // iteration. Each callback therefore stores its atlas under its own name, not the
                // last one.
                Action<SpriteAtlas> onAtlasLoaded = (atlas) => { CacheAtlas(atlasName, atlas); };
                // The dictionary value is passed as the bundle name and the key as the asset name.
                // Yielding the request keeps this loop from moving on until that atlas's load
                // returns.
                yield return _assetBundleManager.GetAssetFromBundleCoroutine(_atlasCachePile[atlasName], atlasName, onAtlasLoaded);
            }
            // Cleared only after the loop, which releases any callers waiting in the polling
            // branch above.
            _atlasesLoading = false;
        }

        /// <summary>
        /// Clears the cached references first, then unloads each bundle named by the value side of
        /// `_atlasCachePile`. Afterwards, any getter that indexes `_cachedAtlases` directly throws
        /// until `CacheSpriteAtlases` runs again.
        /// </summary>
        public void UnloadCachedAssets()
        {
            _cachedAtlases.Clear();
            foreach (var bundleName in _atlasCachePile.Values)
            {
                _assetBundleManager.UnloadAssetBundle(bundleName);
            }
        }

        /// <summary>
        /// Indexer assignment overwrites an existing entry, so re-running the caching replaces
        /// atlases rather than failing on duplicate keys.
        /// </summary>
        void CacheAtlas(string atlasName, SpriteAtlas loadedAtlas)
        {
            _cachedAtlases[atlasName] = loadedAtlas;
        }

        /// <summary>
        /// Checked lookup used by the enum-driven and shop-pack paths. An uncached atlas name logs
        /// an error and returns null rather than throwing.
        /// </summary>
        public Sprite GetSpriteFromCachedAtlas(string atlasName, string spriteName)
        {
            if (_cachedAtlases.ContainsKey(atlasName))
            {
                return _cachedAtlases[atlasName].GetSprite(spriteName);
            }

            Debug.LogErrorFormat("Atlas is not cached: {0}", atlasName);
            return null;


        }



#endregion

#region Sprites

        /// <summary>
        /// Two-step lookup. The `IconSpriteType` is mapped to an atlas/sprite name pair through the
        /// `SpriteResourceManager` table, and that pair is then read from the cached atlases. An
        /// unmapped enum logs a warning and returns null, and an uncached atlas logs an error and
        /// returns null.
        /// </summary>
        public Sprite LoadSpriteFromEnum(IconSpriteType iconSpriteType)
        {
            SpriteToAtlasStorage atlasData;
            if (_spriteManager.SpriteToAtlas.TryGetValue(iconSpriteType, out atlasData))
            {
                return GetSpriteFromCachedAtlas(atlasData.AtlasName, atlasData.SpriteName);
            }
            Debug.LogWarningFormat("Sprite could not be loaded from enum: {0}", iconSpriteType.ToString());
            return null;
        }

        //NOT SAFE FOR USAGE IN EVENT REWARDS
        public void GetSpriteForID(string itemID, Image image)
        {
            // The null check runs when the callback fires, so an `Image` destroyed while the load
            // was pending is skipped. Unity's == null is true for destroyed objects.
            GetSpriteForIDAsync(itemID, delegate (Sprite sprite)
            {
                if (image != null)
                {
                    image.sprite = sprite;
                    image.gameObject.SetActive(true);
                }

            });
        }


        /// <summary>
        /// The item type is derived from the ID string alone through
        /// `ItemManager.GetItemTypeForID`. Types not listed in this switch, such as
        /// `GenericCurrency` or `EventBooster`, leave `onLoadAction` uncalled.
        /// </summary>
        public void GetSpriteForIDAsync(string itemID, Action<Sprite> onLoadAction)
        {
            var itemType = ItemManager.GetItemTypeForID(itemID);
            switch (itemType)
            {
                case ItemType.Cats:
                    // Cats use their record's `ResourceTag` as the portrait sprite name, not the
                    // item ID.
                    GetCatPortraitAsync(_dataManager.CatsDB.GetByID(itemID).ResourceTag, onLoadAction);
                    break;
                case ItemType.Furniture:
                case ItemType.FurnitureStorage:
                    GetSpriteFromCustomisationID(itemID, onLoadAction);
                    break;
                case ItemType.CatUpgradeItem:
                    GetSpriteFromUpgradeItemIDAsync(itemID, onLoadAction);
                    break;
                case ItemType.HC:
                    GetSpriteFromCurrencyAsync(Currency.HC, onLoadAction);
                    break;
                case ItemType.SC:
                    GetSpriteFromCurrencyAsync(Currency.SC, onLoadAction);
                    break;
                case ItemType.FC:
                    // The FC item type is shown with the `Currency.Tokens` sprite.
                    GetSpriteFromCurrencyAsync(Currency.Tokens, onLoadAction);
                    break;
                case ItemType.Delivery:
                    // Delivery resolves synchronously from the cached atlases, so the callback
                    // runs before this method returns.
                    onLoadAction(GetDeliveryPreviewSprite(itemID));
                    break;
            }
        }

        /// <summary>
        /// Same callback-time null check as `GetSpriteForID`; the `GameObject` is activated only
        /// after a sprite has been assigned.
        /// </summary>
        public void GetSpriteForGiftItemInstanceIntoImage(ItemInfoInstance giftItemInstance, Image image)
        {
            GetSpriteForInfoItemInstanceAsync(giftItemInstance, delegate (Sprite sprite) {
                if (image != null)
                {
                    image.sprite = sprite;
                    image.gameObject.SetActive(true);
                }
            });
        }

        /// <summary>
        /// Unlike `GetSpriteForIDAsync`, the type comes from the instance, and all four currency
        /// item types use the instance's own `Currency` field. `EventBooster` always gets the
        /// "TokenEventIcon" sprite from DynamicHUD. Unmatched types only log, and `onLoadAction` is
        /// not invoked.
        /// </summary>
        public void GetSpriteForInfoItemInstanceAsync(ItemInfoInstance giftItemInstance, Action<Sprite> onLoadAction)
        {
            switch (giftItemInstance.ItemType)
            {
                case ItemType.Cats:
                    GetCatPortraitAsync(_dataManager.CatsDB.GetByID(giftItemInstance.ItemID).ResourceTag,onLoadAction);
                    break;
                case ItemType.CatUpgradeItem:
                    GetSpriteFromUpgradeItemIDAsync(giftItemInstance.ItemID, onLoadAction);
                    break;
                case ItemType.GenericCurrency:
                case ItemType.HC:
                case ItemType.SC:
                case ItemType.FC:
                    GetSpriteFromCurrencyAsync(giftItemInstance.Currency, onLoadAction);
                    break;
                case ItemType.Furniture:
                case ItemType.FurnitureStorage:
                    GetSpriteFromCustomisationID(giftItemInstance.ItemID, onLoadAction);
                    break;
                case ItemType.Delivery:
                    onLoadAction(GetDeliveryPreviewSprite(giftItemInstance.ItemID));
                    break;
                case ItemType.EventBooster:
                    GetSpriteFromDynamicHUDAsync("TokenEventIcon", onLoadAction);
                    break;
                default:
                    Debug.Log("GetSpriteForGiftItemInstance: Sprite not found for giftItemInstance of type: " + giftItemInstance.ItemType);
                    break;
            }
        }

        /// <summary>
        /// Synchronous counterpart of `GetSpriteForInfoItemInstanceAsync`, reading the cached
        /// atlases, so it needs `CacheSpriteAtlases` to have completed. Furniture uses the plain
        /// furniture sprite with no preview fallback.
        /// </summary>
        public Sprite GetSpriteForInfoItem(ItemInfoInstance giftItemInstance)
        {
            switch (giftItemInstance.ItemType)
            {
                case ItemType.Cats:
                    return GetSpriteFromCatPortrait(_dataManager.CatsDB.GetByID(giftItemInstance.ItemID).ResourceTag);
                case ItemType.CatUpgradeItem:
                    return GetSpriteFromUpgradeItemID(giftItemInstance.ItemID);
                case ItemType.GenericCurrency:
                case ItemType.HC:
                case ItemType.SC:
                case ItemType.FC:
                    return GetSpriteFromCurrency(giftItemInstance.Currency);
                case ItemType.Furniture:
                case ItemType.FurnitureStorage:
                    return GetSpriteFromFurnitureID(giftItemInstance.ItemID);
                case ItemType.Delivery:
                    return GetDeliveryPreviewSprite(giftItemInstance.ItemID);
                case ItemType.EventBooster:
                    return GetSpriteFromDynamicHUD("TokenEventIcon");
                default:
                    Debug.Log("GetSpriteForGiftItemInstance: Sprite not found for giftItemInstance of type: " + giftItemInstance.ItemType);
                    break;
            }
            // Unmatched types get a new 1x1 texture sprite with an empty `Rect` instead of null.
            // Each such call allocates a fresh `Texture2D`.
            return Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero);
        }

        /// <summary>
        /// The pack's sprite is chosen only from the type of its first content element, so an empty
        /// `ContentList` makes the index throw. `GenericCurrency` loads the pack's `ImagePath`
        /// through the `SpriteResourceManager`, while Furniture and Delivery resolve synchronously
        /// from the cache. Other types, such as `FurnitureStorage`, leave the callback uncalled.
        /// </summary>
        public void GetSpriteForShopPackDataAsync(ShopPackData shopPackData, Action<Sprite> onLoadAction)
        {
            var contentElement = shopPackData.ContentList[0];
            var shopPackType = contentElement.ItemType;

            switch (shopPackType)
            {
                case ItemType.CatUpgradeItem:
                    GetSpriteFromUpgradeItemIDAsync(contentElement.ItemID, onLoadAction);
                    break;
                case ItemType.Furniture:
                    onLoadAction(GetSpriteFromFurnitureID(contentElement.ItemID));
                    break;
                case ItemType.Delivery:
                    onLoadAction(GetDeliveryPreviewSprite(contentElement.ItemID));
                    break;
                case ItemType.GenericCurrency:
                    Sprite currencySprite = _spriteManager.LoadSprite(shopPackData.ImagePath);
                    onLoadAction(currencySprite);
                    break;
                case ItemType.Cats:
                    // The text after the first underscore becomes the portrait name: "A_B_C"
                    // splits to {"A","B","C"} and gives "B". An ID with no underscore makes index
                    // 1 throw `IndexOutOfRangeException`.
                    string catName = contentElement.ItemID.Split('_')[1];
                    GetCatPortraitAsync(catName, onLoadAction);
                    break;

                case ItemType.EventBooster:
                    GetSpriteFromDynamicHUDAsync(shopPackData.ImagePath, onLoadAction);
                    break;
            }
        }

        /// <summary>
        /// Synchronous counterpart of `GetSpriteForShopPackDataAsync`, with three differences.
        /// Furniture prefers the "Preview_" sprite. `GenericCurrency` reads `ImagePath` from the
        /// cached Currencies atlas rather than the `SpriteResourceManager`. Unmatched types return
        /// the 1x1 placeholder instead of nothing.
        /// </summary>
        public Sprite GetSpriteForShopPackData(ShopPackData shopPackData)
        {
            var contentElement = shopPackData.ContentList[0];
            var shopPackType = contentElement.ItemType;

            switch (shopPackType)
            {
                case ItemType.CatUpgradeItem:
                    return GetSpriteFromUpgradeItemID(contentElement.ItemID);
                case ItemType.Furniture:
                    return GetPreviewOrDefaultSpriteFromFurnitureID(contentElement.ItemID);
                case ItemType.Delivery:
                    return GetDeliveryPreviewSprite(contentElement.ItemID);
                case ItemType.GenericCurrency:

                    return GetSpriteFromCachedAtlas("Currencies", shopPackData.ImagePath);

                case ItemType.Cats:
                    // The `ItemID` is split the same way as in the async version, including the
                    // same throw when it has no underscore.
                    string catName = contentElement.ItemID.ToString().Split('_')[1];
                    return GetSpriteFromCatPortrait(catName);

                case ItemType.EventBooster:
                    return GetSpriteFromCachedAtlas("DynamicHUD", shopPackData.ImagePath);
                default:
                    Debug.LogFormat("Cannot find content related to {0}", contentElement.ItemID);
                    break;
            }

            return Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero);
        }

        /// <summary>
        /// Uses the synchronous path, so the needed atlas must already be cached. The image is used
        /// without a null check, and its `GameObject` is not activated, unlike the async `Image`
        /// helpers.
        /// </summary>
        public void GetSpriteForShopPackDataIntoImage(ShopPackData shopPackData, Image image)
        {
            Sprite sprite = GetSpriteForShopPackData(shopPackData);
            image.sprite = sprite;
        }

        /// <summary>
        /// Rarities 1 to 5 map to the five basket icons. Any other rarity, including 0, returns
        /// null, whereas `GetLocalizationKeyFromBasketRarity` maps those to the basic key.
        /// </summary>
        public Sprite GetDeliveryPreviewSprite(string deliveryID)
        {
            var basketItem = _dataManager.DeliveryItemsDB.GetByID(deliveryID);
            switch (basketItem.Rarity)
            {
                case 1:
                    return LoadSpriteFromEnum(IconSpriteType.DeliveryBasketCommon);
                case 2:
                    return LoadSpriteFromEnum(IconSpriteType.DeliveryBasketUncommon);
                case 3:
                    return LoadSpriteFromEnum(IconSpriteType.DeliveryBasketRare);
                case 4:
                    return LoadSpriteFromEnum(IconSpriteType.DeliveryBasketEpic);
                case 5:
                    return LoadSpriteFromEnum(IconSpriteType.DeliveryBasketLegendary);
            }
            return null;
        }

        /// <summary>
        /// Public pass-through to `LoadSpriteFromEnum`, with the same null-on-miss behaviour.
        /// </summary>
        public Sprite GetSpriteFromEnum(IconSpriteType spriteEnum)
        {
            return LoadSpriteFromEnum(spriteEnum);
        }


        /// <summary>
        /// Direct index: throws if DynamicHUD is not cached, and returns whatever `GetSprite` gives
        /// for an unknown path.
        /// </summary>
        public Sprite GetSpriteFromDynamicHUD(string path)
        {
            return _cachedAtlases["DynamicHUD"].GetSprite(path);
        }

        /// <summary>
        /// The async helpers pass one string as both bundle and atlas name, and go through the
        /// `AssetBundleManager` rather than `_cachedAtlases`, so they do not depend on
        /// `CacheSpriteAtlases` having run.
        /// </summary>
        public void GetSpriteFromDynamicHUDAsync(string path, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("DynamicHUD", "DynamicHUD", path, onLoadAction);
        }

        /// <summary>
        /// Upgrade item IDs are used directly as sprite names in the Items atlas.
        /// </summary>
        public Sprite GetSpriteFromUpgradeItemID(string itemID)
        {
            return _cachedAtlases["Items"].GetSprite(itemID);
        }
        public void GetSpriteFromUpgradeItemIDAsync(string itemID, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("Items", "Items", itemID, onLoadAction);
        }

        /// <summary>
        /// Unlike the `Image` helpers, the renderer is used without a null check when the callback
        /// fires.
        /// </summary>
        public void GetSpriteFromUpgradeItemIntoSpriteRenderer(string itemID, SpriteRenderer sr)
        {
            GetSpriteFromUpgradeItemIDAsync(itemID, delegate (Sprite sprite)
            {
                sr.sprite = sprite;
                sr.gameObject.SetActive(true);
            });
        }

        /// <summary>
        /// A null image is logged up front, but the load still runs; the callback then skips
        /// assignment. A missing sprite is logged and still assigned, which replaces the image's
        /// current sprite with null.
        /// </summary>
        public void GetSpriteFromUpgradeItemIntoImage(string itemID, Image image)
        {
            if(image == null)
            {
                Debug.LogWarningFormat("<color='red'>The image provided was null.</color>");
            }

            GetSpriteFromUpgradeItemIDAsync(itemID, delegate (Sprite sprite)
            {
                if(sprite == null)
                {
                    Debug.LogWarningFormat("<color='red'>Unable to find sprite for item id: {0}</color>", itemID);
                }

                if (image != null)
                {
                    image.sprite = sprite;
                    image.gameObject.SetActive(true);
                }
            });
        }

        /// <summary>
        /// Reads the cached Customisations atlas by raw ID; throws if that atlas is not cached.
        /// </summary>
        public Sprite GetSpriteFromFurnitureID(string furnitureID)
        {
            Sprite foundSprite = _cachedAtlases["Customisations"].GetSprite(furnitureID);
            if (foundSprite != null)
            {
                return foundSprite;
            }
            return null;
        }
        public Sprite GetForegroundSpriteFromFurnitureID(string furnitureID)
        {
            // Appends "_Foreground": furniture ID X is looked up as "X_Foreground".
            string preview = $"{furnitureID}{"_Foreground"}";
            return GetSpriteFromFurnitureID(preview);
        }

        /// <summary>
        /// Tries "Preview_" + ID first, for example "Preview_X", then falls back to the plain ID.
        /// Both lookups go to the cached Customisations atlas.
        /// </summary>
        public Sprite GetPreviewOrDefaultSpriteFromFurnitureID(string furnitureID)
        {
            string preview = $"{"Preview_"}{furnitureID}";
            Sprite foundSprite = GetSpriteFromFurnitureID(preview);
            if (foundSprite != null)
                return foundSprite;

            return GetSpriteFromFurnitureID(furnitureID);
        }

        /// <summary>
        /// Delegates entirely to the `SpriteResourceManager` and does not read `_cachedAtlases`.
        /// </summary>
        public Sprite GetPreviewSpriteFromFurnitureID(string furnitureID)
        {
            var sprite = _spriteManager.GetPreviewSpriteForFurnitureID(furnitureID);
            return sprite;
        }



        /// <summary>
        /// Currency sprites are named entries in the cached Currencies atlas; throws if that atlas
        /// is not cached.
        /// </summary>
        public Sprite GetSpriteFromCurrency(string currencyName)
        {
            return _cachedAtlases["Currencies"].GetSprite(currencyName);

        }

        /// <summary>
        /// The enum is turned into an atlas sprite name by the `SpriteResourceManager` before the
        /// cached lookup.
        /// </summary>
        public Sprite GetSpriteFromCurrency(Currency currency)
        {
            string currencyName = _spriteManager.GetCurrencySpriteName(currency);
            return GetSpriteFromCurrency(currencyName);
        }


        /// <summary>
        /// Same name mapping as the synchronous overload, but the sprite comes from an async atlas
        /// request.
        /// </summary>
        public void GetSpriteFromCurrencyAsync(Currency currencyType, Action<Sprite> onLoadAction)
        {
            string currencyName = _spriteManager.GetCurrencySpriteName(currencyType);
            GetCurrencySpriteAsync(currencyName, onLoadAction);
        }

        public void GetCurrencySpriteAsync(string currencyName, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("Currencies", "Currencies", currencyName, onLoadAction);
        }

        /// <summary>
        /// The image is used without a null check when the callback fires.
        /// </summary>
        public void GetCurrencySpriteIntoImage(Currency currency, Image image)
        {
            GetSpriteFromCurrencyAsync(currency, delegate (Sprite sprite)
            {
                image.sprite = sprite;
                image.gameObject.SetActive(true);
            });
        }



        /// <summary>
        /// Two lookups in sequence: the currency selects a tier table, and `tierIndex` selects an
        /// `IconSpriteType` from it. That type is then resolved like any enum icon. An unknown
        /// currency or an out-of-range tier throws before any sprite lookup.
        /// </summary>
        public Sprite GetSpriteFromTieredCurrency(Currency currency, int tierIndex)
        {
            return LoadSpriteFromEnum(_spriteManager.CurrencyToTieredShopSpriteType[currency][tierIndex]);
        }

        /// <summary>
        /// Hint sprites are looked up by name in the cached Hints atlas.
        /// </summary>
        public Sprite GetSpriteFromGoalHelpSpriteName(string goalHelpSpriteName)
        {
            return _cachedAtlases["Hints"].GetSprite(goalHelpSpriteName);
        }

        /// <summary>
        /// Sprite name is "Trait_" plus the enum's integer value, so a trait whose value is 3 reads
        /// "Trait_3".
        /// </summary>
        public Sprite GetSpriteFromCatTrait(CatTrait catTrait)
        {
            return _cachedAtlases["Traits"].GetSprite("Trait_" + (int)catTrait);
        }


        /// <summary>
        /// Async request to the Customisations atlas using the raw ID as sprite name.
        /// </summary>
        public void GetSpriteFromCustomisationID(string furnitureID, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("Customisations", "Customisations", furnitureID, onLoadAction);
        }

        public void GetPreviewSpriteFromCustomisationID(string furnitureID, Action<Sprite> onLoadAction)
        {
            // Builds the same "Preview_" + ID name used by
            // `GetPreviewOrDefaultSpriteFromFurnitureID`.
            string preview = string.Format("{0}{1}", "Preview_", furnitureID);
            _assetBundleManager.GetSpriteFromAtlasAsync("Customisations", "Customisations", preview, onLoadAction);
        }

        /// <summary>
        /// Chained async requests. If the preview sprite is null, a second request for the plain ID
        /// is made, and its result, possibly null, goes to `onLoadAction`.
        /// </summary>
        public void GetPreviewOrDefaultCustomisationSprite(string furnitureID, Action<Sprite> onLoadAction)
        {
            GetPreviewSpriteFromCustomisationID(furnitureID, delegate (Sprite sprite)
            {
                if (sprite != null)
                {
                    onLoadAction(sprite);
                    return;
                }

                GetSpriteFromCustomisationID(furnitureID, onLoadAction);
            });
        }

        /// <summary>
        /// Synchronous, so the Traits atlas must be cached; the image is activated even if no
        /// sprite was found.
        /// </summary>
        public void GetSpriteFromCatTraitIntoImage(CatTrait catTrait, Image image)
        {
            image.sprite = GetSpriteFromCatTrait(catTrait);
            image.gameObject.SetActive(true);
        }

        /// <summary>
        /// Same as the `Image` overload but for a `SpriteRenderer`.
        /// </summary>
        public void GetSpriteFromCatTraitIntoImage(CatTrait catTrait, SpriteRenderer renderer)
        {
            renderer.sprite = GetSpriteFromCatTrait(catTrait);
            renderer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Flattens the folder path into a bundle asset name by replacing '/' with '-' and
        /// appending the part name: path "Hair/Front/" with part "A" gives "Hair-Front-A".
        /// </summary>
        public string GetCustomerPartBundleID(string partPath, string partName)
        {
            var cleanPath = partPath.Replace('/', '-');
            return string.Format("{0}{1}", cleanPath, partName);
        }

        /// <summary>
        /// The sprite is set on the part instance even when null. The completion callback receives
        /// the bundle ID, which lets a caller tell which of several pending parts has finished.
        /// </summary>
        public void GetCustomerPartIntoCustomerPartMixInstance(string partPath, string partName, CustomerPartMixInstance partMixInstance, Action<String> onLoadAction)
        {
            GetCustomerPartAsync(partPath, partName, delegate (Sprite sprite)
            {
                if(sprite == null)
                {
                    Debug.LogFormat("<color='red'>Missing sprite for part: {0}</color>", GetCustomerPartBundleID(partPath, partName));
                }

                partMixInstance.SetSprite(sprite);
                onLoadAction(GetCustomerPartBundleID(partPath, partName));
            });
        }

        /// <summary>
        /// Customer parts are individual assets in the CustomerParts bundle, not atlas entries, so
        /// they load through `GetAssetFromBundleAsync`.
        /// </summary>
        public void GetCustomerPartAsync(string partPath, string partName, Action<Sprite> onLoadAction)
        {
            var bundleID = GetCustomerPartBundleID(partPath, partName);
            _assetBundleManager.GetAssetFromBundleAsync<Sprite>("CustomerParts", bundleID, onLoadAction);
        }

        /// <summary>
        /// Callers pass a cat's `ResourceTag` or the name split from a shop item ID; either one is
        /// the sprite name in CatPortraits.
        /// </summary>
        public void GetCatPortraitAsync(string catResourceTag, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("CatPortraits", "CatPortraits", catResourceTag, onLoadAction);
        }

        /// <summary>
        /// Synchronous read of the cached CatPortraits atlas; throws if that atlas is not cached.
        /// </summary>
        public Sprite GetSpriteFromCatPortrait(string catName)
        {
            return _cachedAtlases["CatPortraits"].GetSprite(catName);
        }

        /// <summary>
        /// Assigns the sprite only; the `GameObject`'s active state is left unchanged.
        /// </summary>
        public void GetCatPortraitIntoImage(string catResourceTag, Image image)
        {
            GetCatPortraitAsync(catResourceTag, delegate (Sprite sprite) {
                if(image != null)
                {
                    image.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// Loads the plain customisation sprite with no preview fallback; a renderer destroyed
        /// while loading is skipped.
        /// </summary>
        public void GetFurnitureSpriteIntoRenderer(string furnitureID, SpriteRenderer renderer)
        {
            GetSpriteFromCustomisationID(furnitureID, delegate (Sprite sprite) {
                if (renderer != null)
                {
                    renderer.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// Same as the renderer version but for a UI `Image`.
        /// </summary>
        public void GetFurnitureSpriteIntoImage(string furnitureID, Image renderer)
        {
            GetSpriteFromCustomisationID(furnitureID, delegate (Sprite sprite) {
                if (renderer != null)
                {
                    renderer.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// Maps icon enum values to Shelf atlas sprite names. Any value not listed falls back to
        /// "Icon_Flutter". Needs the Shelf atlas cached.
        /// </summary>
        public Sprite GetShelfSprite(IconSpriteType iconSpriteType)
        {
            switch (iconSpriteType)
            {
                case IconSpriteType.FlutterIcon:
                    return GetShelfSprite("Icon_Flutter");
                case IconSpriteType.StarlightIcon:
                    return GetShelfSprite("Icon_Starlight");
                case IconSpriteType.SplashIcon:
                    return GetShelfSprite("Icon_Splash");

                case IconSpriteType.CatCafeBanner:
                    return GetShelfSprite("FeatureArt_CatCafe");
                case IconSpriteType.FlutterBanner:
                    return GetShelfSprite("FeatureArt_Flutter");
                case IconSpriteType.StarlightBanner:
                    return GetShelfSprite("FeatureArt_Starlight");
                case IconSpriteType.SplashBanner:
                    return GetShelfSprite("FeatureArt_Splash");

                case IconSpriteType.Email:
                    return GetShelfSprite("Icon_Email");
                case IconSpriteType.Facebook:
                    return GetShelfSprite("Facebook2");
                case IconSpriteType.Twitter:
                    return GetShelfSprite("Twitter2");
                case IconSpriteType.Instagram:
                    return GetShelfSprite("Instagram2");
                default:
                    return GetShelfSprite("Icon_Flutter");
            }
        }

        /// <summary>
        /// Fixed sprite from the cached DynamicHUD atlas; throws if that atlas is not cached.
        /// </summary>
        public Sprite GetArrowSprite()
        {
            return _cachedAtlases["DynamicHUD"].GetSprite("SoftGuidanceArrow");
        }

        /// <summary>
        /// Throws if the Shelf atlas is not cached.
        /// </summary>
        public Sprite GetShelfSprite(string spriteName)
        {
            return _cachedAtlases["Shelf"].GetSprite(spriteName);
        }

        /// <summary>
        /// RatePrompt is not in `_atlasCachePile`, so it can only be loaded this way, and
        /// `UnloadCachedAssets` does not unload it.
        /// </summary>
        public void GetRatePromptSpriteAsync(string spriteName, Action<Sprite> onLoadAction)
        {
            _assetBundleManager.GetSpriteFromAtlasAsync("RatePrompt", "RatePrompt", spriteName, onLoadAction);
        }

        /// <summary>
        /// The image is used without a null check when the callback fires.
        /// </summary>
        public void GetRatePromptSpriteIntoImage(string spriteName, Image image)
        {
            GetRatePromptSpriteAsync(spriteName, delegate (Sprite sprite) {
                image.sprite = sprite;
            });
        }
        #endregion


        /// <summary>
        /// Index 0 holds the front sprite and index 1 holds the basket sprite that
        /// `GetDeliveryPreviewSprite` also uses. Any rarity outside 1 to 5 falls back to the common
        /// pair rather than returning nulls.
        /// </summary>
        public Sprite[] GetFrontAndBackSpritesFromBasketRarity(int basketRarity)
        {
            switch (basketRarity)
            {
                case 1:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketCommonFront) , LoadSpriteFromEnum(IconSpriteType.DeliveryBasketCommon) };
                case 2:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketUncommonFront), LoadSpriteFromEnum(IconSpriteType.DeliveryBasketUncommon) };
                case 3:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketRareFront), LoadSpriteFromEnum(IconSpriteType.DeliveryBasketRare) };
                case 4:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketEpicFront), LoadSpriteFromEnum(IconSpriteType.DeliveryBasketEpic) };
                case 5:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketLegendaryFront) , LoadSpriteFromEnum(IconSpriteType.DeliveryBasketLegendary) };
                default:
                    return new Sprite[2] { LoadSpriteFromEnum(IconSpriteType.DeliveryBasketCommonFront), LoadSpriteFromEnum(IconSpriteType.DeliveryBasketCommon) };
            }
        }

        /// <summary>
        /// Maps reward strings to icons. "Hearts" and "DeliveryCurrency" share one icon, as do
        /// "Tokens" and "FurnitureCurrency". Unknown strings log and get a new 1x1 placeholder
        /// sprite.
        /// </summary>
        public Sprite GetSpriteFromDeliveryString(string deliveryString)
        {
            switch (deliveryString)
            {
                case "I":
                    // The literal string "I" is itself passed as the upgrade item ID.
                    return _spriteManager.GetSpriteForUpgradeItemID(deliveryString);
                case "SC":
                    return LoadSpriteFromEnum(IconSpriteType.SC);
                case "Hearts":
                case "DeliveryCurrency":
                    return LoadSpriteFromEnum(IconSpriteType.Hearts);
                case "HC":
                    return LoadSpriteFromEnum(IconSpriteType.HC);
                case "XP":
                    return LoadSpriteFromEnum(IconSpriteType.XP);
                case "Tokens":
                case "FurnitureCurrency":
                    return LoadSpriteFromEnum(IconSpriteType.Tokens);
                case "KittenCurrency":
                    return LoadSpriteFromEnum(IconSpriteType.KittenCurrency);

                default:
                    Debug.LogFormat("Cannot find content related to {0}", deliveryString);
                    break;
            }

            return Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero);
        }

        /// <summary>
        /// Only HC, SC and Tokens have collection sounds; every other currency returns
        /// `AudioEvent.NONE`.
        /// </summary>
        public AudioEvent GetAudioEventFromCollectCurrency(Currency currencyType)
        {
            switch (currencyType)
            {
                case Currency.HC:
                    return AudioEvent.CollectHC;
                case Currency.SC:
                    return AudioEvent.CollectSC;
                case Currency.Tokens:
                    return AudioEvent.CollectTokens;
            }
            return AudioEvent.NONE;
        }

        /// <summary>
        /// A null or empty `itemID` selects the currency path, in which case `itemType` is ignored.
        /// Otherwise `currencyType` is ignored.
        /// </summary>
        public string GetLocalizationKeyForItemOrCurrency(string itemID, ItemType itemType, Currency currencyType)
        {
            string localisationKey = "";
            if (string.IsNullOrEmpty(itemID))
            {
                //currency
                localisationKey = GetLocalizationKeyForCurrency(currencyType);
            }
            else
            {
                localisationKey = GetLocalizationKeyForItem(itemID, itemType);
            }
            return localisationKey;
        }

        /// <summary>
        /// Item types missing from this switch return an empty string. `EventBooster` gets one
        /// fixed key for every ID.
        /// </summary>
        public string GetLocalizationKeyForItem(string itemID, ItemType itemType)
        {
            string localisationKey = "";

            switch (itemType)
            {
                case ItemType.Cats:
                    localisationKey = GetLocalizationKeyForCat(itemID);
                    break;
                case ItemType.CatUpgradeItem:
                    localisationKey = GetLocalizationKeyForCatUpgradeItem(itemID);
                    break;
                case ItemType.Delivery:
                    // Delivery keys depend only on the basket's rarity, not on its ID.
                    localisationKey = GetLocalizationKeyFoDelivery(itemID);
                    break;
                case ItemType.Furniture:
                case ItemType.FurnitureStorage:
                    localisationKey = GetLocalizationKeyForFurniture(itemID);
                    break;
                case ItemType.FC:
                    localisationKey = GetLocalizationKeyForCurrency(Currency.Tokens);
                    break;
                case ItemType.HC:
                    localisationKey = GetLocalizationKeyForCurrency(Currency.HC);
                    break;
                case ItemType.SC:
                    localisationKey = GetLocalizationKeyForCurrency(Currency.SC);
                    break;
                case ItemType.EventBooster:
                    localisationKey = "EVENT_PACK_SHORT_DESCRIPTION";
                    break;
            }

            return localisationKey;
        }

        /// <summary>
        /// The `Name` stored in each database record is itself the localisation key.
        /// </summary>
        public string GetLocalizationKeyForCatUpgradeItem(string itemID)
        {
            return _dataManager.CatUpgradeItemDB.GetByID(itemID).Name;
        }

        public string GetLocalizationKeyForCat(string catID)
        {
            return _dataManager.CatsDB.GetByID(catID).Name;
        }

        public string GetLocalizationKeyForFurniture(string itemID)
        {
            return _dataManager.FurnitureDB.GetByID(itemID).Name;
        }

        /// <summary>
        /// Looks up the basket's rarity and reuses the rarity-to-key table.
        /// </summary>
        public string GetLocalizationKeyFoDelivery(string basketID)
        {
            int rarity = _dataManager.DeliveryItemsDB.GetByID(basketID).Rarity;
            return GetLocalizationKeyFromBasketRarity(rarity);
        }

        /// <summary>
        /// `KittenCurrency` and `RealCurrency` throw instead of returning a key, and any other
        /// unlisted currency returns an empty string. The same exceptions reach callers of
        /// `GetLocalizationKeyForItemOrCurrency` that pass an empty ID.
        /// </summary>
        public string GetLocalizationKeyForCurrency(Currency currencyType)
        {
            string localisationKey = "";

            switch (currencyType)
            {
                case Currency.HC:
                    localisationKey = "HC_PLURAL";
                    break;
                case Currency.Hearts:
                    localisationKey = "HEART_PLURAL";
                    break;

                case Currency.KittenCurrency:
                    throw new NotImplementedException("Kitten currency not currently used in game");
                case Currency.RealCurrency:
                    throw new ArgumentException("Can't convert real currency type to localisation key.");

                case Currency.SC:
                    localisationKey = "FISH_PLURAL";
                    break;
                case Currency.Tokens:
                    localisationKey = "TOKEN_PLURAL";
                    break;
                case Currency.XP:
                    localisationKey = "XP_PLURAL";
                    break;
            }
            return localisationKey;
        }

        /// <summary>
        /// 0, 1 and any value outside 1 to 5 all give the basic key, so every rarity produces some
        /// key.
        /// </summary>
        public string GetLocalizationKeyFromBasketRarity(int rarity)
        {
            switch (rarity)
            {
                case 0:
                    return "DELIVERY_BASKET_BASIC";
                case 1:
                    return "DELIVERY_BASKET_BASIC";
                case 2:
                    return "DELIVERY_BASKET_GOOD";
                case 3:
                    return "DELIVERY_BASKET_GREAT";
                case 4:
                    return "DELIVERY_BASKET_HUGE";
                case 5:
                    return "DELIVERY_BASKET_AMAZING";
                default:
                    return "DELIVERY_BASKET_BASIC";
            }
        }

        /// <summary>
        /// The key is the enum member's name upper-cased, so a member named Abc gives "ABC".
        /// </summary>
        public string GetLocalizationKeyFromRarity(ItemRarity rarity)
        {
            return rarity.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Prefixes the upper-cased region name, so a member named Abc gives "COUNTRY_ABC".
        /// </summary>
        public string GetLocalizationKeyFromEthnicity(Region ethnicity)
        {
            return "COUNTRY_" + ethnicity.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Prefixes the upper-cased trait name, so a member named Abc gives "CAT_TRAIT_ABC".
        /// </summary>
        public string GetLocalizationKeyFromCatTrait(CatTrait trait)
        {
            return "CAT_TRAIT_" + trait.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Only four furniture IDs have skeletons, and two of them share the butterfly toy data.
        /// For any other ID, `skeletonName` stays empty and only the bare folder path is passed to
        /// `Resources.Load`.
        /// </summary>
        public SkeletonDataAsset GetInteractiveFurnitureSkeletonDataAsset(string furnitureID)
        {
            string path = "Spine/Interactive Furniture/";
            string skeletonName = string.Empty;

            switch (furnitureID)
            {
                case "FURN_122": // TV
                    skeletonName = "TV/TV_SkeletonData";
                    break;
                case "FURN_123": // Box
                    skeletonName = "Box/Box_SkeletonData";
                    break;
                case "FURN_124":
                    skeletonName = "Butterfly Toy/Butterfly_Toy_SkeletonData";
                    break;
                case "FURN_161":
                    skeletonName = "Butterfly Toy/Butterfly_Toy_SkeletonData";
                    break;
            }

            // `Resources.Load` returns null when no asset of the requested type exists at the
            // path.
            return Resources.Load<SkeletonDataAsset>(string.Format("{0}{1}", path, skeletonName));
        }

        /// <summary>
        /// HC and any currency not listed map to `KittyKash`.
        /// </summary>
        public ShopPackType GetShopPackTypeFromCurrency(Currency currency)
        {
            switch (currency)
            {
                case Currency.Tokens:
                    return ShopPackType.Tokens;
                case Currency.SC:
                    return ShopPackType.Fish;
                case Currency.HC:
                default:
                    return ShopPackType.KittyKash;
            }
        }

        /// <summary>
        /// Picks one of three routes. A bundle with an atlas loads the atlas sprite asynchronously.
        /// A bundle without an atlas loads the sprite as a standalone bundle asset. No bundle at
        /// all loads from Resources synchronously and ignores `atlasName`.
        /// </summary>
        public void GetSpriteFromResourcesOrBundle(string bundleId, string atlasName, string spriteName, Action<Sprite> onLoadAction)
        {
            // Load the sprite from an atlas in an asset bundle
            if (!string.IsNullOrEmpty(bundleId))
            {
                if (!string.IsNullOrEmpty(atlasName))
                {
                    _assetBundleManager.GetSpriteFromAtlasAsync(bundleId, atlasName, spriteName, onLoadAction);
                    return;
                }

                _assetBundleManager.GetAssetFromBundleAsync(bundleId, spriteName, onLoadAction);
                return;
            }

            // Load the sprite from the resources folder
            Sprite sprite = Resources.Load<Sprite>(spriteName);
            // On the Resources route the callback runs before this method returns, possibly with
            // null when nothing is found at `spriteName`.
            onLoadAction.Invoke(sprite);
        }

        public void GetSpriteFromResourcesOrBundleIntoImage(string bundleId, string atlasName, string spriteName, Image targetImage)
        {
            // `targetImage` is used without a null check when the callback fires, and it is not
            // activated.
            GetSpriteFromResourcesOrBundle(bundleId, atlasName, spriteName, delegate (Sprite sprite) { targetImage.sprite = sprite; });
        }
    }
}
