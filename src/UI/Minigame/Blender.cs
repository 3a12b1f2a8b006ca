/*
 * Drives the draggable blender in the smoothie minigame. BeginMinigame must run first: it finds
 * MinigameMakeSmoothie three parents up and records the resting position and the camera.
 * Ingredients dropped on the blender pass through ManageCollision to AddIngredient, which accepts
 * each needed ingredient once and blends its colour into the liquid. Once all are in,
 * AddIngredient swaps the blender for a filled glass and tells the manager the order is ready. The
 * player then drags the glass; on release the blender checks for overlapping SmoothieMGOrder
 * objects to mark one served, and in every case it tweens back to its start position.
 */
using System.Collections.Generic;
using System.Linq;
using CatCafe.UI;
using CatCafe.UI.Minigame;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AudioManager = CatCafe.Managers.AudioManager;
using AudioEvent = CatCafe.Enums.AudioEvent;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class Blender : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IServeCustomerDropTarget
    {
        private MinigameMakeSmoothie _manager;

        [Header("Setup Variables")]
        public Vector2 startPos;
        public Color BananaBerryColour;
        public Color KiwiAppleColour;
        public Color PineMangoColour;
        public Color SpinachAvoColour;
        
        private CatCafe.Managers.ResourceManager _resourceManager;
        private AudioManager _audioManager;
        /// <summary>
        /// True between pointer down and pointer up; only then does OnPointerUp look for orders to
        /// serve.
        /// </summary>
        private bool selected = false;
        /// <summary>
        /// World position the drag moves from, reset to startPos on each press.
        /// </summary>
        private Vector2 lastPos;
        /// <summary>
        /// Last world-space pointer position, used to compute each frame's drag delta.
        /// </summary>
        private Vector2 mousePos;
        private GameObject arrow;
        
        /// <summary>
        /// Ingredients added so far, at most one of each. Its count drives progress and completion.
        /// </summary>
        public List<MinigameMakeSmoothie.Ingredient> contents = new List<MinigameMakeSmoothie.Ingredient>();
        public bool colliding = false;

        private bool _minigameHasBegun;
        private Image _blenderLiquidImage;
        private Image _blenderLiquidShine;
        private Image _drinkLiquidImage;
        private Transform _blenderRoot;
        private Transform _drinkRoot;
        private Camera _mainCamera;

        [Inject]
        public void Initialise(
            CatCafe.Managers.ResourceManager resourceManager,
            AudioManager audioManager)
        {
            _resourceManager = resourceManager;
            _audioManager = audioManager;

            // Children are found by name, so the prefab needs Blender with Liquid and Shine
            // children, and Glass with a Liquid child.
            _blenderRoot = transform.SearchForNamedChild("Blender");
            _blenderLiquidImage = _blenderRoot.SearchForNamedChild<Image>("Liquid");
            _blenderLiquidShine = _blenderRoot.SearchForNamedChild<Image>("Shine");

            _drinkRoot = transform.SearchForNamedChild("Glass");
            _drinkLiquidImage = _drinkRoot.SearchForNamedChild<Image>("Liquid");
        }

        public void BeginMinigame()
        {
            _minigameHasBegun = true;
            // The manager is taken from the great-grandparent. If it is missing, the component
            // disables itself, but the rest of this method still runs.
            _manager = transform.parent.parent.parent.GetComponent<MinigameMakeSmoothie>();
            if (!_manager)
            {
                this.enabled = false;
            }

            startPos = transform.position;
            lastPos = startPos;
            arrow = transform.parent.parent.SearchForNamedChild("MakeSmoothieMGArrow").gameObject;
            arrow.SetActive(false);

            _mainCamera = Camera.main;
        }

        public bool AddIngredient(int type)
        {
            // Casts the int to an Ingredient and defers to the enum overload.
            return AddIngredient((MinigameMakeSmoothie.Ingredient)type);
        }

        /// <summary>
        /// Linear per-channel blend: amount weights color and 1 - amount weights backColor, and the
        /// three-argument Color sets alpha to 1. With amount 0.4, red (1,0,0) and blue (0,0,1), the
        /// result is (0.4,0,0.6).
        /// </summary>
        public Color MixIngredient(Color color, Color backColor, float amount)
        {
            //https://stackoverflow.com/questions/16168184/average-between-two-colors-opposite-of-xor
            float r1 = color.r * amount;
            float g1 = color.g * amount;
            float b1 = color.b * amount;
            
            float r2 = backColor.r * (1 - amount);
            float g2 = backColor.g * (1 - amount);
            float b2 = backColor.b * (1 - amount);

            return new Color(r1+r2, g1+g2, b1+b2);
        }

        public bool AddIngredient(MinigameMakeSmoothie.Ingredient ingredient)
        {
            bool success = false;
            // Rejects ingredients the order doesn't need and repeats of ones already added; both
            // play the error sound and incorrect-ingredient feedback.
            if(_manager.ingredientsNeeded.Contains(ingredient) && !contents.Contains(ingredient))
            {
                // amount weights the existing liquid. The first ingredient uses 0, so the liquid
                // takes that ingredient's colour outright. Each later one keeps 40% of the current
                // colour and adds 60% of the new one.
                float amount = 0;
                if (contents.Any())
                {
                    amount = 0.4f;
                }

                success = true;
                contents.Add(ingredient);
                _manager.CustomerOrderCard.CheckOffNeeds((int)ingredient);
                _audioManager.PlaySFX(AudioEvent.MinigameBlender);
                switch (ingredient)
                {
                    case MinigameMakeSmoothie.Ingredient.BananaBerry:
                        _blenderLiquidImage.color = MixIngredient(_blenderLiquidImage.color ,BananaBerryColour, amount);
                        break;
                    case MinigameMakeSmoothie.Ingredient.KiwiApple:
                        _blenderLiquidImage.color = MixIngredient(_blenderLiquidImage.color ,KiwiAppleColour, amount);
                        break;
                    case MinigameMakeSmoothie.Ingredient.PineMango:
                        _blenderLiquidImage.color = MixIngredient(_blenderLiquidImage.color ,PineMangoColour, amount);
                        break;
                    case MinigameMakeSmoothie.Ingredient.SpinachAvo:
                        _blenderLiquidImage.color = MixIngredient(_blenderLiquidImage.color ,SpinachAvoColour, amount);
                        break;
                }

                // contents only gains distinct needed ingredients, so reaching the needed count
                // completes the drink.
                if (_manager.ingredientsNeeded.Count == contents.Count)
                {
                    _blenderRoot.gameObject.SetActive(false);
                    _drinkRoot.gameObject.SetActive(true);
                    _drinkLiquidImage.color = _blenderLiquidImage.color;
                    _manager.OrderReadyToDeliver();
                }
            }
            else
            {
                _audioManager.PlaySFX(AudioEvent.MinigameIncorrectAction);
                _manager.FireIncorrectIngredientFeedback();
            }
            
            // Progress is reported after every attempt, failed ones too, with the current count.
            _manager.ProgressUpdated(contents.Count);

            return success;
        }

        public void ManageCollision(Collider2D other)
        {
            // Acts only on the frame the left mouse button is released.
            if (Input.GetMouseButtonUp(0))
            {
                var ingredientComponent = other.GetComponent<ServeCustomerMGDraggable>();
                if(ingredientComponent)
                {
                    
                    // The bowl is swapped for its EmptyBowl sibling only when the ingredient was
                    // accepted and that sibling exists.
                    if (AddIngredient(other.GetComponent<ServeCustomerMGDraggable>().myIngredient))
                    {
                        //Empty the bowl
                        var bowl = other.GetComponent<Image>();
                        var emptyBowl = other.transform.parent.SearchForNamedChild<Image>("EmptyBowl");
                        if (emptyBowl != null)
                        {
                            bowl.gameObject.SetActive(false);
                            emptyBowl.gameObject.SetActive(true);
                        }
                    }
                }
                else if (other.GetComponent<SmoothieMGOrder>())
                {
                    // Skips an order already flagged this frame, and a blender that isn't full
                    // yet.
                    if(other.GetComponent<SmoothieMGOrder>().served)
                        return;

                    if (_manager.ingredientsNeeded.Count != contents.Count)
                        return;

                    // SmoothieMGOrder's LateUpdate reads this flag to serve the customer and exit
                    // the minigame. contents is cleared for the next order.
                    other.GetComponent<SmoothieMGOrder>().served = true;
                    contents.Clear();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            selected = true;
            lastPos = startPos;
            // Records the pointer's world position so OnDrag moves the blender by deltas from
            // here.
            mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (selected)
            {
                // Searches a 0.75 by 0.75 world-unit box at the blender's position and passes on
                // only SmoothieMGOrder hits, as their BoxCollider2D.
                Collider2D[] cols = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.75f, 0.75f), 0);
                for(int i = 0; i < cols.Length; i++)
                {
                    if (cols[i].gameObject.GetComponent<SmoothieMGOrder>())
                    {
                        ManageCollision(cols[i].gameObject.GetComponent<BoxCollider2D>());
                    }
                }
            }
            selected = false;
            // Every release tweens the blender back to startPos over 0.2 seconds, whether or not
            // an order was served.
            transform.DOMove(startPos, 0.2f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector3 delta = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            // Moves only when the pointer has moved. If the pointer goes from (1,1) to (1.5,0.8),
            // the blender shifts by (0.5,-0.2).
            if (mousePos != (Vector2)delta)
            {
                delta = (Vector2)_mainCamera.ScreenToWorldPoint(Input.mousePosition) - mousePos;
                lastPos += (Vector2)delta;
                transform.position = lastPos;
                mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        public void OnApplicationPause(bool pause)
        {
            // On resume after BeginMinigame, tweens the blender back to startPos. The flag stops
            // this from running before startPos is recorded.
            if (!pause && _minigameHasBegun)
            {
                transform.DOMove(startPos, 0.2f);
            }
        }
    }
}
