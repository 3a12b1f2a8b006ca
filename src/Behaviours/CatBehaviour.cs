/*
 * Runs one cat in the café world, from being spawned for a CatInstance to being dragged onto
 * customers. The nested Factory builds the object, and SetInstance then links it to its instance,
 * sets up the animator and AI, and registers it for the game-start callback. Dragging starts in
 * PickUp, called from a scroll-view card. OnDrag then moves the cat with the pointer and tells
 * overlapped customers about it. OnEndDrag either starts a customer interaction or returns the cat
 * into bounds and may remove it. The trigger callbacks track whether the dragged cat is over the
 * scroll view, and Tick pins the cat to a customer bone while attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.AI;
using CatCafe.Data;
using CatCafe.Interfaces;
using CatCafe.UI.CustomScrollRect;
using Runaway.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.Animators;
using CatCafe.Localization;
using Spine.Unity;
using UnityEngine.EventSystems;
using Spine;
using Debug = UnityEngine.Debug;

namespace CatCafe.Behaviours
{
    public class CatBehaviour : BehaviourBase, IGameStartable
    {
        public CatNameRenderer CatNameRenderer;
        public RewardHeartsRenderer RewardHeartsRenderer;

        [HideInInspector]
        public bool IsInteractingWithCustomer { get; private set; }
        public bool IsDragging { get; protected set; }
        /// <summary>
        /// Written only by the trigger callbacks while dragging and read by OnEndDrag to decide
        /// whether a dropped cat leaves the world.
        /// </summary>
        private bool _overlappedWithScrollView;
        /// <summary>
        /// Card the cat was dragged out of, set by PickUp. PutCardBack reinserts it and
        /// OnTriggerExit2D removes it again.
        /// </summary>
        private UI.CustomScrollRect.CatCard _card;
        
        public class Factory : Factory<CatBehaviour>
        {
            [Inject] private CatManager _catManager;
            [Inject] private StartableManager _startableManager;
            
            /// <summary>
            /// The instance is bound before anything else. CatManager is told about the new cat
            /// only when the game has already started, so cats created during startup are not
            /// reported here.
            /// </summary>
            public CatBehaviour Create(CatInstance catInstance)
            {
                var catBehaviour = base.Create();
                catBehaviour.SetInstance(catInstance);
                if (_startableManager.IsGameStarted())
                {
                    _catManager.OnNewCatEnteredWorld(catInstance);
                }
                return catBehaviour;
            }
        }
        protected WorldBounds _worldBounds;
        private WorldManager _worldManager;
        private HintsManager _hintsManager;
        private AudioManager _audioManager;
        protected DataManager _dataManager;
        private LocalizationManager _localizationManager;
        private ItemSelectionScrollViewManager _scrollViewManager;
        private MinigameManager _minigameManager;
        private CatAI.Factory _catAiFactory;
        private FurnitureManager _furnitureManager;

        /// <summary>
        /// While true, Tick moves the cat every tick so that its body bone sits on _targetBone.
        /// LockBoneAttachment and UnlockBoneAttachment toggle it.
        /// </summary>
        public bool IsAttachedToCustomerBone;
        private CustomerBehaviour _targetCustomer;
        private CustomerInstance _lastCustomerOverlapped;
        private Bone _targetBone;
        private Bone _catBodyBone;
        private DebugCross _boneDebug;
        
        /// <summary>
        /// Sorting layer names swapped by PickUp (dragging) and OnEndDrag (default) so a dragged
        /// cat draws above the scene.
        /// </summary>
        public static string DraggingLayerName = "Dragging";
        public static string DefaultLayerName = "Default";
        
        public float SwingDamping = 0.1f;
        public float maxSwingRotation = 30;
        
        private List<MeshRenderer> _spineRenderers;

        protected CatAnimator _animator;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Meow call always plays.
        /// </summary>
        private DateTime _lastMeowTime;
        private TimeSpan _meowCooldown = TimeSpan.FromSeconds(1);
        
        [Inject]
        public void Initialise(WorldBounds worldBounds, HintsManager hintsManager, WorldManager worldManager, AudioManager audioManager, DataManager dataManager, StartableManager startableManager, LocalizationManager localizationManager, CatAI.Factory catAiFactory, ItemSelectionScrollViewManager scrollViewManager, MinigameManager minigameManager, FurnitureManager furnitureManager)
        {
            _worldBounds = worldBounds;
            _hintsManager = hintsManager;
            _worldManager = worldManager;
            _audioManager = audioManager;
            _dataManager = dataManager;
            _localizationManager = localizationManager;
            _startableManager = startableManager;
            _scrollViewManager = scrollViewManager;
            _minigameManager = minigameManager;
            _furnitureManager = furnitureManager;
            _catAiFactory = catAiFactory;
            
            // Sets the Run entry to 2.1 (3 × 0.7).
            MovementTypesToSpeeds[MovementType.Run] = 3 * 0.7f;

            // Only meshes whose GameObjects carry these four names are collected. Any other child
            // MeshRenderer is left alone by SetRenderersActive.
            _spineRenderers = new List<MeshRenderer>();
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                string name = renderer.gameObject.name;
                if (name == "Spine GameObject (Cat)" || name == "0" || name == "1" || name == "2")
                {
                    _spineRenderers.Add(renderer);
                }
            }
            NavigationAgent = GetComponent<Navigation.NavigationAgent>();
            var skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
            // Null if the skeleton has no bone named "Body". Tick and GetBodyBone rely on this
            // bone.
            _catBodyBone = skeletonAnimation.Skeleton.Bones.FirstOrDefault(i => i.Data.Name == "Body");
            GenerateShadow();
            RewardHeartsRenderer =
                transform.SearchForNamedChild<RewardHeartsRenderer>("HeartRewards");
        }

        public virtual void SetInstance(CatInstance catInstance)
        {
            // Cat data is fetched by the instance's item ID. Its first trait (Traits[0]) picks the
            // personality animation set, which is null when no entry matches.
            var catData = _dataManager.CatsDB.GetByID(catInstance.ItemID);
            
            ItemInstance = catInstance;
            // Links instance and behaviour both ways, so code holding either can reach the other.
            catInstance.SetBehaviour(this);
           
            CatNameRenderer = transform.SearchForNamedChild<CatNameRenderer>("CatNameRenderer");
            CatNameRenderer.SetText(_localizationManager.GetString(catData.Name));
            
            var catResourceTag = catData.ResourceTag;
            
            _animator = transform.SearchForNamedChild<CatAnimator>("CatRenderer");
            _animator.SetupAnimator(catResourceTag);
            var personalityData = _dataManager.PersonalityAnimationsDB.Items
                .Where(i => i.Trait == catData.Traits[0]).FirstOrDefault();
            
            _animator.SetPersonalityAnimations(personalityData);
            _animator.ItemInstance = catInstance;
            
            if (catInstance.IsExcessCat)
            {
                AI = _catAiFactory.Create() as CatAI;
                (AI as CatAI).Behaviour = this;
                (AI as CatAI).Animator = _animator;
                (AI as CatAI).Setup();
            }
            else
            {
                AI = _catAiFactory.Create() as CatAI;
                (AI as CatAI).Behaviour = this;
                (AI as CatAI).Animator = _animator;
                (AI as CatAI).Setup();
            }
            
            // The AI is created and set up before registration, so GameStarted can rely on it and
            // on the name renderer.
            _startableManager.RegisterForStartup(this);
        }

        /// <summary>
        /// On a save with zero interactions and zero completed minigames, the Brush minigame is
        /// started with this cat.
        /// </summary>
        public void GameStarted()
        {
            CatNameRenderer.SetWidgetActive(false);
            RefreshNavigationStatusForCat();
            
            if (_worldManager.GetTotalInteractionCount() == 0 && _worldManager.GetNumMinigamesCompleted() == 0)
            {
                _minigameManager.StartMinigame(ItemInstance as CatInstance, MinigameType.Brush);
            }
        }

        /// <summary>
        /// Example: if the customer's bone maps to world (5, 3), the cat's body bone maps to (2,
        /// 1.5) and the cat is at (2, 1), the offset is (0, -0.5). The cat moves to (5, 2.5), which
        /// puts its body bone on the customer's bone.
        /// </summary>
        public override void Tick()
        {
            base.Tick();
            if (IsAttachedToCustomerBone)
            {
                Vector3 headPos = _targetCustomer.transform.TransformPoint(new Vector2(_targetBone.WorldX, _targetBone.WorldY));

                var bodyPos = transform.TransformPoint(new Vector2(_catBodyBone.WorldX, _catBodyBone.WorldY));
                var offsetFromBody = transform.position - bodyPos;
                
                transform.position = headPos + offsetFromBody;
            }
        }
        
        public override void OnTapStart(PointerEventData data)
        {
            (AI as CatAI).HandleBehaviourTap();
        }

        /// <summary>
        /// Only a cat picked up through PickUp follows the pointer. Any other drag on a cat is
        /// passed on to pan the camera.
        /// </summary>
        public override void OnDrag(PointerEventData data)
        {   
            if (IsDragging)
            {
                SetShadowVisible(false);
                
                // The depth from ScreenToWorldPoint is dropped by going through Vector2.
                var newPos = MainCamera.ScreenToWorldPoint(data.position);
                JumpToPoint(new Vector2(newPos.x, newPos.y));

                var customerInstanceOverlapped = GetOverlappedCustomer();
                if (customerInstanceOverlapped != null)
                {
                    _lastCustomerOverlapped = customerInstanceOverlapped;
                    // Only a customer that is the scroll view's target gets the overlap message.
                    // Another overlapped customer is told the cat left.
                    if ((customerInstanceOverlapped.Behaviour.AI as CustomerAI).IsScrollViewTarget())
                    {
                        (customerInstanceOverlapped.Behaviour.AI as CustomerAI).DraggingCatOverlappedCustomer(ItemInstance as CatInstance);
                    }
                    else
                    {
                        (_lastCustomerOverlapped.Behaviour.AI as CustomerAI).DraggingCatLeftCustomer();
                    }
                }
                else if (_lastCustomerOverlapped != null)
                {
                    // The remembered customer may have lost its behaviour since the last drag
                    // event, so it is checked before it is told the cat left. The reference is
                    // then cleared so that this message is sent only once.
                    if (_lastCustomerOverlapped.Behaviour != null)
                    {
                        (_lastCustomerOverlapped.Behaviour.AI as CustomerAI).DraggingCatLeftCustomer();
                    }
                    _lastCustomerOverlapped = null;
                }
            }
            else
            {
                SwitchInputToCameraPanner(data);
            }
        }

        /// <summary>
        /// Display, minigame and drag state are restored first. A drop onto an eligible customer
        /// starts the interaction and returns early, which skips the bounds clamp, card return,
        /// drag hint and removal. Any other drop clamps the cat into the world, returns the card
        /// and removes the cat if it ended over the scroll view.
        /// </summary>
        public override void OnEndDrag(PointerEventData data)
        {
            SetShadowVisible(true);
            AI.SetMinigamesEnabled(true);

            var animator = (AI.Animator as CatAnimator);
            animator.ShouldUpdateRendererSortingOrder = true;
            animator.SetSortingLayer(DefaultLayerName);
            
            _lastCustomerOverlapped = null;
            // Once this is false, the trigger callbacks stop updating _overlappedWithScrollView,
            // so the value checked below is the one from the last drag frame.
            IsDragging = false;

            var customerInstanceOverlapped = GetOverlappedCustomer();
            if (customerInstanceOverlapped != null)
            {
                var customerAI = customerInstanceOverlapped.Behaviour.AI as CustomerAI;
                customerAI.DraggingCatLeftCustomer();
                if (customerAI.CanStartCatInteraction(ItemInstance as CatInstance))
                {
                    customerAI.StartCatInteraction(ItemInstance as CatInstance);
                    return;
                }
            }
            else
            {
                // With no customer under the cat, the scroll view's current target customer is
                // told the cat left its boundaries.
                var targetCustomer = _scrollViewManager.GetTargetCustomer();
                if (targetCustomer != null)
                {
                    (targetCustomer.AI as CustomerAI).DraggingCatLeftBoundaries();
                }
            }

            if (!_worldBounds.IsPointInBounds(transform.position))
            {
                transform.position = _worldBounds.GetClosestInBoundsPoint(transform.position);
            }
            
            PutCardBack();
            
            // The drag hint is offered only while no interaction has happened yet.
            if (_worldManager.GetTotalInteractionCount() == 0)
            {
                _hintsManager.DragHint.TryShow();
            }
            
            if (_overlappedWithScrollView)
            {
                RemoveFromWorld();
            }
        }
        
        /// <summary>
        /// Uses a circle of this cat's CircleCollider2D radius around its position. It returns the
        /// first "Customer"-tagged hit that is selected and has no InteractionInstance, so the
        /// physics result order decides between several. It returns null when none qualifies.
        /// </summary>
        public CustomerInstance GetOverlappedCustomer()
        {
            var collidersInRange = Physics2D.OverlapCircleAll(transform.position, GetComponent<CircleCollider2D>().radius);
            foreach (var c in collidersInRange)
            {
                if (c.CompareTag("Customer"))
                {
                    var customerBehaviour = c.GetComponent<CustomerBehaviour>();
                    var interactableInstance = (customerBehaviour.AI as CustomerAI).InteractionInstance;
                    if (interactableInstance == null && customerBehaviour.IsSelected)
                    {
                        return customerBehaviour.ItemInstance as CustomerInstance;
                    }
                }
            }

            return null;
        }

        public void Meow()
        {
            // Calls made within one second of the last played meow are dropped, not queued.
            if (DateTime.Now > _lastMeowTime + _meowCooldown)
            {
                _audioManager.PlaySFX(AudioEvent.CatNoise);
                _lastMeowTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Colliders are switched off during an interaction, so the cat cannot be tapped or dragged
        /// then.
        /// </summary>
        public void StartInteraction()
        {
            IsInteractingWithCustomer = true;
            SetCollidersActive(false);
            SetShadowVisible(false);
        }

        public void EndInteraction()
        {
            PutCardBack();
            IsInteractingWithCustomer = false;
            SetCollidersActive(true);
            // The shadow comes back only outside furniture mode, matching HandleFurnitureModeSet.
            SetShadowVisible(!_furnitureManager.IsFurnitureModeActive());
        }

        private void PutCardBack()
        {
            // Unity's object test, so a destroyed card counts as absent.
            if (_card)
            {
                _card.InsertCard();
            }
        }
        
        /// <summary>
        /// Only the GameObject is destroyed. The instance stays, marked as not in the world.
        /// </summary>
        public void RemoveFromWorld()
        {
            ItemInstance.IsInWorld = false;
            Destroy(gameObject);
        }

        public void JumpToPoint(Vector2 point)
        {
            transform.position = point;
        }

        /// <summary>
        /// Sorting-order updates are frozen and the dragging layer is used, and the AI is fully
        /// interrupted with minigames off until OnEndDrag turns them on again. Setting pointerDrag
        /// sends the rest of this drag's events to the cat rather than to the card.
        /// </summary>
        public void PickUp(PointerEventData data, CatCard card)
        {
            IsDragging = true;
            var animator = (AI.Animator as CatAnimator);
            animator.ShouldUpdateRendererSortingOrder = false;
            animator.SetSortingLayer(DraggingLayerName);
            var ai = AI as CatAI;
            ai.FullInterrupt();
            ai.SetMinigamesEnabled(false);
            _card = card;
            var newPos = MainCamera.ScreenToWorldPoint(data.position);
            JumpToPoint(new Vector2(newPos.x, newPos.y));
            data.pointerDrag = gameObject;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!IsDragging) return;
            
            if (collision.CompareTag("ScrollRect"))
            {
                _overlappedWithScrollView = true;
                if (_card)
                {
                    PutCardBack();
                }
            }
        }
        
        /// <summary>
        /// Repeats the Enter handling for every physics step the overlap lasts.
        /// </summary>
        private void OnTriggerStay2D(Collider2D collision)
        {
            if (!IsDragging) return;
            
            if (collision.CompareTag("ScrollRect"))
            {
                _overlappedWithScrollView = true;
                if (_card)
                {
                    PutCardBack();
                }
            }
        }
        
        /// <summary>
        /// Leaving the scroll view while dragging clears the flag and takes the card out again,
        /// undoing what Enter/Stay did.
        /// </summary>
        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!IsDragging) return;
            
            if (collision.CompareTag("ScrollRect"))
            {
                _overlappedWithScrollView = false;
                if (_card)
                {
                    _card.RemoveCard();
                }
            }
        }

        /// <summary>
        /// The customer needs a DebugCross child, because Lock and Unlock write its colour.
        /// Attaching locks immediately.
        /// </summary>
        public void AttachToCustomerBone(CustomerBehaviour customer, Bone targetBone)
        {
            _targetCustomer = customer;
            _targetBone = targetBone;
            _boneDebug = customer.GetComponentInChildren<DebugCross>();
            LockBoneAttachment();
        }

        /// <summary>
        /// Only stops Tick from following the bone. The target customer and bone are kept, so
        /// LockBoneAttachment can resume without attaching again.
        /// </summary>
        public void UnlockBoneAttachment()
        {
            _boneDebug.Color = Color.red;
            IsAttachedToCustomerBone = false;
        }

        public void LockBoneAttachment()
        {
            _boneDebug.Color = Color.green;
            IsAttachedToCustomerBone = true;
        }

        public Bone GetBodyBone()
        {
            return _catBodyBone;
        }

        public override void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            SetRenderersActive(!furnitureModeSet);
            SetCollidersActive(!furnitureModeSet);
            
            // The shadow is toggled only if one exists.
            if (_shadow != null)
            {
                SetShadowVisible(!furnitureModeSet);
            }
        }

        public override void SetRenderersActive(bool active)
        {
            // Null entries are skipped, so renderers destroyed after Initialise are passed over.
            if (_spineRenderers != null)
            {
                foreach (var renderer in _spineRenderers)
                {
                    if (renderer != null)
                    {
                        renderer.enabled = active;
                    }
                }
            }
        }

        public void RefreshNavigationStatusForCat()
        {
            RefreshNavigation();
        }
    }
}
