using System.Collections.Generic;
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.UI.CustomScrollRect;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Keeps the furniture of the café: the pieces placed in the world (each with a
    /// FurnitureBehaviour under the FurnitureRoot) and the stored ones, counted per item in the
    /// world's storage. Pieces are taken out of storage or bought as a preview, moved by dragging
    /// their behaviour, and go back to storage or are recycled for tokens. Furniture mode is the
    /// state in which pieces can be picked up: their colliders are on only then.
    /// </summary>
    public class FurnitureManager
    {
        /// <summary>
        /// Recycling returns this share of the item's token cost.
        /// </summary>
        private const float RECYCLE_RETURN_FRACTION = 0.5f;
        private const string CLEAR_CAFE_TITLE = "DIALOGUE_CLEAR_CAFE_TITLE";
        private const string CLEAR_CAFE_DESCRIPTION = "DIALOGUE_CLEAR_CAFE_DESCRIPTION";

        public delegate void OnFurnitureModeSetHandler(bool furnitureModeSet);

        /// <summary>
        /// Callers raise this to enter or leave furniture mode; the manager's own handler, added
        /// first, keeps the state, so it is never null.
        /// </summary>
        public OnFurnitureModeSetHandler OnFurnitureModeSet;

        public event FurnitureEventHandler OnFurniturePickedUp;
        public event FurnitureEventHandler OnFurniturePlaced;
        public event FurnitureEventHandler OnFurnitureSelected;
        public event FurnitureEventHandler OnFurnitureDeselected;

        private WorldManager _worldManager;
        private DataManager _dataManager;
        private InventoryManager _inventoryManager;
        private StatisticsManager _statsManager;
        private ModalDialogueManager _modalDialogueManager;
        private LocalizationManager _localizationManager;
        private FurnitureBehaviour.Factory _furnitureBehaviourFactory;
        private InteractiveFurnitureBehaviour.Factory _interactiveFurnitureBehaviourFactory;
        private FurnitureRoot _furnitureRoot;
        private FurnitureScrollContainer _furnitureScrollContainer;

        private bool _furnitureModeActive;

        [Inject]
        private void Initialise(WorldManager worldManager, DataManager dataManager, InventoryManager inventoryManager,
            StatisticsManager statsManager, ModalDialogueManager modalDialogueManager, LocalizationManager localizationManager,
            FurnitureBehaviour.Factory furnitureBehaviourFactory, InteractiveFurnitureBehaviour.Factory interactiveFurnitureBehaviourFactory,
            FurnitureRoot furnitureRoot, FurnitureScrollContainer furnitureScrollContainer)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _inventoryManager = inventoryManager;
            _statsManager = statsManager;
            _modalDialogueManager = modalDialogueManager;
            _localizationManager = localizationManager;
            _furnitureBehaviourFactory = furnitureBehaviourFactory;
            _interactiveFurnitureBehaviourFactory = interactiveFurnitureBehaviourFactory;
            _furnitureRoot = furnitureRoot;
            _furnitureScrollContainer = furnitureScrollContainer;

            OnFurnitureModeSet += HandleFurnitureModeSet;
        }

        #region Furniture mode

        public bool IsFurnitureModeActive()
        {
            return _furnitureModeActive;
        }

        public void SetFurnitureModeActive(bool active)
        {
            _furnitureModeActive = active;
        }

        /// <summary>
        /// Leaving furniture mode ends any drag still in progress, and the pieces stop taking
        /// taps so the cats and customers behind them get them.
        /// </summary>
        private void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            _furnitureModeActive = furnitureModeSet;
            foreach (FurnitureBehaviour behaviour in GetFurnitureBehaviours())
            {
                if (!furnitureModeSet)
                {
                    behaviour.CancelFurnitureDrag();
                }
                behaviour.SetColliderActive(furnitureModeSet);
            }
        }

        public void ShowRecycleArea(bool show)
        {
            _furnitureScrollContainer.ShowRecycleArea(show);
        }

        #endregion

        #region Placing

        /// <summary>
        /// Makes behaviours for the saved pieces at their saved positions. A piece that was never
        /// put down (saved while first dragged out of storage) goes back to storage instead. A new
        /// save first gets the café's starting furniture: the placed pieces in the world, the
        /// others in storage.
        /// </summary>
        public void CreateLoadedFurnitureInWorld()
        {
            if (_worldManager.WorldInstance.IsNewSave)
            {
                foreach (NewGameFurnitureData newGameFurniture in _dataManager.NewGameFurnitureDB.Items)
                {
                    FurnitureInstance furniture = newGameFurniture.ToFurnitureInstance(_dataManager.FurnitureDB.GetByID(newGameFurniture.ItemID));
                    if (furniture.IsPlaced)
                    {
                        // Its spot counts as the last good drop, so a bad drag returns it there.
                        furniture.HasPreDragPosition = true;
                        furniture.preDraggingPositionX = furniture.PositionX;
                        furniture.preDraggingPositionY = furniture.PositionY;
                        _worldManager.AddFurnitureToWorld(furniture);
                    }
                    else
                    {
                        _worldManager.AddFurnitureToStorage(furniture);
                    }
                }
                _worldManager.WorldInstance.IsNewSave = false;
            }

            foreach (FurnitureInstance furniture in _worldManager.GetAllFurnitureInWorld())
            {
                furniture.Data = _dataManager.FurnitureDB.GetByID(furniture.ItemID);
                if (!furniture.IsPlaced && !furniture.HasPreDragPosition)
                {
                    _worldManager.RemoveFurnitureFromWorld(furniture);
                    _worldManager.AddFurnitureToStorage(furniture);
                    continue;
                }

                // A piece saved in mid-drag was saved at its spot from before the drag.
                furniture.IsPlaced = true;
                CreateBehaviour(furniture, new Vector2(furniture.PositionX, furniture.PositionY));
            }
        }

        public bool CanCreateFurnitureFromData(FurnitureItemData furnitureData)
        {
            return _worldManager.GetFurnitureQuantityStoredForID(furnitureData.ID) > 0;
        }

        public bool CanAffordFurnitureFromData(FurnitureItemData furnitureData)
        {
            return _inventoryManager.CanAfford(Currency.Tokens, furnitureData.Cost);
        }

        /// <summary>
        /// Makes a new piece in the world for the caller to drag into place. A purchase preview is
        /// not owned yet and joins the world only when bought; otherwise one is taken out of
        /// storage.
        /// </summary>
        public FurnitureInstance CreateFurnitureInWorldFromData(FurnitureItemData furnitureData, bool isPurchasePreview)
        {
            FurnitureInstance furniture = new FurnitureInstance(furnitureData);
            furniture.IsPurchasePreview = isPurchasePreview;

            if (!isPurchasePreview)
            {
                _worldManager.GetFurnitureStorageForData(furnitureData).Quantity--;
                _worldManager.AddFurnitureToWorld(furniture);
            }

            CreateBehaviour(furniture, Vector2.zero);
            return furniture;
        }

        /// <summary>
        /// Pays for a preview the player accepted; it is already at its spot and stays there. If
        /// the tokens are no longer there, the piece is taken away.
        /// </summary>
        public void BuyFurniture(FurnitureInstance furniture)
        {
            FurnitureItemData furnitureData = (FurnitureItemData)furniture.Data;
            TransactionReceiptInstance receipt = _inventoryManager.ModifyCurrency(Currency.Tokens, -furnitureData.Cost);
            if (!receipt.TransactionSuccessful)
            {
                RemoveFurniture(furniture, false);
                return;
            }

            furniture.IsPurchasePreview = false;
            _worldManager.AddFurnitureToWorld(furniture);
            SendPlacedEvent(furniture);
        }

        /// <summary>
        /// Takes a piece out of the world: a recycled one pays back part of its cost, any other
        /// owned piece goes back to storage, and a preview simply goes.
        /// </summary>
        public void RemoveFurniture(FurnitureInstance furniture, bool recycle)
        {
            _worldManager.RemoveFurnitureFromWorld(furniture);
            furniture.IsInWorld = false;
            furniture.IsPlaced = false;

            if (!furniture.IsPurchasePreview)
            {
                if (recycle)
                {
                    _inventoryManager.ModifyCurrency(Currency.Tokens, GetRecycleCostForFurniture(furniture.ItemID));
                }
                else
                {
                    _worldManager.AddFurnitureToStorage(furniture);
                }
            }

            FurnitureBehaviour behaviour = furniture.Behaviour as FurnitureBehaviour;
            if (behaviour != null)
            {
                // Frees its cells at once; the object itself goes at the end of the frame.
                behaviour.RefreshFurnitureNavigation(false);
                Object.Destroy(behaviour.gameObject);
                furniture.Behaviour = null;
            }
        }

        public long GetRecycleCostForFurniture(string itemID)
        {
            FurnitureItemData furnitureData = _dataManager.FurnitureDB.GetByID(itemID);
            return (long)(furnitureData.Cost * RECYCLE_RETURN_FRACTION);
        }

        /// <summary>
        /// Asks before storing every piece in the café; only an accepted dialogue clears it.
        /// </summary>
        public void ShowRemoveAllFurnitureModal()
        {
            _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString(CLEAR_CAFE_TITLE),
                _localizationManager.GetString(CLEAR_CAFE_DESCRIPTION), true, RemoveAllFurnitureDismissHandler);
        }

        private void RemoveAllFurnitureDismissHandler(bool accepted)
        {
            if (accepted)
            {
                foreach (FurnitureInstance furniture in _worldManager.GetAllFurnitureInWorld())
                {
                    RemoveFurniture(furniture, false);
                }
            }
        }

        private FurnitureBehaviour CreateBehaviour(FurnitureInstance furniture, Vector2 position)
        {
            furniture.IsInWorld = true;
            // Pieces cats play with (TV, box, ...) come with their own animator.
            FurnitureBehaviour behaviour = ((FurnitureItemData)furniture.Data).FurnitureType == FurnitureType.InteractiveFurniture
                ? _interactiveFurnitureBehaviourFactory.Create(furniture)
                : _furnitureBehaviourFactory.Create(furniture);
            behaviour.transform.SetParent(_furnitureRoot.transform);
            behaviour.transform.position = position;
            behaviour.SetColliderActive(_furnitureModeActive);

            behaviour.OnPickedUp += (sender, e) => OnFurniturePickedUp?.Invoke(sender, e);
            behaviour.OnPlaced += HandleFurniturePlaced;
            behaviour.OnSelected += (sender, e) => OnFurnitureSelected?.Invoke(sender, e);
            behaviour.OnDeselected += (sender, e) => OnFurnitureDeselected?.Invoke(sender, e);
            return behaviour;
        }

        private void HandleFurniturePlaced(object sender, FurnitureEventArgs e)
        {
            // A preview counts once it is bought.
            if (e.Placed && !e.FurnitureInstance.IsPurchasePreview)
            {
                SendPlacedEvent(e.FurnitureInstance);
            }
            OnFurniturePlaced?.Invoke(sender, e);
        }

        private void SendPlacedEvent(FurnitureInstance furniture)
        {
            _statsManager.SendEvent(TrackedEvent.PlaceFurniture, new Dictionary<string, string>() { { "VarString", furniture.ItemID } });
        }

        #endregion

        #region Storage

        public void GiveFurniture(string itemID, int quantity)
        {
            FurnitureItemData furnitureData = _dataManager.FurnitureDB.GetByID(itemID);
            _worldManager.AddFurnitureToStorage(new FurnitureInstance(furnitureData), quantity);
        }

        /// <summary>
        /// Dev menu: one of every item into storage.
        /// </summary>
        public void GiveAllFurniture()
        {
            foreach (FurnitureItemData furnitureData in _dataManager.FurnitureDB.Items)
            {
                GiveFurniture(furnitureData.ID, 1);
            }
        }

        /// <summary>
        /// The storage entries the furniture scroll view shows, in display order: every item that
        /// can be bought with tokens and every item the player has owned. IsInWorld on an entry
        /// tells whether copies of it are placed.
        /// </summary>
        public IEnumerable<ItemInstance> GetValidFurnitureForCustomisation()
        {
            List<ItemInstance> entries = new List<ItemInstance>();
            foreach (FurnitureItemData furnitureData in _dataManager.FurnitureDB.Items.OrderBy(d => d.DisplayOrder))
            {
                if (furnitureData.ObtainMethod != FurnitureObtainMethod.Standard && !_worldManager.HasUnlockedFurnitureForID(furnitureData.ID))
                {
                    continue;
                }

                FurnitureStorageInstance storage = _worldManager.GetFurnitureStorageForData(furnitureData);
                storage.Data = furnitureData;
                storage.IsInWorld = _worldManager.GetFurnitureQuantityInWorldForID(furnitureData.ID) > 0;
                entries.Add(storage);
            }
            return entries;
        }

        public bool IsFurnitureFCMbyID(string itemID)
        {
            FurnitureItemData furnitureData = _dataManager.FurnitureDB.GetByID(itemID);
            return furnitureData != null && furnitureData.IsFCMCustomisation;
        }

        #endregion

        #region Interaction points

        public List<FurnitureInteraction> UnoccupiedFurnitureInteractionPoints(FurnitureInteractionType interactionType)
        {
            return UnoccupiedFurnitureInteractionPoints(new List<FurnitureInteractionType>() { interactionType });
        }

        /// <summary>
        /// The free points of the given types on pieces that stand placed in the café; pieces
        /// being dragged and unbought previews are left out.
        /// </summary>
        public List<FurnitureInteraction> UnoccupiedFurnitureInteractionPoints(List<FurnitureInteractionType> interactionTypes)
        {
            return _furnitureRoot.GetComponentsInChildren<FurnitureInteraction>()
                .Where(point => !point.Occupied && interactionTypes.Contains(point.InteractionType))
                .Where(point =>
                {
                    FurnitureInstance furniture = point.FurnitureBehaviour.ItemInstance as FurnitureInstance;
                    return furniture.IsPlaced && !furniture.IsPurchasePreview;
                })
                .ToList();
        }

        #endregion

        private IEnumerable<FurnitureBehaviour> GetFurnitureBehaviours()
        {
            // Previews are not in the world's list, so the behaviours are found under the root.
            return _furnitureRoot.GetComponentsInChildren<FurnitureBehaviour>();
        }
    }
}
