/*
 * Runs the draggable plate in the waffle minigame: the player drops toppings on it and then drags
 * the finished waffle onto an order. Injection hides the topping images. BeginMinigame must follow
 * before any dragging, because it finds the minigame manager three parents up, records the home
 * position and caches the camera. The pointer handlers move the plate with the mouse and snap it
 * home on release, passing any order found beneath it to ManageCollision. ManageCollision also
 * takes topping bowls through AddIngredient, which reports each result to the manager's order card
 * and progress display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Runaway.Extensions;
using Zenject;
using CatCafe.Managers;
using CatCafe.Enums;

namespace CatCafe.UI.Minigame
{
    public class WafflePlate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IServeCustomerDropTarget
    {
        /// <summary>
        /// startPos is the home position the plate returns to after every release, and it is set
        /// from the plate's position when the minigame begins.
        /// </summary>
        [Header("Setup Variables")]
        public Vector2 startPos;
        /// <summary>
        /// Holds the toppings already on the plate: each one is needed by the order and none
        /// appears twice. The list is emptied when the finished waffle is served.
        /// </summary>
        public List<MinigameMakeWaffles.Ingredient> contents = new List<MinigameMakeWaffles.Ingredient>();
        private MinigameMakeWaffles _manager = null;
        private ResourceManager _resourceManager = null;
        private AudioManager _audioManager = null;
        bool selected = false;
        /// <summary>
        /// The plate position built up during a drag, restarted from startPos on each press.
        /// </summary>
        Vector2 lastPos = Vector2.zero;
        /// <summary>
        /// The world-space mouse position from the previous drag step.
        /// </summary>
        Vector2 mousePos = Vector2.zero;
        private GameObject arrow = null;
        private Image _waffleSyrup = null;
        private Image _waffleBananas = null;
        private Image _waffleBerries = null;
        private Image _waffleCream = null;
        public bool colliding = false;
        private bool _minigameHasBegun = false;
        private Camera _mainCamera = null;

        /// <summary>
        /// The four topping images under a child named Toppings must exist, and all start hidden so
        /// a new plate is plain.
        /// </summary>
        [Inject]
        public void Initialise(ResourceManager resourceManager, AudioManager audioManager)
        {
            _resourceManager = resourceManager;
            _audioManager = audioManager;

            // Setup waffle toppings
            Transform waffleToppingsContainer = transform.SearchForNamedChild("Toppings");
            _waffleSyrup = waffleToppingsContainer.SearchForNamedChild<Image>("WaffleSyrup");
            _waffleBananas = waffleToppingsContainer.SearchForNamedChild<Image>("WaffleBanana");
            _waffleBerries = waffleToppingsContainer.SearchForNamedChild<Image>("WaffleBerries");
            _waffleCream = waffleToppingsContainer.SearchForNamedChild<Image>("WaffleCream");

            _waffleSyrup.gameObject.SetActive(false);
            _waffleBananas.gameObject.SetActive(false);
            _waffleBerries.gameObject.SetActive(false);
            _waffleCream.gameObject.SetActive(false);
        }

        public void BeginMinigame()
        {
            _minigameHasBegun = true;

            // If no MinigameMakeWaffles sits three levels up, this component is disabled, but the
            // rest of the setup below still runs.
            _manager = transform.parent.parent.parent.GetComponent<MinigameMakeWaffles>();
            if (!_manager) { enabled = false; }

            startPos = transform.position;
            lastPos = startPos;

            // The arrow is found under the plate's grandparent and is hidden at the start.
            arrow = transform.parent.parent.SearchForNamedChild("MakeWafflesMGArrow").gameObject;
            arrow.SetActive(false);

            _mainCamera = Camera.main;
        }

        public bool AddIngredient(int type)
        {
            return AddIngredient((MinigameMakeWaffles.Ingredient)type);
        }

        /// <summary>
        /// A topping is accepted only if the order needs it and the plate does not have it yet. For
        /// an order of Syrup and Banana, Syrup succeeds and a second Syrup fails with incorrect
        /// feedback. Banana then brings the count to 2 of 2, and the order is marked ready.
        /// </summary>
        public bool AddIngredient(MinigameMakeWaffles.Ingredient ingredient)
        {
            bool success = false;

            // add if it's supposed to be in there
            // and hasn't already been added
            if (_manager.IngredientsNeeded.Contains(ingredient) && !contents.Contains(ingredient) )
            {
                success = true;
                contents.Add(ingredient);
                _manager.CustomerOrderCard.CheckOffNeeds((int)ingredient);
                
                _audioManager.PlaySFX(AudioEvent.MinigameCorrectAction);

                switch (ingredient)
                {
                    case MinigameMakeWaffles.Ingredient.Syrup:
                        // update visual 
                        _waffleSyrup.gameObject.SetActive(true);
                        break;

                    case MinigameMakeWaffles.Ingredient.Banana:
                        _waffleBananas.gameObject.SetActive(true);
                        break;
                    case MinigameMakeWaffles.Ingredient.Berry:
                        _waffleBerries.gameObject.SetActive(true);
                        break;
                    case MinigameMakeWaffles.Ingredient.Cream:
                        _waffleCream.gameObject.SetActive(true);
                        break;
                }

                // check if toppings are complete and ready to deliver
                if (_manager.IngredientsNeeded.Count == contents.Count)
                {
                    // Reached when the counts match, and because contents only holds needed
                    // toppings with none twice, the plate then has as many toppings as the order
                    // needs.
                    _manager.OrderReadyToDeliver();
                }
            } else
            {
                _audioManager.PlaySFX(AudioEvent.MinigameIncorrectAction);
                _manager.FireIncorrectIngredientFeedback();
            }
            // Progress is reported on success and failure alike, with the current topping count.
            _manager.ProgressUpdated(contents.Count);

            return success;
        }

        /// <summary>
        /// Acts only on the frame the left mouse button is released. When a bowl's topping is
        /// accepted, the bowl is swapped for an EmptyBowl found under the bowl's parent, if one
        /// exists. An order is served only once and only when the plate is complete, and serving
        /// empties the contents list.
        /// </summary>
        public void ManageCollision(Collider2D other)
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Add topping to waffle
                if (other.GetComponent<ServeCustomerMGDraggable>())
                {
                    if ( AddIngredient(other.GetComponent<ServeCustomerMGDraggable>().myIngredient) )
                    {
                        Image bowlImage = other.GetComponent<Image>();
                        Image emptyBowlImage = other.transform.parent.SearchForNamedChild<Image>("EmptyBowl");

                        if (emptyBowlImage != null)
                        {
                            bowlImage.gameObject.SetActive(false);
                            emptyBowlImage.gameObject.SetActive(true);
                        }

                    }
                } else if (other.GetComponent<WaffleMGOrder>()) // Clear waffle contents
                {
                    if (other.GetComponent<WaffleMGOrder>().served) return;

                    if (_manager.IngredientsNeeded.Count != contents.Count) return;

                    other.GetComponent<WaffleMGOrder>().served = true;

                    contents.Clear();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            selected = true;
            // Restarting from startPos makes each drag offset from the home spot.
            lastPos = startPos;

            mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (selected)
            {
                // Checks a 0.75 by 0.75 unrotated box centred on the plate, and handles only
                // objects with a WaffleMGOrder, through their BoxCollider2D.
                Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.75f, 0.75f), 0.0f);
                foreach (Collider2D item in colliders)
                {
                    if (item.gameObject.GetComponent<WaffleMGOrder>())
                    {
                        ManageCollision(item.gameObject.GetComponent<BoxCollider2D>());
                    }
                }
            }

            // The plate always tweens back home over 0.2 s, whether or not anything was served.
            selected = false;
            transform.DOMove(startPos, 0.2f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Moves by the change in world mouse position since the last step: a mouse going from
            // (1, 1) to (1.5, 0.8) shifts the plate by (0.5, -0.2).
            Vector2 currentPos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            if (mousePos != currentPos)
            {
                Vector2 moveAmount = currentPos - mousePos;
                lastPos += moveAmount;
                transform.position = lastPos;
                mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        /// <summary>
        /// On resume, once the minigame has begun, the plate slides back home so it is not left
        /// where a drag stopped.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            if (!pause && _minigameHasBegun)
            {
                transform.DOMove(startPos, 0.2f);
            }
        }
    }
}
