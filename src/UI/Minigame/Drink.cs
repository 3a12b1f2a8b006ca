/*
 * Draggable cup in the coffee minigame. BeginMinigame must run first, because it finds the
 * manager, records the start position and caches the camera that the pointer handlers use.
 * Dragging moves the cup by the pointer's world-space movement. On release, order cards under the
 * cup go to ManageCollision, and the cup tweens back to its start. AddIngredient accepts only
 * needed ingredients, each at most once, and reports progress to the manager after every attempt.
 * When the cup is complete, dropping it on an order card marks that card served and empties the
 * cup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine.EventSystems;

namespace CatCafe.UI.Minigame
{
    public class Drink : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IServeCustomerDropTarget
    {
        private MinigameMakeCoffee _manager;

        // Needs
        public System.Collections.Generic.List<MinigameMakeCoffee.Ingredient> contents = new System.Collections.Generic.List<MinigameMakeCoffee.Ingredient>();

        [Header("Setup Variables")]
        public Vector2 startPos;

        //Managers
        private ResourceManager _resourceManager;
        private AudioManager _audioManager;

        // Event items
        private bool selected;
        private Vector2 lastPos;
        private Vector2 mousePos;
        private GameObject arrow;

        public bool colliding = false;
        private bool _minigameHasBegun = false;

        public Sprite DrinkSprite;
        private Camera _mainCamera;

        [Inject]
        public void Initialise(ResourceManager resourceManager, AudioManager audioManager)
        {
            _resourceManager = resourceManager;
            _audioManager = audioManager;
        }

        #region Public Functions
        public void BeginMinigame()
        {
            _minigameHasBegun = true;

            // The manager is expected exactly three levels up the hierarchy, so this lookup
            // depends on the scene layout.
            _manager = transform.parent.parent.parent.GetComponent<MinigameMakeCoffee>();
            if (!_manager)
            {
                this.enabled = false;
            }

            startPos = transform.position;
            lastPos = startPos;
            // The hint arrow is found by name under the grandparent and starts hidden.
            arrow = transform.parent.parent.SearchForNamedChild("MakeCoffeeMGArrow").gameObject;
            arrow.SetActive(false);

            _mainCamera = Camera.main;
        }

        /// <summary>
        /// The int is cast straight to the enum, so any value that is not in ingredientsNeeded is
        /// rejected by the Contains check below.
        /// </summary>
        public bool AddIngredient(int type)
        {
            return AddIngredient((MinigameMakeCoffee.Ingredient)type);
        }

        /// <summary>
        /// Example with ingredientsNeeded {Coffee, Milk}: adding Coffee returns true with progress
        /// 1; adding Coffee again is rejected with incorrect feedback, and progress stays 1; adding
        /// Milk makes the counts 2 and 2, so the order is ready and progress becomes 2.
        /// </summary>
        public bool AddIngredient(MinigameMakeCoffee.Ingredient ingredient)
        {
            bool result = false;
            if (_manager.ingredientsNeeded.Contains(ingredient) && !contents.Contains(ingredient))
            {
                result = true;
                contents.Add(ingredient);
                _manager.CustomerOrderCard.CheckOffNeeds((int)ingredient);

                // Coffee and Tea swap the cup image to DrinkSprite to show the base drink. Sugar
                // plays the stirring sound, Milk plays the coffee sound, and any other ingredient
                // plays nothing.
                switch (ingredient)
                {
                    case MinigameMakeCoffee.Ingredient.Coffee:
                        _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MakeCoffee);
                        this.gameObject.GetComponent<Image>().sprite = DrinkSprite;
                        break;
                    case MinigameMakeCoffee.Ingredient.Tea:
                        _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MakeCoffee);
                        this.gameObject.GetComponent<Image>().sprite = DrinkSprite;
                        break; 
                    case MinigameMakeCoffee.Ingredient.Sugar:
                        _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.StirringSugar);
                        break;
                    case MinigameMakeCoffee.Ingredient.Milk:
                        _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MakeCoffee);
                        break;
                    default:
                        break;
                }

                //Order is ready to deliver
                if (_manager.ingredientsNeeded.Count == contents.Count)
                {
                    // contents only ever gains needed ingredients with no repeats, so a matching
                    // count is taken as the full order.
                    _manager.OrderReadyToDeliver();
                }
            }
            else
            {
                _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MinigameIncorrectAction);
                _manager.FireIncorrectIngredientFeedback();
            }

            // Runs on both the accepted and the rejected path, so the manager always sees the
            // current count.
            _manager.ProgressUpdated(contents.Count);

            return result;
        }

        /// <summary>
        /// Acts only in the frame the left mouse button is released, which is the frame OnPointerUp
        /// runs in.
        /// </summary>
        public void ManageCollision(Collider2D other)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (other.GetComponent<ServeCustomerMGDraggable>())
                {
                    AddIngredient(other.GetComponent<ServeCustomerMGDraggable>().myIngredient);
                    return;
                }

                if (other.GetComponent<CoffeeMGOrder>())
                {
                    if (other.GetComponent<CoffeeMGOrder>().served == true)
                    {
                        return;
                    }

                    // The cup can serve an order only once it holds as many ingredients as the
                    // order needs.
                    if (!(_manager.ingredientsNeeded.Count == contents.Count))
                    {
                        return;
                    }

                    // Clearing contents empties the cup for the next order; the card turns served
                    // into a customer serve in its LateUpdate.
                    other.GetComponent<CoffeeMGOrder>().served = true;
                    contents.Clear();
                    return;
                }
            }
        }
        #endregion

        #region EventTriggers
        public void OnPointerDown(PointerEventData eventData)
        {
            selected = true;
            lastPos = startPos;

            // The world-space press point is the base that OnDrag measures movement from.
            mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (selected)
            {
                // The box is 0.75 by 0.75 world units, unrotated, and centred on the cup where it
                // was dropped.
                Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.75f, 0.75f), 0);
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.GetComponent<CoffeeMGOrder>())
                    {
                        ManageCollision(colliders[i].gameObject.GetComponent<BoxCollider2D>());
                    }

                }

            }
            selected = false;
            // The cup always tweens back to its start over 0.2 seconds, whether or not anything
            // was hit.
            transform.DOMove(startPos, 0.2f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Example: startPos (0,0), press at (1,1), then drag to (1.5,1.2). The delta is
            // (0.5,0.2), so the cup moves to (0.5,0.2) and keeps its grab offset. The z of the
            // world point is dropped by the Vector2 conversion.
            Vector2 newMousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            if (mousePos != newMousePos)
            {
                newMousePos -= mousePos;
                lastPos += newMousePos;
                this.transform.position = lastPos;
                mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        public void OnApplicationPause(bool pause)
        {
            // On resume after BeginMinigame, the cup returns to its start so it does not stay
            // where an interrupted drag left it.
            if (!pause && _minigameHasBegun)
            {
                transform.DOMove(startPos, 0.2f);
            }
        }
        #endregion
    }
}
