/*
 * Lets the player select, drag, place, buy or recycle a piece of furniture while furniture mode is
 * on. It keeps the piece's sprite, hitbox, shadow, sort layer and navigation obstacle in line with
 * where the piece sits. The Factory creates the behaviour and then calls InitializeWithInstance,
 * which links it to its FurnitureInstance and sets the AI, animator and obstacle that Start,
 * LoadResource and the drag handlers use. Drag and end-drag act only while this object is the
 * EventSystem's selection and furniture mode is on; otherwise the pointer goes to the camera
 * panner. OnEndDrag chooses between placing, reverting to the pre-drag position stored on the
 * instance, opening a purchase or recycle dialogue, or removing the piece, and the dialogue
 * callbacks finish that choice.
 */
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Navigation;
using CatCafe.UI;
using CatCafe.UI.Effects;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.Behaviours
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class FurnitureBehaviour : BehaviourBase, ISelectHandler, IDeselectHandler
	{
		private const string TOOLTIP_NEED_MORE_TOKENS = "TOOLTIP_NEED_MORE_TOKENS";
		private const bool DEBUG = false;

		public readonly float DefaultHitboxDepth = 0.65f;
		/// <summary>
		/// Red at three-quarter opacity, shown while dragging over a spot that cannot hold the
		/// piece and that lies outside the removal zone.
		/// </summary>
		public readonly Color InvalidPlacementTint = new Color(1f, 0f, 0f, 0.75f);
		/// <summary>
		/// Used together with the remove sprite while over the removal zone at an unplaceable spot.
		/// </summary>
		public readonly Color RemoveZoneTint = new Color(1f, 1f, 1f, 0.75f);
		/// <summary>
		/// Added to the price tag's top-left anchor, shifting it 0.1 right and 0.1 down.
		/// </summary>
		public readonly Vector2 EdgeTagMargin = new Vector2(0.1f, -0.1f);
		/// <summary>
		/// Makes the selection sprite 0.2 larger than the hitbox in each axis.
		/// </summary>
		public readonly Vector2 SelectionBoxMargin = new Vector2(0.2f, 0.2f);
		/// <summary>
		/// Screen-space pixel height measured from the bottom edge; releasing a drag below this
		/// at a spot where the piece cannot be placed removes it.
		/// </summary>
		public readonly float RemovalZone = 180f;

		/// <summary>
		/// Set by GenerateHitbox and passed to the animator, so the sprite position depends on the
		/// hitbox and cell size.
		/// </summary>
		protected Vector2 _rendererOffset;
		private FurnitureManager _furnitureManager;
		private ModalDialogueManager _modalDialogueManager;
		private AudioManager _audioManager;
		private LocalizationManager _localizationManager;
		private FloatyTextBehaviour.Factory _floatyTextFactory;
		private PriceTag.Factory _priceTagFactory;
		protected NavigationManager _navigationManager;
		private StatisticsManager _statsManager;
		private MenuManager _menuManager;
		private RecycleArea _recycleArea;
		private FurnitureInteraction.Factory _furnitureInteractionFactory;
		private DataManager _dataManager;
		private SpriteRenderer _selectionSprite;
		private SpriteRenderer _removeSprite;
		private PriceTag _priceTag;
		/// <summary>
		/// Cleared by the first OnDrag and never set back in this class, so together with the null
		/// check a price tag is created at most once per behaviour.
		/// </summary>
		private bool _firstDragPreviewCheck = true;
		/// <summary>
		/// True until the first OnDrag of a gesture; OnEndDrag sets it back so each drag shows the
		/// recycle area and raises the layer once.
		/// </summary>
		private bool _firstDragFrame = true;

		public event FurnitureEventHandler OnPickedUp;
		public event FurnitureEventHandler OnPlaced;
		public event FurnitureEventHandler OnSelected;
		public event FurnitureEventHandler OnDeselected;

		/// <summary>
		/// Set by OnBeginDrag or PickUp and cleared when the piece is put down or reverted; while
		/// it is set, RefreshNavigationStatusForLoadedFurniture leaves the obstacle alone.
		/// </summary>
		public bool PickedUp { get; private set; }
		
		[Inject]
		private void Initialise(FurnitureManager furnitureManager, ModalDialogueManager modalDialogueManager, AudioManager audioManager, LocalizationManager localizationManager, FloatyTextBehaviour.Factory floatyTextFactory, PriceTag.Factory priceTagFactory, 
			NavigationManager navigationManager, StatisticsManager statsManager, MenuManager menuManager, RecycleArea recycleArea, FurnitureInteraction.Factory furnitureInteractionFactory, DataManager dataManager)
		{
			_furnitureManager = furnitureManager;
			_modalDialogueManager = modalDialogueManager;
			_audioManager = audioManager;
			_localizationManager = localizationManager;
			_floatyTextFactory = floatyTextFactory;
			_priceTagFactory = priceTagFactory;
			_navigationManager = navigationManager;
			_statsManager = statsManager;
			_menuManager = menuManager;
			_recycleArea = recycleArea;
			_furnitureInteractionFactory = furnitureInteractionFactory;
			_dataManager = dataManager;
			_selectionSprite = transform.SearchForNamedChild<SpriteRenderer>("SelectionSprite");
			_removeSprite = transform.SearchForNamedChild<SpriteRenderer>("RemoveSprite");
			// Both effects start hidden until selection or the removal zone turns them on.
			SetSelectionEffectVisible(false);
			SetRemoveEffectVisible(false);
		}

		/// <summary>
		/// The factory calls this right after creation. It gives the behaviour the AI, animator,
		/// obstacle and grid snapper that Start and LoadResource read, and furniture whose data has
		/// an interaction tag also gets a FurnitureInteraction for its instance.
		/// </summary>
		public void InitializeWithInstance(FurnitureInstance furnitureInstance)
		{
			furnitureInstance.SetBehaviour(this);
			FurnitureAI ai = new FurnitureAI();
			AI = ai;
			FurnitureAnimator animator = GetComponentInChildren<FurnitureAnimator>();
			ai.Animator = animator;
			NavigationObstacle = GetComponent<NavigationObstacle>();
			SnapToGrid = GetComponent<SnapToGrid>();

			FurnitureItemData fId = _dataManager.FurnitureDB.GetByID(furnitureInstance.ItemID);
			if (fId.InteractionTag != CatCafe.Enums.FurnitureInteractionType.None)
			{
				_furnitureInteractionFactory.Create(furnitureInstance);
			}
		}

		/// <summary>
		/// LoadResource runs before UpdateSortingLayer, so UpdateSortingLayer has the last word on
		/// the layer, putting wall pieces on Rug and normal pieces on Default.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			LoadResource();
			FurnitureItemData fId = (FurnitureItemData)(ItemInstance.Data);
			UpdateSortingLayer(fId);
		}

		/// <summary>
		/// A tap that did not become a drag selects this object, and the EventSystem then calls
		/// OnSelect.
		/// </summary>
		public override void OnTapEnd(PointerEventData data)
		{
			if (!data.dragging) 
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		private void SetSelectionEffectVisible(bool visible)
		{
			_selectionSprite.enabled = visible;
			if (visible) { ResizeSelectionBox(); }
		}

		private void SetRemoveEffectVisible(bool visible)
		{
			_removeSprite.enabled = visible;
		}

		/// <summary>
		/// Stores the current position on the instance as the fallback for a failed drop or a
		/// cancel.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			SetSelectionEffectVisible(true);
			(ItemInstance as FurnitureInstance).preDraggingPositionX = transform.position.x;
			(ItemInstance as FurnitureInstance).preDraggingPositionY = transform.position.y;
			if (OnSelected != null) { OnSelected(this, new FurnitureEventArgs(ItemInstance as FurnitureInstance, false)); }
		}

		public void OnDeselect(BaseEventData eventData)
		{
			SetSelectionEffectVisible(false);
			if (OnDeselected != null) { OnDeselected(this, new FurnitureEventArgs(ItemInstance as FurnitureInstance, false)); }
		}

		/// <summary>
		/// On each drag frame the piece moves to the pointer, snaps to the grid and is tinted:
		/// untinted when placeable or over the recycle area, remove tint plus remove sprite when
		/// unplaceable below RemovalZone, red otherwise. For the whole drag it is marked not
		/// placed, with its shadow and obstacle off.
		/// </summary>
		public override void OnDrag(PointerEventData data)
		{
			if (EventSystem.current.currentSelectedGameObject == gameObject)
			{
				if (_furnitureManager.IsFurnitureModeActive())
				{
					FurnitureItemData furnitureData = (FurnitureItemData)(ItemInstance.Data);
					FurnitureInstance furnitureInstance = (FurnitureInstance)ItemInstance;

					// A purchase preview gets one price tag at its sprite's top-left corner. For a
					// 2 by 3 sprite, (-1, 1.5) plus EdgeTagMargin gives (-0.9, 1.4).
					if (_firstDragPreviewCheck && _priceTag == null && furnitureInstance.IsPurchasePreview)
					{
						BoxCollider2D hitBox = GetComponent<BoxCollider2D>();
						Vector2 rendererSize = AI.Animator.GetRendererSize();

						_priceTag = _priceTagFactory.Create();
						_priceTag.SetTarget(this.transform, new Vector2(-rendererSize.x / 2f, rendererSize.y / 2f) + EdgeTagMargin, 0.5f);
						_priceTag.SetText(furnitureData.Cost.ToString());
					}

					// Only owned pieces show the recycle area. They move to the UIFrontEffects
					// layer for the drag, and OnEndDrag restores their usual layer through
					// UpdateSortingLayer.
					if (_firstDragFrame && !furnitureInstance.IsPurchasePreview)
					{
						_furnitureManager.ShowRecycleArea(true);
						SetAnimatorSortingLayer("UIFrontEffects");
					}
					furnitureInstance.IsPlaced = false;

					_firstDragPreviewCheck = false;
					_firstDragFrame = false;
					SetShadowVisible(false);
					RefreshFurnitureNavigation(false);

					// The cast to Vector2 drops the camera's z, so the piece sits at z 0.
					transform.position = (Vector2)MainCamera.ScreenToWorldPoint(data.position);
					bool pointInRecycleArea = _recycleArea.IsPointInRecycleArea();

					// Over the recycle area the grid snap is skipped, so the piece follows the
					// pointer freely.
					if (pointInRecycleArea)
					{
						SetRemoveEffectVisible(false);
						AI.Animator.ResetRendererTint();
					}
					else
					{
						SnapToGrid.Snap(furnitureData.GridSizeX, furnitureData.GridSizeY);
						if (IsInPlacablePosition())
						{
							SetRemoveEffectVisible(false);
							AI.Animator.ResetRendererTint();
						}
						else
						{
							if (IsInRemoveArea(data))
							{
								SetRemoveEffectVisible(true);
								AI.Animator.SetRendererTint(RemoveZoneTint);
							}
							else
							{
								SetRemoveEffectVisible(false);
								AI.Animator.SetRendererTint(InvalidPlacementTint);
							}
						}
					}
				}
			}
			else
			{
				// Drags on a piece that is not selected pan the camera instead.
				SwitchInputToCameraPanner(data);
			}
		}
		
		/// <summary>
		/// Only flags the pickup and raises OnPickedUp; the visual changes wait for the first
		/// OnDrag.
		/// </summary>
		public override void OnBeginDrag(PointerEventData data)
		{
			if (EventSystem.current.currentSelectedGameObject == gameObject)
			{
				if (_furnitureManager.IsFurnitureModeActive())
				{
					PickedUp = true;
					if (OnPickedUp != null) { OnPickedUp(this, new FurnitureEventArgs(ItemInstance as FurnitureInstance, false)); }
				}
			}
		}

		/// <summary>
		/// Floor objects use the FloorObject layer and put their foreground on Default. Rugs and
		/// wall pieces share the Rug layer, and every other type uses Default.
		/// </summary>
		private void UpdateSortingLayer(FurnitureItemData furnitureData)
		{
			if (furnitureData.FurnitureType == FurnitureType.FloorObject)
			{
				AI.Animator.SetSortingLayer("FloorObject");
				if (furnitureData.UsesForegroundRenderer)
				{
					(AI.Animator as FurnitureAnimator).ForegroundRenderer.sortingLayerName = "Default";
				}
			}
			else if (furnitureData.FurnitureType == FurnitureType.Rug || furnitureData.FurnitureType == FurnitureType.Wall)
			{
				AI.Animator.SetSortingLayer("Rug");
			}
			else
			{
				AI.Animator.SetSortingLayer("Default");
			}
		}

		public override void OnEndDrag(PointerEventData data)
		{
			if (EventSystem.current.currentSelectedGameObject == gameObject)
			{
				if (_furnitureManager.IsFurnitureModeActive())
				{
					FurnitureInstance furnitureInstance = (FurnitureInstance)ItemInstance;
					FurnitureItemData furnitureData = (FurnitureItemData)ItemInstance.Data;

					// A piece is kept only at a placeable spot, and a preview must also be
					// affordable. An owned piece at a valid spot is kept even when funds are
					// short, but an unaffordable preview is not.
					bool canAfford = _furnitureManager.CanAffordFurnitureFromData(furnitureData);
					bool inPlacablePosition = IsInPlacablePosition();
					bool inPreview = furnitureInstance.IsPurchasePreview;
					bool shouldBePlaced = inPlacablePosition && (canAfford || !inPreview);

					UpdateSortingLayer(furnitureData);

					if (inPreview)
					{
						if (!canAfford)
						{
							// Shown only when the spot was valid, so cost is the one reason the
							// drop fails.
							if (inPlacablePosition) 
							{ 
								_floatyTextFactory.Create(TOOLTIP_NEED_MORE_TOKENS, transform.position);
							}
						}
						// The price tag is destroyed on every release of a preview, whatever
						// happens next.
						if (_priceTag != null)
						{
							_priceTag.StopAllCoroutines();
							Destroy(_priceTag.gameObject);
							_priceTag = null;
						}
					}

					bool isInRecycleArea = _recycleArea.IsPointInRecycleArea();

					if (inPlacablePosition)
					{
						SetShadowVisible(true);
						
						// A preview is bought only through the dialogue, whose callback buys or
						// removes it. Owned pieces dropped outside the recycle area turn their
						// obstacle back on at once.
						if (inPreview)
						{
							if (canAfford)
							{
								string dialTitle = _localizationManager.GetString("DIALOGUE_PURCHASE_FURNITURE_TITLE");
								string dialDesc = _localizationManager.GetString("DIALOGUE_PURCHASE_FURNITURE_DESCRIPTION");
								string dialFurnitureName = _localizationManager.GetString(furnitureData.Name);
								string descriptionFilled = string.Format(dialDesc, dialFurnitureName, furnitureData.Cost);
								_modalDialogueManager.CreateNotificationDialogue(dialTitle, descriptionFilled, true, PurchaseFurnitureDismissHandler);
							}
						}
						else if (!isInRecycleArea) 
						{
							RefreshFurnitureNavigation(true);
							_audioManager.PlaySFX(Enums.AudioEvent.DropCustomisation);
						}
						PickedUp = false;
					}

					// Checked first, so the recycle dialogue wins over removal and revert even at
					// a placeable spot. Its callback removes or restores the piece.
					if (isInRecycleArea)
					{
						string dialTitle = _localizationManager.GetString("DIALOGUE_RECYCLE_FURNITURE_TITLE");
						string dialDesc = _localizationManager.GetString("DIALOGUE_RECYCLE_FURNITURE_DESCRIPTION");
						string dialFurnitureName = _localizationManager.GetString(furnitureData.Name);
						long returnCost = _furnitureManager.GetRecycleCostForFurniture(furnitureInstance.ItemID);
						string descriptionFilled = string.Format(dialDesc, dialFurnitureName, returnCost);

						_modalDialogueManager.CreateNotificationDialogue(dialTitle, descriptionFilled, true, RecycleFurnitureDismissHandler);
					}
					else if (!inPlacablePosition && IsInRemoveArea(data)) { RemoveFurniture(false); }
					else if (!shouldBePlaced)
					{
						// A failed drop returns to the stored position when there is one;
						// otherwise the piece is removed.
						if (furnitureInstance.HasPreDragPosition)
						{
							SnapToOldPosition();
							AI.Animator.ResetRendererTint();
							SetShadowVisible(true);
							RefreshFurnitureNavigation(true);
							_audioManager.PlaySFX(Enums.AudioEvent.DropCustomisation);
							furnitureInstance.IsPlaced = true;
							PickedUp = false;
						}
						else
						{
							RemoveFurniture(false);
						}
					}
					else
					{
						// A successful drop makes this spot the new fallback; for a preview this
						// happens before the purchase dialogue is answered.
						furnitureInstance.HasPreDragPosition = true;
						furnitureInstance.IsPlaced = true;
						furnitureInstance.preDraggingPositionX = transform.position.x;
						furnitureInstance.preDraggingPositionY = transform.position.y;
					}

					_furnitureManager.ShowRecycleArea(false);
					// Listeners receive shouldBePlaced, which can be true while a purchase or
					// recycle dialogue is still open.
					if (OnPlaced != null) { OnPlaced(this, new FurnitureEventArgs(furnitureInstance, shouldBePlaced)); }
				}
			}
			else
			{
				SwitchInputToCameraPanner(data);
			}
			// Reset on every end of drag, whichever branch ran, so the next drag starts again from
			// its first frame.
			_firstDragFrame = true;
		}

		/// <summary>
		/// Aborts a drag in progress. A preview is always removed, and an owned piece returns to
		/// its pre-drag position or is removed if it has none. Clearing the selection lets the
		/// EventSystem call OnDeselect, which hides the selection box.
		/// </summary>
		public void CancelFurnitureDrag()
		{
			if (PickedUp)
			{
				FurnitureInstance furnInst = (FurnitureInstance)ItemInstance;
				bool inPreview = furnInst.IsPurchasePreview;

				if (EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}

				bool inPlacablePosition = IsInPlacablePosition();
				if (inPreview)
				{
					if (_priceTag != null) 
					{ 
						_priceTag.StopAllCoroutines(); 
						Destroy(_priceTag.gameObject); 
						_priceTag = null; 
					}

					furnInst.HasPreDragPosition = false;
					furnInst.IsPlaced = false;
					PickedUp = false;
					RemoveFurniture(false);
				}
				else
				{
					if (furnInst.HasPreDragPosition)
					{
						SnapToOldPosition();
						AI.Animator.ResetRendererTint();
						SetShadowVisible(true);
						furnInst.IsPlaced = true;
						PickedUp = false;
					}
					else
					{
						RemoveFurniture(false);
					}

					RefreshFurnitureNavigation(true);
				}

				RefreshFurnitureNavigation(true);
			}
		}

		/// <summary>
		/// Accepting clears the preview flag before BuyFurniture and turns the obstacle on;
		/// declining discards the piece.
		/// </summary>
		private void PurchaseFurnitureDismissHandler(bool accepted)
		{
			if (accepted)
			{
				FurnitureInstance fInst = (FurnitureInstance)ItemInstance;
				fInst.IsPurchasePreview = false;
				_furnitureManager.BuyFurniture(fInst);
				RefreshFurnitureNavigation(true);
				_audioManager.PlaySFX(Enums.AudioEvent.DropCustomisation);
				_statsManager.SendEvent(Enums.TrackedEvent.AcquireFurniture, null);
			}
			else
			{
				RemoveFurniture(false);
			}
		}

		/// <summary>
		/// Declining restores the piece the same way a failed drop does; accepting removes it with
		/// recycle set to true.
		/// </summary>
		private void RecycleFurnitureDismissHandler(bool accepted)
		{
			FurnitureInstance furInst = (FurnitureInstance)ItemInstance;

			if (accepted)
			{
				_audioManager.PlaySFX(Enums.AudioEvent.RecycleFurniture);
				RemoveFurniture(true);
			}
			else
			{
				if (furInst.HasPreDragPosition)
				{
					SnapToOldPosition();
					AI.Animator.ResetRendererTint();
					SetShadowVisible(true);
					_audioManager.PlaySFX(Enums.AudioEvent.DropCustomisation);
					RefreshFurnitureNavigation(true);
					furInst.IsPlaced = true;
					PickedUp = false;
				}
				else
				{
					RemoveFurniture(false);
				}
			}
		}

		/// <summary>
		/// Placeability is decided by the navigation obstacle for this furniture type at the
		/// current snapped position.
		/// </summary>
		private bool IsInPlacablePosition()
		{
			FurnitureType fType = ((FurnitureItemData)ItemInstance.Data).FurnitureType;
			return NavigationObstacle.CanCreateActiveObstacleAtCurrentLocation(fType);
		}

		/// <summary>
		/// Compares screen pixels, not world units. With RemovalZone 180, a release at y 120 is
		/// inside the zone and one at y 200 is not.
		/// </summary>
		private bool IsInRemoveArea(PointerEventData data)
		{
			return data.position.y < RemovalZone;
		}

		/// <summary>
		/// Clears the fallback position and the selection before handing the instance to the
		/// manager.
		/// </summary>
		private void RemoveFurniture(bool recycle = false)
		{
			(ItemInstance as FurnitureInstance).HasPreDragPosition = false;

			if (EventSystem.current.currentSelectedGameObject == gameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}

			_furnitureManager.RemoveFurniture((FurnitureInstance)ItemInstance, recycle);
		}

		/// <summary>
		/// Starts a drag from a furniture card. It selects this object, moves it under the pointer
		/// and sets pointerDrag so the rest of the gesture reaches these drag handlers. The snap
		/// size is read from the card's data.
		/// </summary>
		public virtual void PickUp(PointerEventData data, UI.CustomScrollRect.FurnitureCard card)
		{
			EventSystem.current.SetSelectedGameObject(gameObject);
			PickedUp = true;
			Vector3 worldPosition = MainCamera.ScreenToWorldPoint(data.position);
			JumpToPoint(worldPosition);
			data.pointerDrag = this.gameObject;
			SnapToGrid.Snap(card._referencedFurnitureData.GridSizeX, card._referencedFurnitureData.GridSizeY);

			if (OnPickedUp != null) { OnPickedUp(this, new FurnitureEventArgs(ItemInstance as FurnitureInstance, false)); }
		}

		public void ShowGridForThisFurniture()
		{
			// Wall pieces show the wall grid; every other type shows the floor grid.
			FurnitureArea area = FurnitureArea.Floor;
			if (((FurnitureItemData)ItemInstance.Data).FurnitureType == FurnitureType.Wall) 
			{ 
				area = FurnitureArea.Wall; 
			}
			_navigationManager.SetGridVisible(true, area);
		}

		private void SnapToOldPosition()
		{
			JumpToPoint(new Vector2((ItemInstance as FurnitureInstance).preDraggingPositionX, (ItemInstance as FurnitureInstance).preDraggingPositionY), true);
		}

		public void JumpToPoint(Vector2 point, bool smooth = false)
		{
			transform.position = (Vector3)point;
		}
		
		/// <summary>
		/// Order matters: the sprite must be set before GenerateHitbox reads the renderer size, and
		/// the hitbox before ResizeSelectionBox. Rugs, walls and cat-scratch pieces get no shadow,
		/// and floor objects have their shadow lowered.
		/// </summary>
		public virtual void LoadResource()
		{
			FurnitureItemData data = (FurnitureItemData)ItemInstance.Data;
			FurnitureAnimator furnitureAnimator = (AI.Animator as FurnitureAnimator);
			furnitureAnimator.SetFurnitureSprite(data);
			GenerateHitbox();
			ResizeSelectionBox();

			if (data.FurnitureType == FurnitureType.Rug) 
			{ 
				AI.Animator.SetSortingLayer("Rug"); 
			}
			else if (data.FurnitureType != FurnitureType.Wall && data.InteractionTag != FurnitureInteractionType.CatScratch)
			{ 
				GenerateShadow(); 
			}

			if (data.FurnitureType == FurnitureType.FloorObject) 
			{ 
				AI.Animator.SetSortingLayer("FloorObject");
				MoveShadow(); 
			}

			RefreshNavigationStatusForLoadedFurniture();
		}

		public override void UnloadResource()
		{
			(AI.Animator as FurnitureAnimator).UnsetRendererSprite();
		}

		/// <summary>
		/// Lowers the shadow by an eighth of the sprite height, so a sprite 2 units tall moves it
		/// down 0.25.
		/// </summary>
		private void MoveShadow()
		{
			if (_shadow == null) { return; }
			
			Vector2 shadowPosition = _shadow.transform.position;
			shadowPosition.y -= AI.Animator.GetRendererSize().y / 8f;
			_shadow.transform.position = shadowPosition;
		}

		/// <summary>
		/// The selection box is the collider size plus SelectionBoxMargin, so 1.5 by 1 becomes 1.7
		/// by 1.2.
		/// </summary>
		public void ResizeSelectionBox()
		{
			BoxCollider2D hitBox = GetComponent<BoxCollider2D>();
			float cellSize = _navigationManager.GetCellSize();
			_selectionSprite.size = hitBox.size + SelectionBoxMargin;
		}

		/// <summary>
		/// Sizes the collider from the grid footprint through the obstacle, then offsets the
		/// sprite. With sprite height 2, hitbox height 1 and cell size 0.5, the offset y is 1 - 0.5
		/// + 0.125 = 0.625.
		/// </summary>
		public virtual void GenerateHitbox()
		{
			FurnitureItemData data = (FurnitureItemData)ItemInstance.Data;
			Vector2 rendererSize = AI.Animator.GetRendererSize();
			BoxCollider2D hitBox = GetComponent<BoxCollider2D>();
			
			int gridSquaresX = data.GridSizeX;
			int gridSquaresY = data.GridSizeY;

			//Find the new size of the collider.
			Vector2 offSet = new Vector2(0, -rendererSize.y / 2f);

			NavigationObstacle.SetupHitboxInfo(gridSquaresX, gridSquaresY);
			hitBox.size = NavigationObstacle.GetHitboxSize();

			Vector2 size = hitBox.size;
			float cellSize = _navigationManager.GetCellSize();

			// 0.25 * Cellsize.
			float rendererBottomY = rendererSize.y / 2f;
			_rendererOffset = new Vector2(0f, (rendererBottomY + ((-size.y / 2f) + (cellSize / 4f))));

			AI.Animator.SetAnimatorOffset(_rendererOffset);
		}

		public void SetColliderActive(bool active)
		{
			GetComponent<BoxCollider2D>().enabled = active;
		}

		/// <summary>
		/// A piece that is being carried keeps its obstacle off.
		/// </summary>
		public void RefreshNavigationStatusForLoadedFurniture()
		{
			if (!PickedUp)
			{
				RefreshFurnitureNavigation(true);
			}
		}

		/// <summary>
		/// Rugs and any type not listed never become obstacles; for the listed types the obstacle
		/// follows placed.
		/// </summary>
		public void RefreshFurnitureNavigation(bool placed)
		{
			FurnitureType fType = ((FurnitureItemData)ItemInstance.Data).FurnitureType;
			switch (fType) 
			{
				case FurnitureType.Normal:
				case FurnitureType.FloorObject:
				case FurnitureType.Wall:
				case FurnitureType.InteractiveFurniture:
					NavigationObstacle.SetObstacleActive(placed);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Moves the foreground renderer too, so both sprites share the drag layer.
		/// </summary>
		private void SetAnimatorSortingLayer(string layer)
		{
			AI.Animator.SetSortingLayer(layer);
			(AI.Animator as FurnitureAnimator).ForegroundRenderer.sortingLayerName = layer;
		}

		public void Update()
		{
			FurnitureItemData data = (FurnitureItemData)((ItemInstance as FurnitureInstance)).Data;
		}

		/// <summary>
		/// Wraps base creation with InitializeWithInstance so the behaviour is tied to its instance
		/// before use.
		/// </summary>
		public class Factory : Factory<FurnitureBehaviour>
		{
			public FurnitureBehaviour Create(FurnitureInstance furnitureInstance)
			{
				FurnitureBehaviour behaviour = base.Create();
				behaviour.InitializeWithInstance(furnitureInstance);
				return behaviour;
			}
		}
	}
}
