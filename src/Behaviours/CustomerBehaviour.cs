/*
 * Runs one customer in the café world. The nested Factory assembles a new customer: it links the
 * instance, picks a VIP or empty thought bubble, sets up the animator and AI, hooks the bubble to
 * furniture-mode changes and registers for startup. Initialise resolves the named child widgets
 * and the spine meshes it toggles. SetupBehaviourWithInstance rebinds an existing object to
 * another instance with a fresh AI and position. RefreshWidgetStatus then rebuilds the name and
 * level widgets from the instance, and OnDestroy tears down the animator and AI and frees memory.
 */
using System.Collections.Generic;
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.UI;
using Runaway.Extensions;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Random = UnityEngine.Random;

namespace CatCafe.Behaviours
{
    public class CustomerBehaviour : BehaviourBase, IGameStartable
    {   
        public class Factory : Factory<CustomerBehaviour>
        {
            private DataManager _dataManager;
            private PartLookupManager _partLookupManager;
            private WorldManager _worldManager;
            private FurnitureManager _furnitureManager;
            private CustomerNameManager _customerNameManager;
            private ThoughtBubbleManager _thoughtBubbleManager;
            private CustomerManager _customerManager;
            private CustomerAI.Factory _customerAIFactory;
            private StartableManager _startableManager;
            private ResourceManager _resourceManager;

            [Inject]
            public void Initialise(DataManager dataManager, PartLookupManager partLookupManager, WorldManager worldManager, FurnitureManager furnitureManager, CustomerNameManager customerNameManager, ThoughtBubbleManager thoughtBubbleManager, CustomerManager customerManager, CustomerAI.Factory customerAIFactory, StartableManager startableManager, ResourceManager resourceManager)
            {
                _dataManager = dataManager;
                _partLookupManager = partLookupManager;
                _worldManager = worldManager;
                _furnitureManager = furnitureManager;
                _customerNameManager = customerNameManager;
                _thoughtBubbleManager = thoughtBubbleManager;
                _customerManager = customerManager;
                _customerAIFactory = customerAIFactory;
                _startableManager = startableManager;
                _resourceManager = resourceManager;
            }

            /// <summary>
            /// The instance is linked before the VIP check and bubble creation. The animator gets
            /// its managers before the instance is applied, and `instant` is passed through to that
            /// apply step.
            /// </summary>
            public CustomerBehaviour Create(CustomerInstance customerInstance, bool instant)
            {
                var customerBehaviour = base.Create();
                customerInstance.SetBehaviour(customerBehaviour);

                ThoughtBubbleBase thoughtBubble;
                if (_customerManager.VIPCustomerShouldAppearAsVIP(customerInstance))
                {
                    thoughtBubble = _thoughtBubbleManager.CreateVIPThoughtBubble(customerBehaviour);
                }
                else
                {
                    thoughtBubble = _thoughtBubbleManager.CreateEmptyThoughtBubble(customerBehaviour);
                }
                // Fixed offsets for placing the bubble and anchoring it to the bone. The bubble
                // starts unfocused.
                thoughtBubble.BubbleOffset = new Vector2(0.3f, 2.85f);
                thoughtBubble.BoneOffset = new Vector2(0.3f, 1.35f);
                thoughtBubble.SetFocus(false);
                customerBehaviour.ThoughtBubble = thoughtBubble;
                
                var existingCustomerAnimator = customerBehaviour.transform.SearchForNamedChild<CustomerAnimator>("CustomerRenderer");
                existingCustomerAnimator.SetupAnimator();
                existingCustomerAnimator.SetupManagers(_dataManager, _partLookupManager, _worldManager, _customerNameManager, _customerManager, _resourceManager);
                existingCustomerAnimator.ApplyCustomerInstanceToAnimator(customerInstance, instant);

                // AI is assigned on the behaviour before Setup runs, with this animator.
                var customerAI = _customerAIFactory.Create();
                customerBehaviour.AI = customerAI;
                customerAI.Setup(customerBehaviour, existingCustomerAnimator);
                var effect = customerBehaviour.transform.SearchForNamedChild<TraitMatchEffect>("Spine GameObject (Effect)");
                customerBehaviour.TraitMatchEffect = effect;
                effect.SetupAnimator();
                   
                // The bubble reacts to furniture-mode toggles directly through the manager's
                // event.
                _furnitureManager.OnFurnitureModeSet += customerBehaviour.ThoughtBubble.HandleFurnitureModeSet;
                customerBehaviour.NavigationAgent = customerBehaviour.GetComponent<Navigation.NavigationAgent>();
                customerBehaviour.BioButton.SetCustomerInstance(customerInstance);
                
                _startableManager.RegisterForStartup(customerBehaviour);
                
                return customerBehaviour;
            }
        }
        
        public TraitMatchEffect TraitMatchEffect;
        public CustomerTimer CustomerTimer;
        
        public CustomerNameRenderer NameTag;
        public SpriteRenderer ValidMatchIcon;
        public CustomerBioButton BioButton;
        public ThoughtBubbleBase ThoughtBubble;
        public LevelRenderer LevelRenderer;
        public GameObject Spotlight;
        
        private FurnitureManager _furnitureManager;
        private HintsManager _hintManager;
        private CustomerManager _customerManager;
        private CustomerAI.Factory _customerAIFactory;
        
        public bool PartsAreSetUp;
        private List<MeshRenderer> _spineRenderers;

        public CircleCollider2D InteractionCollider;

        /// <summary>
        /// Widgets are found by child name or path ("NameRenderer/InfoIcon"), so the prefab must
        /// keep these names.
        /// </summary>
        [Inject]
        public void Initialise(FurnitureManager furnitureManager, HintsManager hintManager, CustomerManager customerManager, CustomerAI.Factory customerAIFactory)
        {
            _furnitureManager = furnitureManager;
            _hintManager = hintManager;
            _customerManager = customerManager;
            _customerAIFactory = customerAIFactory;
            LevelRenderer = transform.SearchForNamedChild<LevelRenderer>("LevelRenderer");
            NameTag = transform.SearchForNamedChild<CustomerNameRenderer>("NameRenderer");
            Spotlight = transform.SearchForNamedChild("CustomerSpotlight").gameObject;
            _spineRenderers = new List<MeshRenderer>();

            // Only these four named meshes are toggled by the renderer methods, which also decide
            // the customer's visibility.
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                string name = renderer.gameObject.name;
                if (name == "Base" ||
                    name == "L_Arm" ||
                    name == "R_Arm" ||
                    name == "Back")
                {
                    _spineRenderers.Add(renderer);
                }
            }

            InteractionCollider = transform.SearchForNamedChild<CircleCollider2D>("InteractionRadius");
            CustomerTimer = transform.SearchForNamedChild<CustomerTimer>("InteractionTimer");
            BioButton = transform.SearchForNamedChild<CustomerBioButton>("NameRenderer/InfoIcon");
            GenerateShadow();
        }
        
        /// <summary>
        /// Required by IGameStartable, but a customer does nothing at game start.
        /// </summary>
        public void GameStarted()
        {
        }

        public override void OnTapStart(PointerEventData data)
        {
            (AI as CustomerAI).HandleBehaviourTap();
        }

        /// <summary>
        /// Customers are never dragged, so every drag pans the camera.
        /// </summary>
        public override void OnDrag(PointerEventData data)
        {
            SwitchInputToCameraPanner(data);
        }

        public void StartInteraction()
        {
            SetDisplayLevelRenderer(false);
        }

        public void SetGlowActive(bool active)
        {
            Spotlight.SetActive(active);
        }

        public void SetDisplayLevelRenderer(bool show)
        {
            if (show)
            {
                LevelRenderer.TryShow();
            }
            else
            {
                LevelRenderer.Hide();
            }
        }

        /// <summary>
        /// Toggles the meshes only. SetRenderersActive also toggles the shadow.
        /// </summary>
        public void SetSpineRenderersActive(bool active)
        {
            foreach (var renderer in _spineRenderers)
            {
                renderer.enabled = active;
            }
        }

        /// <summary>
        /// A single tap hint from HintsManager is reparented under this customer and placed 0.2
        /// below its origin. Showing it on another customer moves it there, and ResetParent gives
        /// it back.
        /// </summary>
        public void SetTapHintTextActive(bool active)
        {
            if (active)
            {
                _hintManager.TapHint.transform.SetParent(transform);
                var pos = new Vector2(0, -0.2f);
                _hintManager.TapHint.transform.localPosition = pos;
                _hintManager.TapHint.TryShow();
            }
            else
            {
                _hintManager.TapHint.ResetParent();
                _hintManager.TapHint.Hide();
            }
        }

        public void SetInteractionTime(System.DateTime expiryTime)
        {
            // The timer component is enabled before it receives the expiry time.
            CustomerTimer.enabled = true;
            CustomerTimer.SetInteractionTime(expiryTime);
        }

        public override void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            SetRenderersActive(!furnitureModeSet);
            SetCollidersActive(!furnitureModeSet);
            
            // The shared tap hint follows the furniture-mode change as well.
            _hintManager.TapHint.HandleFurnitureModeSet(furnitureModeSet);
        }

        public override void SetRenderersActive(bool active)
        {
            foreach (var renderer in _spineRenderers)
            {
                renderer.enabled = active;
            }
            // The shadow always follows the mesh visibility.
            SetShadowVisible(active);
        }

        public override void SetCollidersActive(bool active)
        {
            base.SetCollidersActive(active);
        }

        public void RefreshNavigationStatusForCustomer()
        {
            RefreshNavigation();
        }

        /// <summary>
        /// After the animator and AI are cleaned up, unused assets are unloaded, the
        /// AttachmentTools atlas cache is cleared and a garbage collection is forced. This happens
        /// every time a customer is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            (AI.Animator as CustomerAnimator).Cleanup();
            AI.Unsubscribe();
            
            Resources.UnloadUnusedAssets();
            AtlasUtilities.ClearCache();
            System.GC.Collect();
        }

        /// <summary>
        /// Does nothing until the instance's random data has been generated. The level widget is
        /// disabled for VIP instances, the level renderer and name tag start hidden, meshes follow
        /// furniture mode and the interaction collider is switched off.
        /// </summary>
        public void RefreshWidgetStatus()
        {
            CustomerInstance customerInstance = ItemInstance as CustomerInstance;
            if (!customerInstance.HasRandomInstanceGenerated) return;
            
            RandomCustomerInstance randomCustomer = customerInstance.RandomCustomerInstance;
            LevelRenderer.SetLevel(customerInstance.DesiredLevel);
            if (customerInstance.IsVIPInstance)
            {
                LevelRenderer.SetWidgetDisabled(true);
            }
            NameTag.SetToVIPTag(_customerManager.VIPCustomerShouldAppearAsVIP(ItemInstance as CustomerInstance));
            SetDisplayLevelRenderer(false);
            string name = _customerManager.GetCustomerName(ItemInstance as CustomerInstance);
            NameTag.SetText(name);
            NameTag.SetWidgetActive(false);
            
            SetRenderersActive(!_furnitureManager.IsFurnitureModeActive());
            InteractionCollider.enabled = false;
        }

        /// <summary>
        /// Reuses this object for another instance. A new AI is created on each call, the position
        /// is taken from the instance's saved X and Y, and `this` is returned for chaining.
        /// </summary>
        public CustomerBehaviour SetupBehaviourWithInstance(CustomerInstance customerInstance, bool instant = false)
        {
            var existingCustomerAnimator = GetComponentInChildren<CustomerAnimator>();
            ItemInstance = customerInstance;
            customerInstance.SetBehaviour(this);
            existingCustomerAnimator.ApplyCustomerInstanceToAnimator(customerInstance, instant);
            BioButton.SetCustomerInstance(customerInstance);

            var customerAI = _customerAIFactory.Create();
            AI = customerAI;
            customerAI.Setup(this, existingCustomerAnimator);

            transform.position = new Vector2(customerInstance.PositionX, customerInstance.PositionY);
            RefreshWidgetStatus();
            
            return this;
        }
    }
}
