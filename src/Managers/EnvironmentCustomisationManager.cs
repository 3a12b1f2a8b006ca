/*
 * Tracks the scene's customisable floors, walls, dividers, entrance floors, doors and windows, and
 * swaps their sprites when the player previews, applies, buys or loads floor and wall furniture.
 * Objects are registered into per-type lists. A floor or wall choice then fans out through
 * UpdateFurniturePackResources to its packed companion types. Chosen IDs live in WorldManager:
 * preview changes only sprites, reset reloads the stored ID, and apply or set writes the ID.
 * Purchases go into world storage and spend tokens.
 */
using CatCafe.Behaviours.Environment;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.UIControllers;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class EnvironmentCustomisationManager : Interfaces.IGameStartable
    {
        [Inject]
        private void Initialise(StartableManager startableManager, WorldManager worldManager, DataManager dataManager, CustomisablePreview.Factory customisablePreviewFactory, 
            InventoryManager inventoryManager, StatisticsManager statsManager, FurnitureScrollViewController uiScrollViewController)
        {
            _startableManager = startableManager;
            _worldManager = worldManager;
            _dataManager = dataManager;
            _customisablePreviewFactory = customisablePreviewFactory;
            _inventoryManager = inventoryManager;
            _statsManager = statsManager;
            _uiScrollViewController = uiScrollViewController;
        }

        private void Start()
        {
            // Registers with StartableManager; the GameStarted callback that follows does nothing.
            _startableManager.RegisterForStartup(this);
        }

        public void GameStarted()
        {
        }

        public void LoadCustomisations()
        {
            // Reads the stored floor and wall IDs and reapplies them; SetEnvironmentFurniture
            // writes the same IDs back before updating sprites. Only objects already registered
            // get new sprites.
            FurnitureItemData floor = _dataManager.FurnitureDB.GetByID(_worldManager.GetCustomisationID(FurnitureType.WorldFloor));
            SetEnvironmentFurniture(floor);
            FurnitureItemData wall = _dataManager.FurnitureDB.GetByID(_worldManager.GetCustomisationID(FurnitureType.WorldWall));
            SetEnvironmentFurniture(wall);
        }

        #region Storing Environments

        public void RegisterEnvironmentObject(CustomisableEnvironmentObject environmentObject, FurnitureType furnitureType)
        {
            // Each object goes into the list for its type. Unlisted types are dropped, and an
            // object registered twice is updated twice.
            switch (furnitureType)
            {
                case FurnitureType.WorldEntranceFloor:
                    _entranceFloors.Add(environmentObject);
                    break;
                case FurnitureType.WorldDivider:
                    _dividers.Add(environmentObject);
                    break;
                case FurnitureType.WorldFloor:
                    _floors.Add(environmentObject);
                    break;
                case FurnitureType.WorldDoor:
                    _doors.Add(environmentObject);
                    break;
                case FurnitureType.WorldWall:
                    _walls.Add(environmentObject);
                    break;
                case FurnitureType.WorldWindow:
                    _windows.Add(environmentObject);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Updating Environment Resources + Sprites

        public void UpdateFurniturePackResources(FurnitureItemData furnitureItemData)
        {
            // The item's own ID serves as the sprite path for its type. A floor also drives the
            // entrance floor (PackedResource1) and divider (PackedResource2); a wall drives the
            // window (PackedResource1). Other types update only themselves.
            UpdateFurnitureResources(furnitureItemData.FurnitureType, furnitureItemData.ID);

            if (furnitureItemData.FurnitureType == FurnitureType.WorldFloor)
            {
                UpdateFurnitureResources(FurnitureType.WorldEntranceFloor, furnitureItemData.PackedResource1);
                UpdateFurnitureResources(FurnitureType.WorldDivider, furnitureItemData.PackedResource2);
            }
            else if (furnitureItemData.FurnitureType == FurnitureType.WorldWall)
            {
                UpdateFurnitureResources(FurnitureType.WorldWindow, furnitureItemData.PackedResource1);
            }
        }

        public void UpdateFurnitureResources(FurnitureType furnitureType, string path)
        {
            List<CustomisableEnvironmentObject> environmentObject;

            switch (furnitureType)
            {

                case FurnitureType.WorldEntranceFloor: 
                    environmentObject = _entranceFloors;
                    // A null, empty or "-" packed resource falls back to the default sprite name
                    // for that type; floors and walls take the path as given.
                    if (string.IsNullOrEmpty(path) || path == "-")
                    {
                        path = _defaultEntrance;
                    }
                    break;
                case FurnitureType.WorldDivider:
                    environmentObject = _dividers;
                    if (string.IsNullOrEmpty(path) || path == "-")
                    {
                        path = _defaultDividers;
                    }
                    break;
                case FurnitureType.WorldFloor:
                    environmentObject = _floors;
                    break;
                case FurnitureType.WorldDoor:
                    environmentObject = _entranceFloors;
                    break;
                case FurnitureType.WorldWall:
                    environmentObject = _walls;
                    break;
                case FurnitureType.WorldWindow:
                    if (string.IsNullOrEmpty(path) || path == "-")
                    {
                        path = _defaultWindow;
                    }
                    environmentObject = _windows;
                    break;
                default:
                    // Unknown types get an empty list, so the loop below does nothing.
                    environmentObject = new List<CustomisableEnvironmentObject>();
                    break;
            }

            foreach (CustomisableEnvironmentObject environment in environmentObject)
            {
                environment.SetCustomisationSprite(path);
            }
        }
        #endregion

        #region Interacting with Environment Preview

        public void PreviewEnvironmentFurniture(FurnitureItemData furnitureItemData)
        {
            // Remembers the item so reset and apply know which type is being previewed. Sprites
            // change, but WorldManager's stored ID does not; the scroll view is then rebuilt.
            _previewFurniture = furnitureItemData;
            UpdateFurniturePackResources(furnitureItemData);
            _uiScrollViewController.RebuildContents();
            
        }

        public void ResetEnvironmentFurniture()
        {
            // Needs a preceding PreviewEnvironmentFurniture, since it reads _previewFurniture's
            // type. It looks up the stored ID for that type and reapplies it, undoing the preview
            // sprites, packed companions included.
            FurnitureItemData worldEnvironment = _dataManager.FurnitureDB.GetByID(_worldManager.GetCustomisationID(_previewFurniture.FurnitureType));
            UpdateFurniturePackResources(worldEnvironment);
            _previewFurniture = null;

            _uiScrollViewController.RebuildContents();
        }

        public void ApplyEnvironmentPreviewFurniture()
        {
            // Only the stored ID is written, because the sprites already show the previewed item.
            // The analytics parameter uses the item's name as key and its type as value, and
            // _previewFurniture stays set.
            _worldManager.SetCustomisationID(_previewFurniture.FurnitureType, _previewFurniture.ID);

            _uiScrollViewController.RebuildContents();

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add(_previewFurniture.Name, _previewFurniture.FurnitureType.ToString());
            _statsManager.SendEvent(TrackedEvent.PlaceFurniture, param);
        }
        #endregion

        #region Setting Environment Custom Furniture
        public void SetEnvironmentFurniture(FurnitureItemData furnitureItemData)
        {
            // Unlike a preview, this saves the ID as well as changing sprites.
            _worldManager.SetCustomisationID(furnitureItemData.FurnitureType, furnitureItemData.ID);
            UpdateFurniturePackResources(furnitureItemData);
        }

        public CustomisablePreview CreateCustomisablePreview(FurnitureItemData furnitureItemData, bool purchasePreview)
        {
            return _customisablePreviewFactory.Create(furnitureItemData, purchasePreview);
        }

        public void BuyCustomisation(FurnitureItemData furniture)
        {
            // Adds a new instance to world storage, subtracts Cost from Tokens, refreshes that
            // item's card and logs the acquisition with no parameters.
            _worldManager.AddFurnitureToStorage(new FurnitureInstance(furniture));
            _inventoryManager.ModifyCurrency(Currency.Tokens, -furniture.Cost);
            _uiScrollViewController.UpdateCardForID(furniture.ID);
            _statsManager.SendEvent(Enums.TrackedEvent.AcquireFurniture, null);
        }
        #endregion

        #region Unloading sprites

        public void UnloadCustomisationSprites()
        {
            // Gathers walls, floors, entrance floors and dividers into one list and unsets the
            // sprite on each.
            List<CustomisableEnvironmentObject> customisableEnvironmentObjects = new List<CustomisableEnvironmentObject>();
            customisableEnvironmentObjects.AddRange(_walls);
            customisableEnvironmentObjects.AddRange(_floors);
            customisableEnvironmentObjects.AddRange(_entranceFloors);
            customisableEnvironmentObjects.AddRange(_dividers);

            foreach (CustomisableEnvironmentObject obj in customisableEnvironmentObjects)
            {
                obj.UnsetCustomisationSprite();
            }
        }
        #endregion

        /// <summary>
        /// Fallback sprite names used by UpdateFurnitureResources when a packed resource is null,
        /// empty or "-".
        /// </summary>
        private readonly string _defaultEntrance = "EntranceFloor_Wood_Dark";
        private readonly string _defaultDividers = "WoodBoard_Long";
        private readonly string _defaultWindow = "Rustic_Window";

        /// <summary>
        /// One list per furniture type, filled by RegisterEnvironmentObject and not cleared in this
        /// class.
        /// </summary>
        private List<CustomisableEnvironmentObject> _floors = new List<CustomisableEnvironmentObject>();
        private List<CustomisableEnvironmentObject> _dividers = new List<CustomisableEnvironmentObject>();
        private List<CustomisableEnvironmentObject> _entranceFloors = new List<CustomisableEnvironmentObject>();
        private List<CustomisableEnvironmentObject> _walls = new List<CustomisableEnvironmentObject>();
        private List<CustomisableEnvironmentObject> _doors = new List<CustomisableEnvironmentObject>();
        private List<CustomisableEnvironmentObject> _windows = new List<CustomisableEnvironmentObject>();

        /// <summary>
        /// Set by PreviewEnvironmentFurniture and cleared only by ResetEnvironmentFurniture.
        /// </summary>
        private FurnitureItemData _previewFurniture;
        private StartableManager _startableManager;
        private WorldManager _worldManager;
        private DataManager _dataManager;
        private CustomisablePreview.Factory _customisablePreviewFactory;
        private InventoryManager _inventoryManager;
        private StatisticsManager _statsManager;

        private FurnitureScrollViewController _uiScrollViewController;
    }
}
