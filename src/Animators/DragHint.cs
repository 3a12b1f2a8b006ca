/*
 * Positions and orients a drag hint sprite over a card in whichever item scroll view is open. For
 * cat cards it also points the sprite at the selected customer. SetDisplayWidget, an override of
 * HintBase, does all the work: it picks the target customer, finds the card by GameObject name,
 * moves this object to the card's centre and turns the child sprite. The text child is enabled
 * only for cat cards, and only while the world has at most one cat.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Animators
{
    public class DragHint : HintBase
    {
        private WorldManager _worldManager;
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager; 
        private SpriteRenderer _renderer;
        private MeshRenderer _textRenderer;
        private RectTransform _origin;
        private Transform _target;

        [Inject]
        public void Inject(WorldManager worldManager, ItemSelectionScrollViewManager itemSelectionScrollViewManager)
        {
            _worldManager = worldManager;
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
            // GetComponentInChildren checks this object before its children, so these fields take
            // the first sprite renderer and mesh renderer found.
            _renderer = GetComponentInChildren<SpriteRenderer>();
            _textRenderer = GetComponentInChildren<MeshRenderer>();
        }

        public void Start()
        {
            _textRenderer.sortingLayerName = "Dragging";
        }

        public void Update()
        {
        }

        protected override void SetDisplayWidget(bool active)
        {
            if (active)
            {
                // The last selected customer in list order wins; if none is selected, _target
                // keeps its value from an earlier call.
                foreach (CustomerInstance customer in _worldManager.GetAllCustomersInWorld().ToArray())
                {
                    if(customer.Behaviour != null && customer.Behaviour.IsSelected)
                    {
                        _target = customer.Behaviour.transform;
                    }
                }

                if (_itemSelectionScrollViewManager.IsFurnitureScrollViewOpen())
                {

                    // If no object named "FurnitureCard" exists, _origin keeps the card found on
                    // an earlier call.
                    GameObject origin = GameObject.Find("FurnitureCard");
                    if(origin != null)
                    {
                        _origin = origin.transform as RectTransform;
                    }

                    if (_origin != null)
                    {
                        _renderer.enabled = active;
                        _textRenderer.enabled = false;

                        // The furniture hint always uses a fixed -45 degree tilt and keeps its
                        // text hidden.
                        _renderer.transform.rotation = Quaternion.Euler(0, 0, -45f);
                        // TransformPoint turns the card rect's local centre into a world position,
                        // and the hint moves there.
                        Vector2 localVector2 = _origin.TransformPoint(_origin.rect.center);
                        transform.position = localVector2;                    }
                }
                else if (_itemSelectionScrollViewManager.IsCatScrollViewOpen())
                {
                    GameObject origin = GameObject.Find("CatCard");
                    if (origin != null)
                    {
                        _origin = origin.transform as RectTransform;
                    }

                    if (_origin != null)
                    {
                        _renderer.enabled = active;
                        // The text appears only while the world holds zero or one cat.
                        if (_worldManager.GetAllCats().Count <= 1)
                        {
                            _textRenderer.enabled = active;
                        }

                        Bounds localBounds = _renderer.sprite.bounds;
                        Vector2 localVector2 = _origin.TransformPoint(_origin.rect.center);
                        transform.position = localVector2;

                        // point1 is the sprite's top-left corner and point0 its bottom-right, so
                        // point3 runs up-left along the diagonal. For a 1×1 sprite centred on
                        // zero, point3 is (-1, 1); with the target straight above, point2 is (0,
                        // y), the angle is 45 and the sprite turns -45, matching the furniture
                        // case. Vector2.Angle returns 0 to 180 with no sign.
                        Vector2 point1 = (Vector2)localBounds.max - new Vector2(localBounds.size.x, 0);
                        Vector2 point0 = (Vector2)localBounds.min + new Vector2(localBounds.size.x, 0);
                        Vector2 point3 = (point1 - point0);
                        Vector2 point2 = _target.position - transform.position;
                        float variable = Vector2.Angle(point3, point2);

                        _renderer.transform.rotation = Quaternion.Euler(0, 0, -variable);
                    }
                }
            }
            else
            {
                // Hiding disables both renderers and leaves position and rotation as they were.
                _renderer.enabled = active;
                _textRenderer.enabled = active;
            }
        }
    }
}
