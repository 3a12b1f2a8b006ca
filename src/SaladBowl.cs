/*
 * Drives the draggable bowl in the salad-making minigame. Initialise finds and hides the four
 * topping images. BeginMinigame must run next to find the MinigameMakeSalad three parents up,
 * record the start position and cache the main camera that the drag handlers use. AddIngredient
 * accepts each needed ingredient once, shows its topping, checks it off the customer's order card
 * and tells the manager when the bowl holds everything. Dragging moves the bowl with the pointer;
 * on release the bowl checks for an order beneath it, marks it served if the salad is complete,
 * and tweens back to its start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Managers;
using CatCafe.Enums;
using Zenject;
using CatCafe.UI.Minigame;
using Runaway.Extensions;

public class SaladBowl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IServeCustomerDropTarget
{
    /// <summary>
    /// Holds each accepted ingredient at most once, and only ingredients the manager lists as
    /// needed.
    /// </summary>
    public List<MinigameMakeSalad.Ingredient> contents = new List<MinigameMakeSalad.Ingredient>();

    MinigameMakeSalad _manager;

    [Header("Setup Variables")]
    public Vector2 startPos;

    private ResourceManager _resourceManager;
    private AudioManager _audioManager;

    bool selected;
    Vector2 lastPos;
    Vector2 mousePos;

    GameObject arrow;

    Image _saladCapsicum;
    Image _saladEggs;
    Image _saladTomatoes;
    Image _saladDressing;

    public bool colliding;

    bool _minigameHasBegun;

    Camera _mainCamera;

    [Inject]
    public void Initialise(ResourceManager resourceManager, AudioManager audioManager)
    {
        _resourceManager = resourceManager;
        _audioManager = audioManager;

        Transform Toppings = transform.SearchForNamedChild("Toppings");

        _saladCapsicum = Toppings.SearchForNamedChild<Image>("SaladCapsicum");
        _saladEggs = Toppings.SearchForNamedChild<Image>("SaladEggs");
        _saladTomatoes = Toppings.SearchForNamedChild<Image>("SaladTomatoes");
        _saladDressing = Toppings.SearchForNamedChild<Image>("SaladDressing");

        _saladCapsicum.gameObject.SetActive(false);
        _saladEggs.gameObject.SetActive(false);
        _saladTomatoes.gameObject.SetActive(false);
        _saladDressing.gameObject.SetActive(false);
    }

    public void BeginMinigame()
    {
        _minigameHasBegun = true;

        _manager = transform.parent.parent.parent.GetComponent<MinigameMakeSalad>();
        // Without a manager the component is disabled, but the rest of BeginMinigame still runs.
        if (!_manager)
            enabled = false;

        // The start position is taken from the scene at this point, replacing any value set in the
        // inspector.
        startPos = transform.position;
        lastPos = startPos;

        arrow = transform.parent.parent.SearchForNamedChild("MakeSaladMGArrow").gameObject;
        arrow.SetActive(false);


        _mainCamera = Camera.main;
    }

    public bool AddIngredient(int type)
    {
        return AddIngredient((MinigameMakeSalad.Ingredient)type);
    }

    public bool AddIngredient(MinigameMakeSalad.Ingredient ingredient)
    {
        bool roger = false;

        // For example, with Capsicum and Egg needed, adding Capsicum succeeds, adding it again
        // fails and fires the incorrect feedback, and adding Egg makes both counts 2, so
        // OrderReadyToDeliver is called.
        if (_manager.IngredientsNeeded.Contains(ingredient) && !contents.Contains(ingredient))
        {
            roger = true;
            contents.Add(ingredient);
            _manager.CustomerOrderCard.CheckOffNeeds((int)ingredient);


            _audioManager.PlaySFX(AudioEvent.MinigameSalad);

            switch (ingredient)
            {
                case (MinigameMakeSalad.Ingredient.Capsicum):
                    _saladCapsicum.gameObject.SetActive(true);
                    break;
                case (MinigameMakeSalad.Ingredient.Egg):
                    _saladEggs.gameObject.SetActive(true);
                    break;
                case (MinigameMakeSalad.Ingredient.Tomatoes):
                    _saladTomatoes.gameObject.SetActive(true);
                    break;
                case (MinigameMakeSalad.Ingredient.Vinaigrette):
                    _saladDressing.gameObject.SetActive(true);
                    break;
            }

            if (_manager.IngredientsNeeded.Count == contents.Count) //checks number of ingredients to see if we're all done here
                _manager.OrderReadyToDeliver();
        }
        else
        {
            _audioManager.PlaySFX(AudioEvent.MinigameIncorrectAction);
            _manager.FireIncorrectIngredientFeedback();
        }
        // Reported on success and failure alike, with the count of accepted ingredients.
        _manager.ProgressUpdated(contents.Count);

        return roger;
    }


    public void ManageCollision(Collider2D other)  //what to do when colliding with an ingredient/order
    {
        // Acts only in the frame the left mouse button is released, which is when OnPointerUp
        // calls this method.
        if (Input.GetMouseButtonUp(0))
        {
            if (other.GetComponent<ServeCustomerMGDraggable>())
            {
                if (AddIngredient(other.GetComponent<ServeCustomerMGDraggable>().myIngredient))
                {
                    Image otherImage = other.GetComponent<Image>();
                    // An accepted ingredient's image is swapped for an EmptyBowl sibling; if no
                    // sibling is found, the ingredient stays visible.
                    Image emptyBowl = other.transform.parent.SearchForNamedChild<Image>("EmptyBowl");
                    if (emptyBowl != null)
                    {
                        otherImage.gameObject.SetActive(false);
                        emptyBowl.gameObject.SetActive(true);
                    }

                }
            }
            else if (other.GetComponent<SaladMGOrder>())
            {
                if (other.GetComponent<SaladMGOrder>().served == true)
                    return;

                // An order is served only once and only with a complete salad; serving empties
                // contents, though the topping images stay shown.
                if (_manager.IngredientsNeeded.Count != contents.Count)
                    return;

                other.GetComponent<SaladMGOrder>().served = true;
                contents.Clear();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        selected = true;
        lastPos = this.startPos;
        mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (selected == true)
        {
            // The 0.75 by 0.75 box is centred on the bowl with no rotation, and only hits that
            // carry a SaladMGOrder are handled.
            Collider2D[] colliders = Physics2D.OverlapBoxAll(this.transform.position, new Vector2(0.75f, 0.75f), 0);  //Creates a Rect around the salad bowl that temporarily lasts
            for (int i = 0; i < colliders.Length; i++)  //Iterates through each collider the box hits
            {
                if (colliders[i].gameObject.GetComponent<SaladMGOrder>())
                    ManageCollision(colliders[i].gameObject.GetComponent<BoxCollider2D>());  //Calls another function to do things with each collider
            }
        }
        selected = false;
        // The bowl returns to its start over 0.2 seconds on every release, whether or not anything
        // was served.
        this.transform.DOMove(this.startPos, 0.2f);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The bowl moves by the pointer's world-space change since the last drag event, added to
        // lastPos, which OnPointerDown resets to startPos. A move from x 1 to x 1.5 shifts the
        // bowl 0.5 to the right. Storing the world point as a Vector2 drops its z.
        Vector2 newMousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        if (mousePos != newMousePos)
        {
            newMousePos -= mousePos;
            lastPos += newMousePos;
            transform.position = lastPos;
            mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    public void OnApplicationPause(bool pause)
    {
        // Returning from pause snaps the bowl back, but only once the minigame has started.
        if (!pause && _minigameHasBegun)
            this.transform.DOMove(this.startPos, 0.2f);
    }
}
