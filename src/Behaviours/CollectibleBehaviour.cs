/*
 * Spawns, shows and collects a single tappable pickup in the world. Its nested Factory builds each
 * pickup in a fixed order: it creates the object, links it to its CollectibleInstance, registers
 * that instance with WorldManager, prepares the CollectibleAnimator and attaches a CollectibleAI,
 * all before Unity calls Start. Awake then finds the child renderers and text meshes by name, and
 * Start reads the AI to decide between tap-to-collect and auto-collect. A tap removes the instance
 * from the world and the guidance targets, hands the pickup to the AI's Collect and sends a
 * tracked event. The feedback methods are called from outside to drive the amount text, particles
 * and collect sound.
 */
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using System;
using System.Collections.Generic;

namespace CatCafe.Behaviours
{
    public class CollectibleBehaviour : BehaviourBase
    {
        /// <summary>
        /// Runtime data for this pickup, assigned by the factory and linked back with SetBehaviour;
        /// Kill and OnTapStart use it to unregister from the world.
        /// </summary>
        public CatCafe.Instances.CollectibleInstance CollectibleInstance;

        // Managers
        private CollectibleAI _collectibleAI;
        private HintsManager _hintManager;
        private ResourceManager _resourceManager;
        private StatisticsManager _statsManager;

        public Sprite CollectibleSprite;
        public SpriteRenderer _itemIcon;
        protected SpriteRenderer _itemIconFG;
        private TextMesh _amountText;
        private TextMesh _amountTextOnImage;
        private TextMesh _bonusText;
        ParticleSystem _tappedParticleSystem;
        private WorldManager _worldManager;
        private AudioManager _audioManager;
        private FurnitureManager _furnitureManager;
        /// <summary>
        /// Once true, UpdateContents stops replacing the sprite, so CreateCustomCollectible sets it
        /// only after applying its own icon.
        /// </summary>
        public bool IconLock;                       // Stops the icon being changed after being spawned, used for custom collectible icons

        public bool ShouldShowAmountText = true;
        /// <summary>
        /// Set by PutAmountTextOverImage; when true, SetAmountTextActive never shows the normal
        /// amount text.
        /// </summary>
        bool _showAmountTextOnImage = false;
        /// <summary>
        /// Written by the factory before Start, which passes it to the AI's InitializeAI;
        /// CreateFromSave sets it for reloaded pickups.
        /// </summary>
        bool _instantResourceLoad = false;

        [Inject]
        public void Initialise(WorldManager worldManager, HintsManager hintManager, ResourceManager resourceManager, AudioManager audioManager, StatisticsManager statsManager, FurnitureManager furnitureManager)
        {
            _worldManager = worldManager;
            _hintManager = hintManager;
            _resourceManager = resourceManager;
            _audioManager = audioManager;
            _statsManager = statsManager;
            _furnitureManager = furnitureManager;
        }

        protected override void Awake()
        {
            base.Awake();

            // Renderers are matched by exact GameObject name; any other child renderer is ignored,
            // and a later match with the same name overwrites an earlier one.
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                switch (spriteRenderer.name)
                {
                    case "CollectibleRenderer":
                        _itemIcon = spriteRenderer;
                        break;
                    case "CollectableFG":
                        _itemIconFG = spriteRenderer;
                        break;
                    default:
                        break;
                }
            }

            // The three text meshes are searched under the icon renderer, so the prefab must
            // contain a child named CollectibleRenderer or this line throws.
            Transform textObject = _itemIcon.transform;
            _amountText = textObject.SearchForNamedChild<TextMesh>("AmountText", false);
            _bonusText = textObject.SearchForNamedChild<TextMesh>("BonusText", false);
            _amountTextOnImage = textObject.SearchForNamedChild<TextMesh>("AmountTextOnImage", false);

            _tappedParticleSystem = GetComponentInChildren<ParticleSystem>();
        }

        #region Kill
        /// <summary>
        /// Unregisters the instance before destroying the GameObject so the world's collectible
        /// list does not keep a reference to a destroyed pickup.
        /// </summary>
        public void Kill()
        {
            _worldManager.RemoveCollectibleFromWorld(CollectibleInstance);
            Destroy(gameObject);
        }
        #endregion

        protected override void Start()
        {
            base.Start();
            // The amount text starts hidden; the on-image text shows only if
            // PutAmountTextOverImage ran before Start.
            _amountText.gameObject.SetActive(false);
            _amountTextOnImage.gameObject.SetActive(_showAmountTextOnImage);

            // AI is assigned by the factory during creation, which runs before Start, so the cast
            // finds the CollectibleAI that Setup configured.
            _collectibleAI = AI as CollectibleAI;
            _collectibleAI.InitializeAI(_instantResourceLoad);

            if (_itemIconFG != null)
            {
                _itemIconFG.enabled = false;
            }

            // Tap-to-collect pickups are registered with soft guidance so hints can point at them;
            // OnTapStart unregisters them again.
            if (_collectibleAI.ShouldAutoCollect == false)
            {
                _hintManager.SoftGuidance.SetTargetToGuideTowards(transform);

                // Heart pickups that must be tapped swap to the card sprites; the foreground
                // follows furniture mode but its GameObject is left inactive.
                if (CollectibleInstance.Currency == Currency.Hearts)
                {
                     // Change icon sprites to new ones
                    _itemIcon.sprite = _resourceManager.GetSpriteFromCurrency("Harvest_Card");
                    _itemIconFG.sprite = _resourceManager.GetSpriteFromCurrency("Harvest_CardFG");
                    _itemIconFG.enabled = !_furnitureManager.IsFurnitureModeActive();
                    _itemIconFG.sortingLayerName = "FrontEffects";
                    _itemIconFG.gameObject.SetActive(false);
                }
            }
            else
            {
                // Auto-collected pickups move their first child renderer onto the UIFrontEffects
                // layer instead.
                GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UIFrontEffects";
            }
        }

        #region OnTap
        public override void OnTapStart(PointerEventData data)
        {
            // Auto-collected pickups ignore taps; only the AI collects them.
            if (_collectibleAI.ShouldAutoCollect)
            {
                return;
            }

            // Coroutines are stopped and the instance is unregistered before Collect runs, so the
            // pickup leaves the world's list and the guidance targets as soon as it is tapped.
            StopAllCoroutines();
            _worldManager.RemoveCollectibleFromWorld(CollectibleInstance);

            _hintManager.SoftGuidance.RemoveTargetToGuideTowards(this.transform);

            _collectibleAI.Collect(this);

            // The event carries the currency name, for example "Hearts", as its only parameter.
            var parameters = new Dictionary<string, string> { { "Currency", CollectibleInstance.Currency.ToString() } };
            _statsManager.SendEvent(TrackedEvent.TapCollectable, parameters);
        }

        public void UpdateContents(Sprite sprite)
        {
            if (!IconLock)
            {
                CollectibleSprite = sprite;
                _itemIcon.sprite = sprite;
            }
        }

        public override void OnTapEnd(PointerEventData data)
        {
        }
        #endregion

        #region Feedback
        public void FireCreateFeedback()
        {
        }

        public void SetAmountTextActive(bool active)
        {
            // The amount text is always hidden first and shown only when ShouldShowAmountText is
            // true and on-image mode is off; for example, a call with true after
            // PutAmountTextOverImage leaves it hidden.
            _amountText.gameObject.SetActive(false);

            if (ShouldShowAmountText)
            {
                if (_showAmountTextOnImage)
                    return;

                _amountText.gameObject.SetActive(active);
            }
        }

        public void SetAmountText(string newText)
        {
            // Both meshes get the same text, so the value is current whichever display mode is
            // active.
            _amountText.text = newText;
            _amountTextOnImage.text = newText;
        }

        public void SetBonusText(string newText)
        {
            _bonusText.text = newText;
        }

        public void PutAmountTextOverImage()
        {
            _showAmountTextOnImage = true;
            _amountText.gameObject.SetActive(false);
            _amountTextOnImage.gameObject.SetActive(_showAmountTextOnImage);
        }

        public void SetAmountTextForBonusHearts()
        {
            PutAmountTextOverImage();
            // Centres the on-image text on its parent and turns it white for bonus heart pickups.
            _amountTextOnImage.gameObject.transform.localPosition = Vector3.zero;
            _amountTextOnImage.color = Color.white;
        }

        public void SetParticleSystemColor(Color c)
        {
            // MainModule is a struct view onto the particle system, so setting startColor through
            // this local copy changes the live system.
            ParticleSystem.MainModule main = _tappedParticleSystem.main;
            main.startColor = new ParticleSystem.MinMaxGradient(c);
        }

        public void FireTapEffect()
        {
            _tappedParticleSystem.Play();
        }

        public void FireCollectFeedback()
        {
            if (_itemIconFG != null)
            {
                _itemIconFG.enabled = false;
            }

            // Heart pickups keep their amount text visible while collected; every other currency
            // hides it.
            if (CollectibleInstance.Currency != Currency.Hearts)
            {
                _amountText.gameObject.SetActive(false);
            }

            // The collect sound is chosen by currency through ResourceManager.
            var soundEvent = _resourceManager.GetAudioEventFromCollectCurrency(CollectibleInstance.Currency);
            _audioManager.PlaySFX(soundEvent);
        }
        #endregion
        public override void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            // Furniture mode hides the pickup and disables its colliders so it cannot be tapped
            // while furniture is edited; the AI is told as well for its customer-note handling.
            SetCollidersActive(!furnitureModeSet);
            SetRenderersActive(!furnitureModeSet);
            _collectibleAI.HandleFurnitureModeForCustomerNotes(furnitureModeSet);
        }

        public override void HandleSnapshotModeEntered(object sender, EventArgs e)
        {
            SetRenderersActive(false);
        }

        public override void HandleSnapshotModeExited(object sender, EventArgs e)
        {
            SetRenderersActive(true);
        }

        # region Collider and Render
        public override void SetCollidersActive(bool active)
        {
            // Covers every Collider2D in the hierarchy, including this object's own.
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                c.enabled = active;
            }
        }
        # endregion
        /// <summary>
        /// Builds pickups through Zenject and wires their instance, animator and AI; every public
        /// creation path except CreateGhost ends in the three-argument Create.
        /// </summary>
        public class Factory : Zenject.Factory<CollectibleBehaviour>
        {
            private WorldManager _worldManager;
            private ResourceManager _resourceManager;
            private CollectibleManager _collectibleManager;
            private WorldBounds _worldBounds;
            private CollectibleAI.Factory _collectableAIFactory;
            private GhostCollectibleBehaviour.GhostFactory _ghostFactory;

            [Inject]
            private void Initialise(WorldManager worldManager, CollectibleAI.Factory collectableAIFactory, GhostCollectibleBehaviour.GhostFactory ghostFactory)
            {
                _worldManager = worldManager;
                _collectableAIFactory = collectableAIFactory;
                _ghostFactory = ghostFactory;
            }

            public CollectibleBehaviour Create(CollectibleInstance collectibleInstance, bool autoCollect, bool instant = false)
            {
                // The flag is set straight after instantiation so it is in place when Start reads
                // it.
                CollectibleBehaviour collectibleBehaviour = base.Create();
                collectibleBehaviour._instantResourceLoad = instant;
                collectibleInstance.SetBehaviour(collectibleBehaviour);
                collectibleBehaviour.CollectibleInstance = collectibleInstance;

                // Registering here means the world tracks the instance from creation until Kill or
                // a tap removes it.
                _worldManager.AddCollectibleToWorld(collectibleInstance);

                CollectibleAnimator collectibleAnimator = collectibleBehaviour.GetComponentInChildren<CollectibleAnimator>();
                collectibleAnimator.SetupAnimator();
                // Animator ticks are turned off right after setup; the AI, which receives the
                // animator, controls it from then on.
                collectibleAnimator.DisableAnimatorTicks();

                CollectibleAI collectableAI = _collectableAIFactory.Create();
                collectableAI.Setup(autoCollect, collectibleBehaviour, collectibleAnimator);
                // AI is assigned here so that Start can cast it and call InitializeAI.
                collectibleBehaviour.AI = collectableAI;

                return collectibleBehaviour;
            }

            public CollectibleBehaviour Create(
                Currency currency,
                long currencyAmount,
                bool autoCollect,
                List<CustomerComponentInstance> customerComponents,
                string catID,
                string customerName,
                TimeSpan _timeTaken,
                bool shouldDisplayBonusRibbon = false)
            {
                // Builds a customer-linked instance with the customer's components, cat ID, name,
                // time taken and bonus ribbon flag, then creates it with instant set to false.
                CollectibleInstance collectibleInstance = new CollectibleInstance(
                    currency,
                    currencyAmount,
                    customerComponents,
                    catID,
                    customerName,
                    _timeTaken,
                    shouldDisplayBonusRibbon);

                // Note: Unless you specifically want the animation to autoplay.
                // You should always call CreateWithoutAnimationPlaying after this method
                // and hook it up to some animation event.
                return Create(collectibleInstance, autoCollect);
            }

            public CollectibleBehaviour CreateReward(
                string reward,
                long currencyAmount,
                bool autoCollect,
                List<CustomerComponentInstance> customerComponents,
                string catID,
                string customerName,
                TimeSpan _timeTaken,
                bool shouldDisplayBonusRibbon = false)
            {
                // Same as the currency overload, except the instance is keyed by a reward string.
                CollectibleInstance collectibleInstance = new CollectibleInstance(reward,
                    currencyAmount,
                    customerComponents,
                    catID,
                    customerName,
                    _timeTaken,
                    shouldDisplayBonusRibbon);

                // Note: Unless you specifically want the animation to autoplay.
                // You should always call CreateWithoutAnimationPlaying after this method
                // and hook it up to some animation event.
                return Create(collectibleInstance, autoCollect);
            }

            public CollectibleBehaviour CreateReward(string reward, long currencyAmount, bool autoCollect, bool isFake)
            {
                CollectibleInstance collectibleInstance = new CollectibleInstance(reward, currencyAmount);
                return Create(collectibleInstance, autoCollect);
            }
            public CollectibleBehaviour CreateFromSave(CollectibleInstance collectibleInstance, bool autoCollect, bool instant = false)
            {
                CollectibleBehaviour collectibleBehaviour = Create(collectibleInstance, autoCollect, instant);
                (collectibleBehaviour.AI as CollectibleAI).CreatedFromSave = true;
                return collectibleBehaviour;
            }

            public CollectibleBehaviour Create(Currency currency, long currencyAmount, bool autoCollect)
            {
                return Create(currency, currencyAmount, autoCollect, false);
            }

            public CollectibleBehaviour Create(Currency currency, long currencyAmount, bool autoCollect, bool isFake)
            {
                CollectibleInstance collectibleInstance = new CollectibleInstance(currency, currencyAmount);
                return Create(collectibleInstance, autoCollect);
            }

            public GhostCollectibleBehaviour CreateGhost(Currency currency, long currencyAmount, bool autoCollect)
            {
                // Ghosts come from their own factory, are not added to the world, and are always
                // set up as not auto-collected.
                GhostCollectibleBehaviour ghostCollectibleBehaviour = _ghostFactory.Create();
                CollectibleInstance collectibleInstance = new CollectibleInstance(currency, currencyAmount);
                collectibleInstance.SetBehaviour(ghostCollectibleBehaviour);
                ghostCollectibleBehaviour.CollectibleInstance = collectibleInstance;

                CollectibleAnimator collectibleAnimator = ghostCollectibleBehaviour.GetComponentInChildren<CollectibleAnimator>();
                collectibleAnimator.SetupAnimator();
                collectibleAnimator.DisableAnimatorTicks();

                CollectibleAI collectableAI = _collectableAIFactory.Create();
                ghostCollectibleBehaviour.AI = collectableAI;
                collectableAI.Setup(false, ghostCollectibleBehaviour, collectibleAnimator);

                return ghostCollectibleBehaviour;
            }

            public CollectibleBehaviour CreateCustomCollectible(Sprite icon, Vector2 spawnLocation, int Quantity)
            {
                // Custom pickups are Hearts that auto-collect, so Start takes the auto-collect
                // branch and never swaps in the card sprites.
                CollectibleBehaviour collectibleBehaviour = Create(Currency.Hearts, Quantity, true);

                // The icon is applied before IconLock is set; after that, UpdateContents calls are
                // ignored.
                collectibleBehaviour.UpdateContents(icon);
                collectibleBehaviour.IconLock = true;
                collectibleBehaviour.transform.position = spawnLocation;

                return collectibleBehaviour;
            }
        }
    }
}
