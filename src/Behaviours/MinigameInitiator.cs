/*
 * Places a tappable marker that starts a minigame. Injection creates a hidden thought bubble with
 * an attention icon tied to this transform and subscribes to furniture mode changes.
 * Factory.Create attaches a new MinigameInitiatorInstance, stores the instance that caused the
 * marker and calls SetupMinigame. SetupMinigame picks paw-print cleaning for a cat, only tilts the
 * sprite for a customer, and otherwise turns the marker into a reward chest. Tapping creates the
 * minigame through MinigameManager, removes the soft guidance target and destroys both this object
 * and its thought bubble.
 */
using System.Collections;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.Behaviours
{
    public class MinigameInitiator : BehaviourBase
    {
        /// <summary>
        /// The cat, customer or other instance the minigame was spawned for; SetupMinigame chooses
        /// its branch from its runtime type, and null falls into the chest branch.
        /// </summary>
        public ItemInstance ReferenceInstance;
        ThoughtBubbleManager _thoughtBubbleManager;
        MinigameManager _minigameManager;
        FurnitureManager _furnitureManager;
        ResourceManager _resourceManager;
        HintsManager _hintManager;
        WorldManager _worldManager;
        TimeManager _timeManager;

        SpriteRenderer _spriteRenderer;

        public CleaningMGType CleaningMGType;

        public ThoughtBubble ThoughtBubble;

        public Vector2 ChestWorldPosition;

        public Sprite RewardBox;

        [Inject]
        private void Initialize(ThoughtBubbleManager thoughtBubbleManager, MinigameManager minigameManager, FurnitureManager furnitureManager,
         ResourceManager resourceManager, HintsManager hintManager, WorldManager worldManager, TimeManager timeManager)
        {
            _thoughtBubbleManager = thoughtBubbleManager;
            _minigameManager = minigameManager;
            _furnitureManager = furnitureManager;
            _resourceManager = resourceManager;
            _hintManager = hintManager;
            _worldManager = worldManager;
            _timeManager = timeManager;

            // The bubble is created hidden; it is positioned and shown one frame after Start.
            ThoughtBubble = _thoughtBubbleManager.CreateEmptyThoughtBubble(this);
            ThoughtBubble.Hide();
            ThoughtBubble.SetTarget(transform);
            ThoughtBubble.BubbleOffset = new Vector2(0.5f, 0.8f);

            ThoughtBubble.SetAttentionIcon(_resourceManager.GetSpriteFromEnum(IconSpriteType.Attention));

            _spriteRenderer = transform.SearchForNamedChild<SpriteRenderer>("MinigameInitiatorRenderer");

            // Removed again in OnDestroy.
            _furnitureManager.OnFurnitureModeSet += HandleFurnitureModeSet;
        }

        protected override void Start()
        {
            base.Start();

            StartCoroutine(WaitToShowThoughtBubble());
        }

        private IEnumerator WaitToShowThoughtBubble()
        {
            // Needed for timing reasons, don't remove!
            yield return 0;

            ThoughtBubble.JumpToPoint(transform.position);
            ThoughtBubble.TryShow();
        }

        public void SetupMinigame()
        {
            // Default tilt of -50 degrees; the coffee spill and chest cases reset it to zero
            // below.
            _spriteRenderer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -50));

            if(ReferenceInstance is CatInstance) // PawPrints
            {
                SetupMinigame(ReferenceInstance as CatInstance);
                // CleaningMGType is chosen inside the cat overload, so this check must come after
                // that call.
                if(CleaningMGType == CleaningMGType.CoffeeSpill)
                {
                    _spriteRenderer.transform.localRotation = Quaternion.Euler(Vector3.zero);
                }
            }
            else if(ReferenceInstance is CustomerInstance) // WetFloor
            {
                SetupMinigame(ReferenceInstance as CustomerInstance);
            }
            else
            {
                // Neither cat nor customer: the marker becomes a reward chest at
                // ChestWorldPosition, the current time is recorded with WorldManager, and the
                // minigame type is set to opening compartments.
                transform.position = ChestWorldPosition;
                _spriteRenderer.transform.localRotation = Quaternion.Euler(Vector3.zero);
                _spriteRenderer.sprite = RewardBox;
                _spriteRenderer.sortingLayerName = "Default";
                _spriteRenderer.sortingOrder = -905;
                _worldManager.SetLastVideoMinigemaPlayTime(_timeManager.GetTime());
                (ItemInstance as MinigameInitiatorInstance).MinigameType = MinigameType.OpenCompartments;
                _hintManager.SoftGuidance.SetTargetToGuideTowards(ItemInstance.Behaviour.transform);
            }
        }

        void SetupMinigame(CatInstance instance)
        {
            (ItemInstance as MinigameInitiatorInstance).MinigameType = MinigameType.CleanPawPrints;
            _hintManager.SoftGuidance.SetTargetToGuideTowards(ItemInstance.Behaviour.transform);

            // Random.value lies in [0, 1], so roughly one marker in four gets a coffee spill: 0.8
            // gives CoffeeSpill, 0.5 gives Paws.
            CleaningMGType = Random.value > 0.75f ? CleaningMGType.CoffeeSpill : CleaningMGType.Paws;

            switch(CleaningMGType)
            {
                case CleaningMGType.Paws:
                break;
                case CleaningMGType.CoffeeSpill:
                    _spriteRenderer.sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/EnvSpill");
                break;
            }
        }

        void SetupMinigame(CustomerInstance instance)
        {
        }

        public void Click()
        {
            _minigameManager.CreateMinigame(ItemInstance as MinigameInitiatorInstance);
            _hintManager.SoftGuidance.RemoveTargetToGuideTowards(ItemInstance.Behaviour.transform);
            Destroy(gameObject);
            // The thought bubble is a separate object, so it has to be destroyed on its own.
            Destroy(ThoughtBubble.gameObject);
        }

        public override void OnTapStart(PointerEventData data)
        {
            // With a reference instance the minigame is created in either cleaning case; without
            // one it is created directly. In every path guidance is removed and the marker and
            // bubble are destroyed, as in Click.
            if(ReferenceInstance != null)
            {
                switch(CleaningMGType)
                {
                    case CleaningMGType.Paws:
                        _minigameManager.CreateMinigame(ItemInstance as MinigameInitiatorInstance);
                    break;
                    case CleaningMGType.CoffeeSpill:
                        _minigameManager.CreateMinigame(ItemInstance as MinigameInitiatorInstance);
                        _spriteRenderer.sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprixntMinigame/EnvSpill");
                    break;
                }
            }
            else
            {
                _minigameManager.CreateMinigame(ItemInstance as MinigameInitiatorInstance);
            }

            _hintManager.SoftGuidance.RemoveTargetToGuideTowards(ItemInstance.Behaviour.transform);
            Destroy(gameObject);
            Destroy(ThoughtBubble.gameObject);
        }

        public override void OnDestroy()
        {
            _furnitureManager.OnFurnitureModeSet -= HandleFurnitureModeSet;
        }

        public class Factory : Factory<MinigameInitiator>
        {
            public MinigameInitiator Create(ItemInstance referenceInstance)
            {
                var go = base.Create();
                var instance = new MinigameInitiatorInstance();

                // The new instance is linked before ReferenceInstance is set and SetupMinigame
                // runs, since SetupMinigame reads ItemInstance.
                instance.SetBehaviour(go);

                go.ReferenceInstance = referenceInstance;
                go.SetupMinigame();

                return go;
            }
        }
    }
}
