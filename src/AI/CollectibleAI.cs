/*
 * Runs one collectible item in the cafe world. Zenject calls Initialise, then Setup must run
 * before InitializeAI or Collect, because both read the instance and behaviour that Setup stores.
 * InitializeAI subscribes the behaviour to furniture-mode and snapshot-mode events, which
 * Unsubscribe later removes. It creates a customer note for customer hearts and picks the icon
 * sprite. It then either floats the item up (hearts then drop onto a nearby table or the floor) or
 * snaps a saved item back onto its table. Table ID, offsets, NoTable and sorting data are written
 * onto the CollectibleInstance, and Collect credits the inventory and hands off to a DOTween
 * flight or the note's own animation.
 */
using System.Collections;
using System.Linq;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Canvases;
using CatCafe.UI.Delivery;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;
using DG.Tweening;
using System.Collections.Generic;

namespace CatCafe.AI
{
    public class CollectibleAI : AIBase
    {
        public class Factory : Factory<CollectibleAI>
        {
        }
        
        private InventoryManager _inventoryManager;
        private WorldManager _worldManager;
        private ResourceManager _resourceManager;
        private CollectibleManager _collectibleManager;
        private DataManager _dataManager;
        private AudioManager _audioManager;
        private CurrencyFeedbackManager _currencyFeedbackManager;
        private CatManager _catManager;
        private CollectibleBehaviour _collectibleBehaviour;
        private CollectibleInstance _collectibleInstance;
        private FurnitureManager _furnitureManager;
        private HintsManager _hintmanager;
        /// <summary>
        /// When true, Float skips the rise and collects at once, and Tokens or KittenCurrency items
        /// take the Float path instead of BubbleFloat.
        /// </summary>
        public bool ShouldAutoCollect = false;
        /// <summary>
        /// When true and the instance is not FreshThisSession, InitializeAI restores the saved
        /// table position instead of floating.
        /// </summary>
        public bool CreatedFromSave = false;
        
        private CustomerNote.Factory _heartCollectableFactory;
        /// <summary>
        /// Customer note for hearts that carry CustomerComponents; Float moves it with the item and
        /// DoHeartCollectionEffect plays its collection animation.
        /// </summary>
        private CustomerNote _panel;
        
        private CollectableCanvas _collectableCanvas;
        
        private DeliveryFeedback _deliveryFeedback;
        
        private SnapshotModeUIController _snapshotModeUIController;
        
        /// <summary>
        /// Set by ModifyCurrency in Collect and passed to the currency feedback in the last step of
        /// DoCollectionEffect; fake items do not assign it.
        /// </summary>
        private TransactionReceiptInstance _transactionReceipt;
        
        private IGEventManager _igEventManager;

        [Inject]
        public void Initialise(CollectibleManager collectibleManager, InventoryManager inventoryManager, WorldManager worldManager, ResourceManager resourceManager, FurnitureManager furnitureManager, DataManager dataManager, AudioManager audioManager, HintsManager hintManager, CurrencyFeedbackManager currencyFeedbackManager, CatManager catManager, CustomerNote.Factory heartCollectableFactory, CollectableCanvas collectableCanvas, DeliveryFeedback deliveryFeedback, SnapshotModeUIController snapshotModeUIController, IGEventManager igEventManager)
        {
            _collectibleManager = collectibleManager;
            _inventoryManager = inventoryManager;
            _worldManager = worldManager;
            _resourceManager = resourceManager;
            _furnitureManager = furnitureManager;
            _dataManager = dataManager;
            _hintmanager = hintManager;
            _audioManager = audioManager;
            _currencyFeedbackManager = currencyFeedbackManager;
            _catManager = catManager;
            _heartCollectableFactory = heartCollectableFactory;
            _collectableCanvas = collectableCanvas;
            _deliveryFeedback = deliveryFeedback;
            _snapshotModeUIController = snapshotModeUIController;
            _igEventManager = igEventManager;
        }
        
        public void Setup(bool shouldAutoCollect, CollectibleBehaviour behaviour, AnimatorBase animator)
        {
            ShouldAutoCollect = shouldAutoCollect;
            Behaviour = behaviour;
            Animator = animator;
            _collectibleInstance = behaviour.CollectibleInstance;
            _collectibleBehaviour = Behaviour as CollectibleBehaviour;

        }

	    /// <summary>
	    /// Left empty; motion comes from coroutines started on the behaviour and from DOTween
	    /// sequences.
	    /// </summary>
	    public override void Tick(float deltaTime)
	    {
	    }

        /// <summary>
        /// instant is passed to the note's SetupNote and also skips the icon sprite setup below.
        /// </summary>
        public void InitializeAI(bool instant = false)
        {
            _furnitureManager.OnFurnitureModeSet += Behaviour.HandleFurnitureModeSet;
            _snapshotModeUIController.OnShown += Behaviour.HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden += Behaviour.HandleSnapshotModeExited;

            // The null check on _panel keeps a repeated call from creating a second note.
            if (_collectibleInstance.Currency == Currency.Hearts && null != _collectibleBehaviour.CollectibleInstance.CustomerComponents)
            {
                if (_panel == null)
                {
                    _panel = _heartCollectableFactory.Create(_collectibleBehaviour.CollectibleInstance);
                    _panel.transform.SetParent(_collectableCanvas.transform);
                    _panel.transform.localScale = Vector3.one;
                    _panel.transform.position = _collectibleBehaviour.transform.position;
                    _collectibleManager.AddNewNoteToList(_panel);
                    _panel.SetupNote(instant);
                }
            }
         
            
            //if you removed these, you wouldn't get the "Request for a [object]" for hearts delivery badge... 
	        if (!instant && false == _collectibleBehaviour.IconLock)
	        {
	        	// The icon stays hidden until UpdateBehaviourSprite receives a sprite, which may
	        	// arrive later through the async upgrade-item lookup.
	        	_collectibleBehaviour._itemIcon.gameObject.SetActive(false);
	    		if( "" == _collectibleInstance.Reward )
	        	{
		        	var rewardType = _collectibleInstance.Currency;
			        if (null != _collectibleInstance.CustomerComponents)
			        {
			        	UpdateBehaviourSprite(_resourceManager.GetSpriteFromCurrency("Note_Card"));                
			        }
			        else
			        {
			        	UpdateBehaviourSprite(_resourceManager.GetSpriteFromCurrency(rewardType));      
			        }
	        	}
	        	else
	        	{
	        		_resourceManager.GetSpriteFromUpgradeItemIDAsync(_collectibleInstance.Reward, UpdateBehaviourSprite);
	        	}
            }
            // The first MiscConfigDB row decides which currency uses the bubble path:
            // KittenModeEnabled == 1 selects KittenCurrency, any other value selects Tokens.
            var collectibleCurrency = _dataManager.MiscConfigDB.Items[0].KittenModeEnabled == 1 ? Currency.KittenCurrency : Currency.Tokens;
            // Only the first matching branch runs. A saved, non-fresh item whose table no longer
            // exists gets no movement here.
            if (_collectibleInstance.Currency == collectibleCurrency && !ShouldAutoCollect)
            {
                _collectibleBehaviour.StartCoroutine(BubbleFloat(ShouldAutoCollect));
                _hintmanager.SoftGuidance.TryShow();
                
            }
            else if (!CreatedFromSave || _collectibleInstance.FreshThisSession)
            {
                _collectibleBehaviour.StartCoroutine(Float(ShouldAutoCollect));
            }
            else if (GetTableFromID() != null)
            {
                // Writes back the ID of the furniture already found by GetTableFromID, so the
                // stored ID does not change.
                _collectibleInstance.TableToSitOnID = _worldManager.GetAllFurnitureInWorld().Where(i => i.InstanceID == GetTableFromID().InstanceID).FirstOrDefault().InstanceID;

                SetSortingOrderAndLayer(GetTableFromID());
                SetPositionToTable();
            }

		    // Applies the current furniture and snapshot state now, because the subscribed events
		    // only report later changes.
		    _collectibleBehaviour.HandleFurnitureModeSet(_furnitureManager.IsFurnitureModeActive());

		    if (_snapshotModeUIController.IsShowing)
		    {
		        _collectibleBehaviour.HandleSnapshotModeEntered(this, System.EventArgs.Empty);
		    }
        }

	    /// <summary>
	    /// Each loop uses SmoothDamp with smooth time 0.1 and max speed 10 and stops once within
	    /// 0.01 units. The rise checks the ShouldAutoCollect field while the final collect checks
	    /// the parameter; InitializeAI passes the field, so both agree.
	    /// </summary>
	    private IEnumerator Float(bool autoCollect)
        {
            // Hearts should display card
            Vector2 startPosition = _collectibleBehaviour.transform.position;
            Vector2 currentVelocity = Vector2.zero;
            if (!ShouldAutoCollect)
            {
                // Example: starting at (3, 1), the item rises to (3, 3).
                Vector2 targetPoint = startPosition + new Vector2(0, 2.0f);

                while (((Vector2)_collectibleBehaviour.transform.position - targetPoint).magnitude > 0.01f)
                {
                    _collectibleBehaviour.transform.position = Vector2.SmoothDamp(_collectibleBehaviour.transform.position, targetPoint, ref currentVelocity, 0.1f, 10f, Time.deltaTime);

                    yield return 0;
                }
                if (_collectibleBehaviour.CollectibleInstance.Currency == Currency.Hearts)
                {
                    startPosition = _collectibleBehaviour.transform.position;
                    // Puts the item on the FloorObject layer and clears FreshThisSession;
                    // GetTargetCardTablePoint then swaps in the table's layer if it finds a table.
                    SetSortingOrderAndLayer(null);
                    targetPoint = GetTargetCardTablePoint();

                    //clamp the point so it's not at the side
                    float HardLimit = 0.28f;
                    // A target below 28% of the viewport height is raised to that height. For
                    // example, viewport y 0.1 becomes 0.28, which keeps the card above the bottom
                    // edge of the screen.
                    if (Camera.main.WorldToViewportPoint(targetPoint).y < HardLimit)
                    {
                        targetPoint.y = Camera.main.ViewportToWorldPoint(new Vector2(0, HardLimit)).y;
                    }
                    
                    
                    
                    while (((Vector2)_collectibleBehaviour.transform.position - targetPoint).magnitude > 0.01f)
                    {
                        _collectibleBehaviour.transform.position = Vector2.SmoothDamp(_collectibleBehaviour.transform.position, targetPoint, ref currentVelocity, 0.1f, 10f, Time.deltaTime);
                        if (_panel != null)
                        {
                            // Keeps the customer note on top of the moving card.
                            _panel.transform.position = _collectibleBehaviour.transform.position;
                        }
                        yield return 0;
                    }
                }
                yield return new WaitForSeconds(1f);
            }

            if (autoCollect)
            {
                Collect(_collectibleBehaviour);
            }
        }

		/// <summary>
		/// Waits one frame and does nothing else.
		/// </summary>
		private IEnumerator BubbleFloat(bool autoCollect)
        {
	    	yield return 0;
		}

        /// <summary>
        /// Callback for both sync and async sprite lookups; it re-enables the icon that
        /// InitializeAI hid.
        /// </summary>
        public void UpdateBehaviourSprite(Sprite sprite)
        {
        	_collectibleBehaviour._itemIcon.gameObject.SetActive(true);
            _collectibleBehaviour.UpdateContents(sprite);
        }

        /// <summary>
        /// The item is removed from the world and its colliders are disabled before any crediting.
        /// Hearts without CustomerComponents came from a cat: they are credited unscaled and added
        /// to that cat's total. Customer hearts credit nothing here and only run the note
        /// animation. Other currencies are scaled by the event modifier, rounded up and skipped
        /// when IsFake, but their effect still plays.
        /// </summary>
        public void Collect(CollectibleBehaviour behaviour)
        {
            behaviour.FireCollectFeedback();

	    	_worldManager.RemoveCollectibleFromWorld(behaviour.CollectibleInstance);
	    	behaviour.SetCollidersActive(false);

            if (_collectibleInstance.Currency == Currency.Hearts)
            {
                if (null == behaviour.CollectibleInstance.CustomerComponents)
                {
                    //hearts from the cat
                    if (_collectibleInstance.CatID != null)
					{
                        // Expects a cat whose ItemID equals CatID to be in the world, because
                        // FirstOrDefault's result is used directly.
                        _worldManager.GetAllCats().Where(i => i.ItemID == _collectibleInstance.CatID).FirstOrDefault().IncrementTotalHeartsEarned(_collectibleInstance.CurrencyAmount);
						_catManager.OnCatUpgradeStatusChanged.Invoke( _catManager.CatsAreAvailableForUpgrade() );
					}
					_transactionReceipt = _inventoryManager.ModifyCurrency(_collectibleInstance.Currency, _collectibleInstance.CurrencyAmount);
                    DoCollectionEffect(behaviour);
                }
                else //if not, they came from a customer
                {
                    DoHeartCollectionEffect(behaviour);
	                _collectableCanvas.UpdateOrderOfChildren();
                }
            } else
            {
                if (!_collectibleInstance.IsFake)
                {
                    var modifier = _igEventManager.GetModifierForCurrency(_collectibleInstance.Currency);
                    // Example: 15 tokens with a modifier of 1.5 gives 22.5, which CeilToInt rounds
                    // to 23.
                    _transactionReceipt = _inventoryManager.ModifyCurrency(_collectibleInstance.Currency, (long)Mathf.CeilToInt(_collectibleInstance.CurrencyAmount * modifier));
                }
                
                DoCollectionEffect(behaviour);
            }
        }
        
        /// <summary>
        /// Each currency gets a target UI object, a particle colour and a sound, and any unlisted
        /// currency flies to CatInventoryButton. The sequence plays the tap effect and sound, waits
        /// 0.25 s, hops 0.75 units in 0.5 s, then moves to UIFrontEffects and shows the amount if
        /// it is above zero. It holds 1 s, hides the amount and flies to the target in 0.5 s while
        /// shrinking to half scale, about 2.25 s in total. It finishes with the top-bar feedback
        /// when there is no Reward, then destroys the object.
        /// </summary>
        private void DoCollectionEffect(CollectibleBehaviour behaviour)
        {
            string targetUIObjectName = "HeartsImage";
            AudioEvent collectibleAudio;
            Color startParticleColor = Color.white;
            switch (behaviour.CollectibleInstance.Currency)
            {
                case Currency.Hearts:
                    targetUIObjectName = "HeartsImage";
                    _deliveryFeedback.RunningFeedback = true;
                    startParticleColor = new Color(1, 0.57f, 0.15f);
                    collectibleAudio = AudioEvent.NONE;
                    break;
                case Currency.KittenCurrency:
                    targetUIObjectName = "KittenEventBarHolder";
                    startParticleColor = Color.yellow;
                    collectibleAudio = AudioEvent.CollectSC;
                    break;
                case Currency.Tokens:
                    targetUIObjectName = "TokensImage";
                    startParticleColor = new Color(0.39f, 0.64f, 0.84f);
                    collectibleAudio = AudioEvent.CollectTokens;
                    break;
                case Currency.SC:
                    targetUIObjectName = "SCImage";
                    startParticleColor = Color.yellow;
                    collectibleAudio = AudioEvent.CollectSC;
                    break;
                case Currency.HC:
                    targetUIObjectName = "HCImage";
                    startParticleColor = Color.green;
                    collectibleAudio = AudioEvent.CollectHC;
                    break;
                case Currency.XP:
                    targetUIObjectName = "XPBarBG";
                    startParticleColor = Color.yellow;
                    collectibleAudio = AudioEvent.CollectXP;
                    break;
                default:
                    targetUIObjectName = "CatInventoryButton";
                    startParticleColor = Color.magenta;
                    collectibleAudio = AudioEvent.NONE;
                    break;
            }
           
            
            // GameObject.Find only finds active objects, so the named UI object must be active in
            // the scene for .transform to be read.
            var targetUIPosition = GameObject.Find(targetUIObjectName).transform;
            // The shown amount applies the event modifier and rounds up, the same way as Collect:
            // 10 × 1.25 = 12.5 shows 13.
            long finalHearts = Mathf.CeilToInt(_collectibleBehaviour.CollectibleInstance.CurrencyAmount * _igEventManager.GetModifierForCurrency(_collectibleBehaviour.CollectibleInstance.Currency));
            _collectibleBehaviour.SetAmountText(finalHearts.ToString());
            _collectibleBehaviour.SetParticleSystemColor(startParticleColor);
            Sequence collectionSeq = DOTween.Sequence();
            collectionSeq.OnStart(() =>
            {
                // Hacky placeholder effect to animate off the spawner
                _collectibleBehaviour.FireTapEffect();
                _audioManager.PlaySFX(collectibleAudio);
            });
            collectionSeq.AppendInterval(0.25f);
            collectionSeq.Append(_collectibleBehaviour.transform.DOBlendableMoveBy(new Vector3(0, 0.75f), 0.5f).SetEase(Ease.OutBack));
            collectionSeq.AppendCallback(() =>
            {
                Renderer renderer = _collectibleBehaviour.gameObject.GetComponentInChildren<SpriteRenderer>();
                renderer.sortingLayerName = "UIFrontEffects";
                if (_collectibleInstance.CurrencyAmount > 0)
                {
                    _collectibleBehaviour.SetAmountTextActive(true);
                }
            });
            collectionSeq.AppendInterval(1);
            collectionSeq.AppendCallback(() =>
            {
                _collectibleBehaviour.SetAmountTextActive(false);
            });
            // X eases OutCubic while Y eases InSine over the same 0.5 s, so the flight curves
            // instead of going straight.
            collectionSeq.Append(_collectibleBehaviour.transform.DOMoveX(targetUIPosition.position.x, 0.5f).SetEase(Ease.OutCubic));
            collectionSeq.Join(_collectibleBehaviour.transform.DOMoveY(targetUIPosition.position.y, 0.5f).SetEase(Ease.InSine));
            collectionSeq.Join(_collectibleBehaviour.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InCubic));
            collectionSeq.AppendCallback(() => //if there's no reward item play the top bar effect
            {
                if (_collectibleInstance.Reward == "")
                {
                    _currencyFeedbackManager.OnCurrencyFeedback.Invoke(_transactionReceipt);
                }

                GameObject.Destroy(behaviour.gameObject);
            });
        }
        
        /// <summary>
        /// The item object is destroyed at once and the customer note carries the collection
        /// visuals.
        /// </summary>
        private void DoHeartCollectionEffect(CollectibleBehaviour behaviour)
        {
            GameObject.Destroy(behaviour.gameObject);
            
            if (_panel != null)
            {
                _panel.DoCollectionAnimation(_collectibleInstance); 
            }

    
        }

        /// <summary>
        /// Removes exactly the three handlers that InitializeAI added.
        /// </summary>
        public override void Unsubscribe()
	    {
			_furnitureManager.OnFurnitureModeSet -= Behaviour.HandleFurnitureModeSet;
		    _snapshotModeUIController.OnShown -= Behaviour.HandleSnapshotModeEntered;
		    _snapshotModeUIController.OnHidden -= Behaviour.HandleSnapshotModeExited;
	    }
        
	    /// <summary>
	    /// Considers only Default-type tables within 6 units. It picks the nearest one, records its
	    /// ID, clears NoTable, copies its sorting, and rolls a random offset inside the table's
	    /// BottomLeft/TopRight bounds. Example: a table at (4, 2) with offsets 0.3 and -0.1 returns
	    /// (4.3, 1.9). With no table in range it returns a point 2.5 units below the item and
	    /// leaves the instance fields untouched. HandleFurnitureModeForCustomerNotes calls it only
	    /// for these side effects.
	    /// </summary>
	    Vector2 GetTargetCardTablePoint()
	    {
	        float maxDistanceFromTableToJustUseFloor = 6f;
		    List<FurnitureInstance> tablesInWorld = _worldManager.GetAllFurnitureInWorld().Where(i => (i.Data as FurnitureItemData).FurnitureType == FurnitureType.Default && (i.Data as FurnitureItemData).IsTable && Vector2.Distance(i.Behaviour.transform.position, _collectibleBehaviour.transform.position) < maxDistanceFromTableToJustUseFloor).ToList();
		    Vector2 offsetToApply = _collectibleBehaviour.transform.position;
            if (tablesInWorld.Count() > 0)
             {
                 FurnitureInstance table = FindClosestTable(tablesInWorld);
                 _collectibleInstance.TableToSitOnID = table.InstanceID;
                 _collectibleInstance.NoTable = false;
                 SetSortingOrderAndLayer(table);
                 FurnitureItemData tableData = (FurnitureItemData)table.Data;
                 offsetToApply = table.Behaviour.transform.position;
                 _collectibleInstance.offsetOnTableX = Random.Range(tableData.BottomLeftX, tableData.TopRightX);
                 _collectibleInstance.offsetOnTableY = Random.Range(tableData.BottomLeftY, tableData.TopRightY);
                 offsetToApply.x += _collectibleInstance.offsetOnTableX;
                 offsetToApply.y += _collectibleInstance.offsetOnTableY;
                 return offsetToApply;
             }
             else
             {
                 var yOffsetToUse = -2.5f;
                 offsetToApply.y += yOffsetToUse;
                 return offsetToApply;
             }
	    }

	    /// <summary>
	    /// Always clears FreshThisSession. A null table, or one without a Behaviour, only sets the
	    /// FloorObject layer and keeps the old order. Otherwise the icon takes the table renderer's
	    /// layer at one order above it, for example table order 7 gives 8, so it draws over the
	    /// table.
	    /// </summary>
	    public void SetSortingOrderAndLayer(FurnitureInstance tableToFollow = null)
	    {
		    _collectibleInstance.FreshThisSession = false;
	        if (tableToFollow == null)
	        {
		        _collectibleInstance.SortingLayer = "FloorObject";
		        (Behaviour as CollectibleBehaviour)._itemIcon.sortingLayerName = _collectibleInstance.SortingLayer;
	        }
	        else if (tableToFollow.Behaviour == null)
	        {
		        _collectibleInstance.SortingLayer = "FloorObject";
		        (Behaviour as CollectibleBehaviour)._itemIcon.sortingLayerName = _collectibleInstance.SortingLayer;
	        }
		    else
	        {
		        _collectibleInstance.SortingOrder = (tableToFollow.Behaviour.AI.Animator as FurnitureAnimator).Renderer.sortingOrder + 1;
		        (Behaviour as CollectibleBehaviour)._itemIcon.sortingOrder = _collectibleInstance.SortingOrder;
		        _collectibleInstance.SortingLayer = (tableToFollow.Behaviour.AI.Animator as FurnitureAnimator).Renderer.sortingLayerName;
		        (Behaviour as CollectibleBehaviour)._itemIcon.sortingLayerName = _collectibleInstance.SortingLayer;
		    }
	    }

        /// <summary>
        /// Acts only when furniture mode turns off, for non-auto-collect hearts that are not fresh
        /// this session. If the stored table is gone, it first tries to choose a new one, then
        /// reapplies layer and position.
        /// </summary>
        public void HandleFurnitureModeForCustomerNotes(bool furnitureModeSet)
        {
            if (!furnitureModeSet && _collectibleInstance.Currency == Currency.Hearts && !ShouldAutoCollect && !_collectibleInstance.FreshThisSession)
            {
                if (GetTableFromID() == null)
                {
                    GetTargetCardTablePoint();
                }

                SetSortingOrderAndLayer(GetTableFromID());
                SetPositionToTable();
            }
        }

	    /// <summary>
	    /// Linear search over all furniture on every call; returns null when the ID matches
	    /// nothing, for example after SetPositionToTable cleared it to "".
	    /// </summary>
	    private FurnitureInstance GetTableFromID()
	    {
		    return _worldManager.GetAllFurnitureInWorld().Where(i => i.InstanceID == _collectibleInstance.TableToSitOnID).FirstOrDefault();
	    }

	    /// <summary>
	    /// A missing table, or an offset of exactly 0 on either axis, counts as having no table.
	    /// The first such call sets NoTable, clears the table ID and moves the item 1 unit down;
	    /// later calls keep the position. Otherwise the item goes to the table position plus the
	    /// stored offsets.
	    /// </summary>
	    public void SetPositionToTable()
	    {
		    _collectibleInstance.FreshThisSession = false;
            Vector2 offsetToApply = Behaviour.transform.position;
     		if (GetTableFromID() == null || _collectibleInstance.offsetOnTableX == 0 || _collectibleInstance.offsetOnTableY == 0 || Behaviour == null)
            {
                if (!_collectibleInstance.NoTable)
                {
                    _collectibleInstance.NoTable = true;
                    _collectibleInstance.TableToSitOnID = "";
	                offsetToApply.y -= 1;
                }

            }
            else
            {
                offsetToApply = new Vector2(GetTableFromID().Behaviour.transform.position.x + _collectibleInstance.offsetOnTableX, GetTableFromID().Behaviour.transform.position.y + _collectibleInstance.offsetOnTableY);
            }
            Behaviour.transform.position = offsetToApply;
	    }

        /// <summary>
        /// Needs a non-empty list. The strict comparison keeps the earlier table when two are
        /// equally close.
        /// </summary>
        FurnitureInstance FindClosestTable(List<FurnitureInstance> allTables)
        {
            FurnitureInstance closestTable = allTables[0];

            foreach(FurnitureInstance table in allTables)
            {
                if(Vector2.Distance(_collectibleBehaviour.transform.position, table.Behaviour.transform.position) < Vector2.Distance(_collectibleBehaviour.transform.position, closestTable.Behaviour.transform.position))
                {
                    closestTable = table;
                } 
            }
            return closestTable;
        }

		public float BubbleXDistance = 0.5f;
    }
}
