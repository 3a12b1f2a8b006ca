/*
 * Furniture that cats can interact with: the nested factory picks an animator component by item
 * ID, initialises the behaviour with its FurnitureInstance, sets the animator up with the managers
 * and stores it. LoadResource rebuilds the sprite, hitbox, selection box and navigation state from
 * the item data. While the item is dragged, a still foreground sprite replaces the skeleton
 * animation, and any running cat interaction is stopped.
 */
using CatCafe.Animators;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CustomScrollRect;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.Behaviours
{
    public class InteractiveFurnitureBehaviour : FurnitureBehaviour
    {
        #region Public Fields

        public InteractiveFurnitureAnimatorBase InteractiveFurnitureAnimator;

        public BoxCollider2D PlayerInputCollider;

        #endregion


        #region Private Fields

        private ResourceManager _resourceManager;

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the base Awake with new instead of overriding it, so it calls base.Awake
        /// explicitly before finding the child named PlayerInteractCollider.
        /// </summary>
        private new void Awake()
        {
            base.Awake();
            PlayerInputCollider = transform.SearchForNamedChild<BoxCollider2D>("PlayerInteractCollider", false);
        }

        protected override void Start()
        {
            base.Start();
            SetShadowVisible(false);
        }

        /// <summary>
        /// Sprite first, then GenerateHitbox, which reads the renderer size, so the hitbox offset
        /// is computed from the newly set sprite; selection box and navigation follow.
        /// </summary>
        public override void LoadResource()
        {
            // ItemInstance.Data must be a FurnitureItemData here; any other type throws
            // InvalidCastException on this cast.
            var data = (FurnitureItemData) ItemInstance.Data;

            ((FurnitureAnimator) AI.Animator).SetFurnitureSprite(data);
            GenerateHitbox();
            ResizeSelectionBox();
            RefreshNavigationStatusForLoadedFurniture();
        }

        public override void GenerateHitbox()
        {
            var data = (FurnitureItemData) ItemInstance.Data;

            var rendererSize = AI.Animator.GetRendererSize();

            var hitbox = GetComponent<BoxCollider2D>();

            // Footprint in grid tiles; NavigationObstacle turns it into the collider size used
            // below.
            var tileX = data.GridSizeX;
            var tileY = data.GridSizeY;

            NavigationObstacle.SetupHitboxInfo(tileX, tileY);

            hitbox.size = NavigationObstacle.GetHitboxSize();

            var boxSize = hitbox.size;
            var gridSize = _navigationManager.GetCellSize();

            // Half heights of sprite and hitbox give the offset that lifts the sprite relative to
            // the hitbox.
            var spriteBaseHeight = rendererSize.y / 2;
            var hitboxBaseHeight = boxSize.y / 2;

            // Example: renderer height 4, hitbox height 1, cell size 1 gives y = 2 - 0.5 + 0.25 =
            // 1.75.
            _rendererOffset =
                new UnityEngine.Vector2(0, spriteBaseHeight - hitboxBaseHeight + gridSize / 4);
            AI.Animator.SetAnimatorOffset(_rendererOffset);
        }


        public override void PickUp(PointerEventData data, FurnitureCard card)
        {
            // After the base pickup, the still sprite is shown and LoadResource reruns so hitbox
            // and navigation match the held item.
            base.PickUp(data, card);
            SetDraggingSpriteEnabled(true);
            LoadResource();
        }

        public override void OnBeginDrag(PointerEventData data)
        {
            base.OnBeginDrag(data);
            // Only when the base call left the item picked up does it swap to the still sprite and
            // stop the cat interaction.
            if (PickedUp)
            {
                SetDraggingSpriteEnabled(true);
                InteractiveFurnitureAnimator.StopCatInteraction();
            }
        }

        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);
            // Always restores the skeleton animation at drag end, whether or not the drag picked
            // the item up.
            SetDraggingSpriteEnabled(false);
        }

        /// <summary>
        /// Keeps the foreground sprite and the skeleton GameObject mutually exclusive: true shows
        /// the still sprite and hides the skeleton, false does the reverse.
        /// </summary>
        private void SetDraggingSpriteEnabled(bool spriteEnabled)
        {
            InteractiveFurnitureAnimator.BasicFurnitureAnimator.ForegroundRenderer.enabled = spriteEnabled;
            InteractiveFurnitureAnimator.SkeletonAnimation.gameObject.SetActive(!spriteEnabled);
        }

        #endregion

        public class Factory : Factory<InteractiveFurnitureBehaviour>
        {
            /// <summary>
            /// Filled by Zenject through Initialize before Create runs, then passed to each
            /// animator's Setup.
            /// </summary>
            private ResourceManager _resourceManager;
            private FurnitureManager _furnitureManager;

            [Inject]
            void Initialize(ResourceManager resourceManager, FurnitureManager furnitureManager)
            {
                _resourceManager = resourceManager;
                _furnitureManager = furnitureManager;
            }
            
            /// <summary>
            /// Order: the animator component is added, the behaviour is initialised with the
            /// instance, the animator is set up, and only then is InteractiveFurnitureAnimator
            /// assigned, so it is unset until this method returns.
            /// </summary>
            public InteractiveFurnitureBehaviour Create(FurnitureInstance instance)
            {
                InteractiveFurnitureBehaviour behaviour = base.Create();
                InteractiveFurnitureAnimatorBase animator = CreateInteractiveFurnitureAnimator(behaviour, instance);
                behaviour.InitializeWithInstance(instance);
                animator.Setup(instance, _resourceManager, _furnitureManager);
                behaviour.InteractiveFurnitureAnimator = animator;

                return behaviour;
            }
            
            private InteractiveFurnitureAnimatorBase CreateInteractiveFurnitureAnimator(MonoBehaviour behaviour, FurnitureInstance instance)
            {
                // These four item IDs get dedicated animator subclasses; every other ID gets the
                // base InteractiveFurnitureAnimatorBase, so an item needing custom interaction
                // needs its own case here.
                switch (instance.ItemID)
                {
                    case "FURN_122":
                        return behaviour.gameObject.AddComponent<InteractiveTV>();
                    case "FURN_123":
                        return behaviour.gameObject.AddComponent<InteractiveBox>();
                    case "FURN_124":
                        return behaviour.gameObject.AddComponent<InteractiveButterfly>();
                    case "FURN_161":
                        return behaviour.gameObject.AddComponent<InteractiveBee>();
                    default:
                        return behaviour.gameObject.AddComponent<InteractiveFurnitureAnimatorBase>();
                }
            }
        }
    }
}
