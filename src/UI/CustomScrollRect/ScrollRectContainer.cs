/*
 * Hosts a horizontally scrolling row of cards. It lays out the active children of its "Content"
 * object side by side, forwards pointer and drag events to the ScrollRectContents component there,
 * and detaches the selected card once it is dragged far enough vertically. CheckSetup links the
 * two components and must run before any events arrive; both Awake and Show call it.
 * UpdateCardsInScrollView computes each card's position and the scroll limit MaxScrollWidth that
 * ScrollRectContents clamps against. Sliding the panel on and off screen is animated with DOTween
 * tweens and accompanied by sound effects.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class ScrollRectContainer : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler
    {
        /// <summary>
        /// Measured in the same scaled pointer space as Contents.startPos. Past this distance the
        /// card is removed; between StartStretchDistance and this value it only stretches.
        /// </summary>
        [Header("Dragging Card Variables")] 
        public float MaxYDistanceUntillPickedUp = 200;
        public float StartStretchDistance = 100;

        public float AnimationSpeed = 10f;
        /// <summary>
        /// Gap added before each card and used again in the scroll-limit calculation.
        /// </summary>
        public float WallCushioning = 25f;

        /// <summary>
        /// Filled only with children that are active when FindAllContents runs; Hide destroys them
        /// and empties the list.
        /// </summary>
        protected List<RectTransform> _cardRectTransformList = new List<RectTransform>();

        protected RectTransform _ScrollRectTransform;
        
        /// <summary>
        /// Anchored y values that the slide-in and slide-out tweens move between.
        /// </summary>
        public float OnScreenPosition;
        public float OffScreenPosition;

        // Elements
        protected Text _statusText;
        
        public bool NavigatingToSection;
        [HideInInspector] public Transform ContentHolder;
        [HideInInspector] public ScrollRectContents Contents;
        /// <summary>
        /// While this is set, each drag event is also checked for pulling the card out of the row.
        /// </summary>
        [HideInInspector] public ScrollRectCard _currentSelected;

        /// <summary>
        /// Only the most recently started card coroutine is stored here, so stopping it halts just
        /// the last card's move.
        /// </summary>
        public Coroutine MoveRoutine;
        
        /// <summary>
        /// Used only when UpdateCardsInScrollView eases; values of 0.1 or less make cards snap in
        /// the first frame.
        /// </summary>
        public float CardRepositionTime;

        // Sound
        private AudioEvent soundEventSlideIn = AudioEvent.SlideInShort;
        private AudioEvent soundEventSlideOut = AudioEvent.SlideOutShort;
        
        protected WorldManager _worldManager;
        protected ScrollRectCard.Factory _scrollRectCardFactory;
        protected HintsManager _hintsManager;
        protected AudioManager _audioManager;
        protected DeviceManager _deviceManager;
        
        [Inject]
        private void Initialise(WorldManager worldManager, ScrollRectCard.Factory scrollRectCardFactory, HintsManager hintsManager, AudioManager audioManager, DeviceManager deviceManager)
        {
            _worldManager = worldManager;
            _scrollRectCardFactory = scrollRectCardFactory;
            _hintsManager = hintsManager;
            _audioManager = audioManager;
            _deviceManager = deviceManager;
        }

        protected void Awake()
        {
            CheckSetup();
        }

        protected virtual void CheckSetup()
        {
            _ScrollRectTransform = GetComponent<RectTransform>();
            
            ContentHolder = transform.SearchForNamedChild("Content", true);
            Contents = ContentHolder.GetComponent<ScrollRectContents>();
            // The back-reference lets Contents read NavigatingToSection before scrolling.
            Contents.ParentScrollRect = this;
            
            _statusText = transform.SearchForNamedChild<Text>("StatusText", true);
            
            // Resets the scroll offset to the left edge every time setup runs, including on each
            // Show.
            ContentHolder.transform.localPosition = new Vector3(0, ContentHolder.transform.localPosition.y, ContentHolder.transform.localPosition.z);
        }
        
        public virtual void FinishedAnimatingIn()
        {
            // Overridden in subclasses
        }
        
        public void AnimateScrollViewIn()
        {
            _audioManager.PlaySFX(soundEventSlideIn);
            // Jumping off-screen first makes every slide-in start from the same place.
            AnchoredPosition = new Vector2(AnchoredPosition.x, OffScreenPosition);
            // FinishedAnimatingIn runs when the 0.2-second tween completes; subclasses use it as a
            // hook.
            RectTransform.DOAnchorPosY(OnScreenPosition, .2f).onComplete = FinishedAnimatingIn;
        }
        
        public void AnimateScrollViewOut(UIMenuController uiScrollViewController)
        {
            _audioManager.PlaySFX(soundEventSlideOut);

            if (_worldManager.GetTotalInteractionCount() == 0)
            {
                _hintsManager.DragHint.Hide();
            }
            
            RectTransform.DOAnchorPosY(OffScreenPosition, .2f);
            // The controller is hidden immediately while the slide-out tween is still running.
            uiScrollViewController.Hide();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            Contents.OnEndDrag(eventData);
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            // Unity's object bool conversion is false for null or destroyed cards, so no pull-out
            // checks run without a live selection.
            if (_currentSelected)
            {
                CalculateTakeCard(eventData);
            }
            
            // Contents still receives the drag but will not scroll while its pullingUp flag is
            // true.
            Contents.OnDrag(eventData);
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            Contents.OnPointerDown(eventData);
        }

        public virtual void Show(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            // Re-runs setup in case the container was built inactive; the empty text hides the
            // status label.
            CheckSetup();
            SetStatusText("");
        }
        
        public virtual void Hide()
        {
            // Deactivating first hides each card at once, because Destroy only takes effect at the
            // end of the frame.
            foreach (var rectToDestroy in _cardRectTransformList)
            {
                rectToDestroy.gameObject.SetActive(false);
                Destroy(rectToDestroy.gameObject);
            }
            
            _cardRectTransformList.Clear();
            
            gameObject.SetActive(false);
        }

        public virtual void BuildContents(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            // Get all child objects and store the RectTransforms to make moving them easier.
            FindAllContents();
            
            // Position them within the contents rect
            UpdateCardsInScrollView(false);
        }
        
        public void SetStatusText(string text)
        {
            // An empty string hides the label object instead of showing blank text.
            if (text == "")
            {
                _statusText.gameObject.SetActive(false);
                return;
            }

            _statusText.gameObject.SetActive(true);
            _statusText.text = text;
        }
        
        /// <summary>
        /// Uses only the vertical distance from the press point. With Max 200 and Stretch 100, a
        /// distance of 250 removes the card, 150 calls Stretch(150, 100, 200), and 80 does nothing.
        /// </summary>
        private void CalculateTakeCard(PointerEventData eventData)
        {
            // initialize world scaler and convert position to mobile space
            Vector2 eventWorldPosition = Camera.main.ScreenToWorldPoint(eventData.position) * 127.5f;

            // final difference vector
            Vector2 difference = Contents.startPos - eventWorldPosition;
            difference.x = 0f;
            difference.y = Mathf.Abs(difference.y);

            // check if we are pulling up
            if (CheckPullingUp(difference))
            {
                // take off card check
                if (CheckHeightLimit(difference.y, MaxYDistanceUntillPickedUp))
                {
                    _audioManager.PlaySFX(_currentSelected.soundEventDragOut);
                    // Clearing the selection afterwards means the rest of this gesture only
                    // scrolls the row.
                    CheckRemoveCurrentFromScrollView(eventData);
                }
                // stretch card check
                else if (CheckHeightLimit(difference.y, StartStretchDistance))
                {
                    _currentSelected.Stretch(difference.y, StartStretchDistance, MaxYDistanceUntillPickedUp);
                }
            }
            else
            {
                // Lets Contents resume horizontal scrolling.
                Contents.pullingUp = false;
            }
        }
        
        private bool CheckPullingUp(Vector2 difference)
        {
            if (difference.y > 0)
            {
                return true;
            }

            return false;
        }
        
        private bool CheckAngle(Vector2 currentPos, float min, float max)
        {
            // find distance vector
            float x = Mathf.Abs(currentPos.x - Contents.startPos.x);
            float y = Mathf.Abs(currentPos.y - Contents.startPos.y);

            // calculate distance
            float distance = Mathf.Pow(x, 2) + Mathf.Pow(y, 2);
            distance = Mathf.Sqrt(distance);

            // calculate the sin of the triangle
            float temp = y / distance;
            temp = Mathf.Asin(temp);
            temp *= 100f;

            // check if the degrees are in the bracket
            if (temp > min && temp < max)
            {
                return true;
            }

            return false;
        }
        private bool CheckHeightLimit(float distance, float distanceToCheck)
        {
            if (distance > distanceToCheck)
            {
                return true;
            }

            return false;
        }
        private void CheckRemoveCurrentFromScrollView(PointerEventData data)
        {
            // After RemoveCard, the subclass hook below is notified.
            _currentSelected.RemoveCard(data);
            _currentSelected = null;
            
            CardWasDraggedOut();
        }
        
        protected virtual void CardWasDraggedOut()
        {
            
        }

        /// <summary>
        /// Only active children are kept; every child must carry a RectTransform.
        /// </summary>
        private void FindAllContents()
        {
            _cardRectTransformList.Clear();

            int numRectTransforms = ContentHolder.childCount;

            for (int i = 0; i < numRectTransforms; i++)
            {
                RectTransform currentRectTransform = ContentHolder.GetChild(i).GetComponent<RectTransform>();

                if (currentRectTransform.gameObject.activeSelf)
                    _cardRectTransformList.Add(currentRectTransform);
            }
        }

        /// <summary>
        /// Cards are laid out left to right from the container's x minus half its width. With width
        /// 800 at x 0, cards 200 wide and a cushion of 25, the centres are -275, -50 and 175.
        /// </summary>
        public void UpdateCardsInScrollView(bool easeIn = false)
        {
            float timeToTake = 0f;

            if (easeIn == true)
            {
                timeToTake = CardRepositionTime;
            }

            int numRectTransforms = _cardRectTransformList.Count;
            Vector2 contentPos = transform.position;
            contentPos.x -= _ScrollRectTransform.rect.width / 2;

            int activeCount = 0;

            // Stops cards being wobbly if two or more cards are added at the same time.
            if (MoveRoutine != null)
            {
                // Stops the previous layout's last card move so that it does not fight the new
                // target.
                StopCoroutine(MoveRoutine);
            }

            for (int i = 0; i < numRectTransforms; i++)
            {
                if (_cardRectTransformList[i].gameObject.activeSelf)
                {
                    // Get the width of all objects preceeding.
                    if (activeCount == 0)
                    {
                        activeCount++;
                        contentPos.x += _cardRectTransformList[i].rect.width / 2 + WallCushioning;
                    }
                    else
                    {
                        contentPos.x += _cardRectTransformList[i].rect.width + WallCushioning;
                    }

                    // y comes from the container's position, so every card shares one row height.
                    MoveRoutine = StartCoroutine(MoveToNewPosition(_cardRectTransformList[i].gameObject, contentPos, timeToTake, true));
                }
            }

            if (_cardRectTransformList.Count > 0)
            {
                // Continuing the example, the last centre of 175 gives -(175 - 400 + 125) = 100,
                // which is positive, so the limit is 0 and there is no scrolling. Five cards put
                // the last centre at 625, which gives -350: the content may then shift 350 units
                // left.
                float totalX = -(contentPos.x - (_ScrollRectTransform.rect.width / 2) + (_cardRectTransformList[0].rect.width / 2 + WallCushioning));
                if (totalX < 0)
                {
                    Contents.MaxScrollWidth = totalX;
                }
                else
                {
                    Contents.MaxScrollWidth = 0;
                }
            }
        }
        
        /// <summary>
        /// Every listed card must have a ScrollRectCard; all cards matching the id are refreshed,
        /// not just the first.
        /// </summary>
        public void UpdateCardForID(string id)
        {
            foreach(var item in _cardRectTransformList)
            {
                var sr = item.GetComponent<ScrollRectCard>();

                if (sr.ItemInstance.ItemID == id)
                {
                    sr.RefreshCardFields();
                }
            }
        }

        /// <summary>
        /// Each frame it lerps from the current position with a growing t, so motion eases out and
        /// lands exactly once t reaches 1. Unity's Vector3 != compares approximately, which is what
        /// ends the loop.
        /// </summary>
        private IEnumerator MoveToNewPosition(GameObject objectToMove, Vector2 finalPosition, float timeToTake, bool local)
        {
            float currentTime = 0f;

            if (timeToTake <= 0.1f)
            {
                currentTime = 1f;
            }

            // Move in local space.
            if (local)
            {
                Vector3 currentPos = objectToMove.transform.localPosition;
                Vector3 startPos = currentPos;

                while (currentPos != (Vector3)finalPosition)
                {
                    currentPos.x = Mathf.Lerp(objectToMove.transform.localPosition.x, finalPosition.x, currentTime);
                    currentPos.y = Mathf.Lerp(objectToMove.transform.localPosition.y, finalPosition.y, currentTime);
                    objectToMove.transform.localPosition = currentPos;

                    if (currentTime < 1f)
                    {
                        // For example, with timeToTake 0.5 at 60 fps, t grows by about 0.033 a
                        // frame and reaches 1 after about 30 frames.
                        currentTime += Time.deltaTime / timeToTake;
                    }

                    yield return null;
                }
            }
            
            yield return null;
        }
    }
}
