using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

//this script goes onto any sprite that is movable during the mini-game. 
//there is no dependency on this script, and it may also be added to non serve-the-customer style mini-games
namespace CatCafe.UI.Minigame
{
  /// <summary>
  /// Drag handler for an ingredient sprite: follows the pointer, drops onto any drop target under
  /// it, then always returns to its start.
  /// </summary>
  public class ServeCustomerMGDraggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
  {
    //reference to the minigame manager
    private ServeCustomerMinigame manager;

    //the starting position, to which they travel back to
    [Header("Setup Variables")] public Vector2 StartPos;

    //each draggable requires the number that corresponds to itself in the minigame's IngredientSprites array.
    public int myIngredient;

    //whether or not the sprite is selected, and the x and y coordinates of it.
    private bool selected;
    private Vector2 lastPos;

    private Vector2 mousePos;

    private bool _minigameHasBegun = false;

    private Camera _mainCamera;


    private void Start()
    {
    }

    public void BeginMinigame()
    {
      _minigameHasBegun = true;

      //find all the required references
      manager = FindObjectOfType<ServeCustomerMinigame>();
      // With no minigame in the scene this component disables itself.
      if (!manager)
      {
        enabled = false;
      }

      // The start position is taken when the minigame begins, after layout and intro animation.
      StartPos = transform.position;
      lastPos = StartPos;

      _mainCamera = Camera.main;
    }

    //click down on the object
    public void OnPointerDown(PointerEventData eventData)
    {
      if (!_minigameHasBegun)
        return;

      selected = true;
      // Each drag restarts from the start position, since the previous drop always tweened back
      // there.
      lastPos = StartPos;
      mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    //release the object on pointer up
    public void OnPointerUp(PointerEventData eventData)
    {
      if (!_minigameHasBegun)
        return;

      if (selected)
      {
        // A 0.75 square at the sprite's position finds drop targets; every overlapping target gets
        // the collision.
        Collider2D[] allOverlaps = Physics2D.OverlapBoxAll(transform.position, new Vector2(0.75f, 0.75f), 0);
        foreach (Collider2D colliders in allOverlaps)
        {
          IServeCustomerDropTarget collider = colliders.gameObject.GetComponent<IServeCustomerDropTarget>();
          if (collider != null)
          {
            collider.ManageCollision(GetComponent<BoxCollider2D>());
          }
        }
      }

      selected = false;
      // Returns home whether or not the drop hit a target.
      transform.DOMove(StartPos, 0.2f);
    }

    //keeps track of the object's positions, so we can move the object with the player.
    public void OnDrag(PointerEventData eventData)
    {
      if (!_minigameHasBegun)
        return;

      Vector2 startingMousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);

      // Moves by the pointer's change since the last event, so the grab offset is kept.
      if (mousePos != startingMousePos)
      {
        startingMousePos -= mousePos;

        lastPos += startingMousePos;
        transform.position = lastPos;

        mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
      }
    }

    private void OnApplicationPause(bool pause)
    {
      // On resume a drag may have been cut off, so the sprite is sent home.
      if (pause == false && _minigameHasBegun)
      {
        transform.DOMove(StartPos, 0.2f);
      }
    }
  }
}
