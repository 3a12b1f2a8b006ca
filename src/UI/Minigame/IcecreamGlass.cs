/*
 * Draggable glass in the sundae minigame. It follows the same drag, release and serve flow as the
 * coffee cup: BeginMinigame must run before the pointer handlers, dragging moves the glass by
 * pointer movement, and release checks order cards under it before tweening back. Zenject
 * injection finds the four topping images and hides them. Each accepted ingredient reveals its
 * topping, plays a correct-action sound and reports progress. Dropping an accepted ingredient
 * swaps its full bowl for an empty one. A complete glass marks a sundae order served and empties
 * itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine.EventSystems;

namespace CatCafe.UI.Minigame
{
    public class IcecreamGlass : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IServeCustomerDropTarget
    {
        private MinigameMakeSundae _manager;

        // Needs
        public System.Collections.Generic.List<MinigameMakeSundae.Ingredient> contents = new System.Collections.Generic.List<MinigameMakeSundae.Ingredient>();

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
       
        /// <summary>
        /// These are filled by name in Initialise, so the Toppings child and its four named images
        /// must exist when injection runs.
        /// </summary>
        private Image _chocTopping;
        private Image _waferTopping;
        private Image _cherryTopping;
        private Image _candyTopping;

        public bool colliding = false;
        private bool _minigameHasBegun = false;

        private Camera _mainCamera;

        [Inject]
        public void Initialise(ResourceManager resourceManager, AudioManager audioManager)
        {
            _resourceManager = resourceManager;
            _audioManager = audioManager;

            Transform toppingsParent = transform.SearchForNamedChild("Toppings");

            _chocTopping = toppingsParent.SearchForNamedChild<Image>("ChocTopping");
            _waferTopping = toppingsParent.SearchForNamedChild<Image>("WaferTopping");
            _cherryTopping = toppingsParent.SearchForNamedChild<Image>("CherryTopping");
            _candyTopping = toppingsParent.SearchForNamedChild<Image>("CandyTopping");

            // All four toppings start hidden; AddIngredient reveals only the ones actually added.
            _chocTopping.gameObject.SetActive(false);
            _waferTopping.gameObject.SetActive(false);
            _cherryTopping.gameObject.SetActive(false);
            _candyTopping.gameObject.SetActive(false);
        }

        #region Public Functions
        public void BeginMinigame()
        {
            _minigameHasBegun = true;

            // The manager is expected exactly three levels up the hierarchy, and the arrow is
            // found by name under the grandparent.
            _manager = transform.parent.parent.parent.GetComponent<MinigameMakeSundae>();
            if (!_manager)
            {
                this.enabled = false;
            }

            startPos = transform.position;
            lastPos = startPos;
            arrow = transform.parent.parent.SearchForNamedChild("MakeSundaeMGArrow").gameObject;
            arrow.SetActive(false);

            _mainCamera = Camera.main;
        }

        public bool AddIngredient(int type)
        {
            return AddIngredient((MinigameMakeSundae.Ingredient)type);
        }

        /// <summary>
        /// Example with IngredientsNeeded {Cherries, Wafers}: adding Cherries shows the cherry
        /// topping and sets progress to 1; adding Candy is rejected with incorrect feedback and
        /// progress stays 1; adding Wafers brings the counts to 2 and 2, so the order is ready.
        /// </summary>
        public bool AddIngredient(MinigameMakeSundae.Ingredient ingredient)
        {
            bool result = false;
            // An ingredient is accepted only if the order needs it and the glass does not already
            // hold it, so repeated drops of the same bowl are rejected.
            if (_manager.IngredientsNeeded.Contains(ingredient) && !contents.Contains(ingredient))
            {
                result = true;
                contents.Add(ingredient);
                _manager.CustomerOrderCard.CheckOffNeeds((int)ingredient);

                // Every accepted ingredient plays the same correct-action sound, whatever its
                // type.
                _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MinigameCorrectAction);

                // Ingredients with no case here are still recorded in contents but show no
                // topping.
                switch (ingredient)
                {
                    case MinigameMakeSundae.Ingredient.Candy:
                        _candyTopping.gameObject.SetActive(true);
                        break;
                    case MinigameMakeSundae.Ingredient.Cherries:
                        _cherryTopping.gameObject.SetActive(true);
                        break;
                    case MinigameMakeSundae.Ingredient.ChocSauce:
                        _chocTopping.gameObject.SetActive(true);
                        break;
                    case MinigameMakeSundae.Ingredient.Wafers:
                        _waferTopping.gameObject.SetActive(true);
                        break;
                }

                //Order is ready to deliver
                if (_manager.IngredientsNeeded.Count == contents.Count)
                {
                    // contents holds only needed, non-repeated ingredients, so a matching count is
                    // taken as the full order.
                    _manager.OrderReadyToDeliver();
                }
            }
            else
            {
                _audioManager.PlaySFX(CatCafe.Enums.AudioEvent.MinigameIncorrectAction);
                _manager.FireIncorrectIngredientFeedback();
            }

            // Called on both paths, so the manager always sees the current count.
            _manager.ProgressUpdated(contents.Count);

            return result;
        }

        public void ManageCollision(Collider2D other)
        {
            // Acts only in the frame the left mouse button is released.
            if (Input.GetMouseButtonUp(0))
            {
                if (other.GetComponent<ServeCustomerMGDraggable>())
                {
                    // The bowl swap happens only when the ingredient was accepted. A rejected drop
                    // leaves the bowl unchanged and falls through to the end.
                    if (AddIngredient(other.GetComponent<ServeCustomerMGDraggable>().myIngredient))
                    {
                        //If ingredient added to sundae, change sprite from full bowl to empty bowl
                        Image otherImage = other.GetComponent<Image>();

                        // The empty bowl is looked up as a named child of the dragged bowl's
                        // parent.
                        Image emptyBowl = other.transform.parent.SearchForNamedChild<Image>("EmptyBowl");

                        // Without an EmptyBowl sibling, the full bowl stays visible.
                        if (emptyBowl != null)
                        {
                            otherImage.gameObject.SetActive(false);
                            emptyBowl.gameObject.SetActive(true);
                        }

                        return;
                    }
                }
                else if (other.GetComponent<SundaeMGOrder>())
                {
                    if (other.GetComponent<SundaeMGOrder>().served == true)
                    {
                        return;
                    }

                    // The glass can serve an order only once it holds as many ingredients as the
                    // order needs.
                    if (!(_manager.IngredientsNeeded.Count == contents.Count))
                    {
                        return;
                    }

                    // The order card turns served into a customer serve in its LateUpdate.
                    // Clearing contents empties the glass for the next order.
                    other.GetComponent<SundaeMGOrder>().served = true;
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

            mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (selected)
            {
                // The overlap box is 0.75 by 0.75 world units, centred on the glass where it was
                // dropped, and only SundaeMGOrder colliders are passed on.
                Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.75f, 0.75f), 0);
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.GetComponent<SundaeMGOrder>())
                    {
                        ManageCollision(colliders[i].gameObject.GetComponent<BoxCollider2D>());
                    }

                }

            }
            selected = false;
            // The glass always tweens back to its start over 0.2 seconds after a release.
            transform.DOMove(startPos, 0.2f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // The world-space pointer movement since the last event is added to lastPos, so the
            // glass keeps its grab offset from the pointer.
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
            // On resume after BeginMinigame, the glass returns to its start position.
            if (!pause && _minigameHasBegun)
            {
                transform.DOMove(startPos, 0.2f);
            }
        }
        #endregion
    }
}
