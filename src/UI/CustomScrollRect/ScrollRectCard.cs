/*
 * A card in a custom scroll view that forwards drag and pointer events to the ScrollRectContainer
 * above it and squashes itself while dragged. Insert and remove toggle the card's GameObject and
 * ask the container to relayout. Pointer down marks the card as the container's _currentSelected
 * and pointer up clears it, restoring the position saved at pointer down. Start caches the
 * RectTransform and container, so it must run before any of these calls.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class ScrollRectCard : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        #region Protected Fields
        
        protected ScrollRectContainer _container;
        protected RectTransform myRect;
        protected Vector3 startPosition;

        #endregion

        public float maxStretchHeight;

        public AudioEvent soundEventDragOut;

        public ItemInstance ItemInstance { get; protected set; }

        #region Public Methods

        protected virtual void Start()
        {
            myRect = GetComponent<RectTransform>();
            ResetTransform();
            // The search begins at the grandparent, so a container on the card or its direct
            // parent is not picked up.
            _container = transform.parent.parent.GetComponentInParent<ScrollRectContainer>();
        }
        
        /// <summary>
        /// Inside the open range the scale varies linearly: min 0, max 300, distance 150 gives
        /// scalar 0.5, so x = 1 - 0.5/3 ≈ 0.833 and y = 1 + 0.5/3 ≈ 1.167; near max x approaches
        /// 0.667.
        /// </summary>
        public void Stretch(float distance, float minDistance, float maxDistance)
        {
            if (distance > minDistance && distance < maxDistance)
            {
                // The strict bounds above exclude maxDistance == minDistance, so deltaDist is
                // never zero here.
                float deltaDist = maxDistance - minDistance;
                float scalar = (distance - minDistance) / deltaDist;
                float compressedScaleH = 1f - (scalar / 3f);
                float stretchedScaleW = 1f + (scalar / 3f);

                transform.localScale = new Vector3(compressedScaleH, stretchedScaleW, 1);
            }
            else
            {
                // At or outside either bound the card returns to unit scale.
                ResetTransform();
            }
        }

        public void ResetTransform()
        {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }

        public void InsertCard()
        {
            ResetTransform();
            gameObject.SetActive(true);
            _container.UpdateCardsInScrollView(true);
        }

        /// <summary>
        /// Both RemoveCard overloads do the same work; this one passes the pointer event for
        /// overrides that need it.
        /// </summary>
        public virtual void RemoveCard(PointerEventData data)
        {
            ResetTransform();
            gameObject.SetActive(false);
            _container.UpdateCardsInScrollView(true);
        }
        
        public virtual void RemoveCard()
        {
            ResetTransform();
            gameObject.SetActive(false);
            _container.UpdateCardsInScrollView(true);
        }
        #endregion
        #region Interface Methods
        public virtual void OnBeginDrag(PointerEventData eventData)
        {

        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // Scale is reset before the container handles the end of the drag.
            ResetTransform();
            _container.OnEndDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            _container.OnDrag(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Saved so OnPointerUp can snap the card back to where the press began.
            startPosition = myRect.localPosition;

            _container._currentSelected = this;

            _container.OnPointerDown(eventData);

            _container.OnPointerDown(eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            _container._currentSelected = null;
            myRect.localPosition = startPosition;
        }

        public virtual void RefreshCardFields() { }
        #endregion

        public class Factory : Factory<ScrollRectCard>
        {
            [Inject]
            public void Initialise()
            {
            }

            public ScrollRectCard Create(ItemInstance itemInstance)
            {
                ScrollRectCard newHolder = base.Create();

                // ItemInstance has a protected setter, so cards built through this factory are the
                // ones that get it set.
                newHolder.ItemInstance = itemInstance;

                return newHolder;
            }
        }
    }
}
