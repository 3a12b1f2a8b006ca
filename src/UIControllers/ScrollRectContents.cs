/*
 * Scrolls the card row horizontally in response to drags forwarded by ScrollRectContainer, keeping
 * its local x between MaxScrollWidth (zero or negative) and 0. GetPress records the press point in
 * the same scaled pointer space that the container uses for pull-out checks. OnDrag then shifts
 * the content by the horizontal pointer change since the last event, unless the container is
 * navigating to a section or a card is being pulled up. On release, CheckBounds first glides on
 * using the last drag step as decaying inertia, then eases the content back if it sits beyond an
 * edge.
 */
using CatCafe.Managers;
using CatCafe.UI.CustomScrollRect;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Vector2 = UnityEngine.Vector2;

namespace CatCafe.UIControllers
{
    public class ScrollRectContents : MonoBehaviour
    {
        // Start.
        private Vector2 currentPos;
        
        // Bounds
        public float MaxScrollWidth = 0f;

        //On press
        [HideInInspector] public Vector2 startPos;
        public ScrollRectContainer ParentScrollRect;

        // drag
        public delegate void OnDragHandler();
        /// <summary>
        /// Initialise subscribes an empty handler, so invoking the event in OnDrag does not throw
        /// for having no listeners.
        /// </summary>
        public event OnDragHandler OnDragEvent;

        //movement variables
        public bool dragging = false;
        /// <summary>
        /// The last in-bounds horizontal drag step, replayed and decayed by UseInertia after
        /// release.
        /// </summary>
        float _inertia;
        public float DampSpeed;

        // Card selecting
        [HideInInspector] public bool pullingUp = false;
        
        private DeviceManager _deviceManager;

        [Inject]
        public void Initialise(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;

            OnDragEvent += HandleOnDragEvent;
        }

        public void HandleOnDragEvent()
        {
            
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (ParentScrollRect.NavigatingToSection == false)
            {
                OnDragEvent();
                dragging = true;

                if (pullingUp == false)
                    MoveContainerToNewPosition(eventData);
            }            
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            StartCoroutine(CheckBounds());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            GetPress(eventData);
        }

        // Get the position of where the drag started.
        public void GetPress(PointerEventData eventData)
        {
            // A new press halts any glide or elastic return still running from the previous
            // release.
            StopAllCoroutines();
            startPos = Camera.main.ScreenToWorldPoint(eventData.position) * 127.5f;
            currentPos = startPos;
        }

        // scroll card
        void MoveContainerToNewPosition(PointerEventData eventData)
        {
            float maxScrollWidth = MaxScrollWidth;

            // Record the current and new drag position
            Vector2 newDragPosition = Camera.main.ScreenToWorldPoint(eventData.position) * 127.5f;

            if (currentPos == newDragPosition)
                return;

            Vector2 distanceToMove = (newDragPosition - currentPos);
            // Only horizontal motion scrolls; vertical motion is left to the container's pull-out
            // check.
            distanceToMove.y = 0f;
            
            Vector3 targetLocalPosition = transform.localPosition + (Vector3) distanceToMove;
            
            // Check if move will be in bounds
            if (targetLocalPosition.x > maxScrollWidth && targetLocalPosition.x < 0f)
            {
                _inertia = distanceToMove.x;
                transform.localPosition = targetLocalPosition;
                currentPos = newDragPosition;
            }
            else
            {
                if (targetLocalPosition.x <= maxScrollWidth)
                    targetLocalPosition.x = maxScrollWidth;
                
                if (targetLocalPosition.x >= 0f)
                    targetLocalPosition.x = 0f;
                
                transform.localPosition = targetLocalPosition;
                currentPos = newDragPosition;
            }
        }

        #region Check Bounds

        public System.Collections.IEnumerator CheckBounds()
        {
            float widthToUse = MaxScrollWidth;

            // The edge check waits until the inertia glide has finished.
            yield return StartCoroutine(UseInertia());

            // When x already lies between the limit and 0, neither branch breaks, so the loop
            // keeps checking every frame until the next press stops it.
            while (true)
            {
                if (transform.localPosition.x > 0)
                {
                    if (returnToZeroFromLeft())
                        break;
                }
                else if (transform.localPosition.x < widthToUse)
                {
                    if (returnToZeroFromRight())
                        break;
                }
                yield return null;
            }
        }

        System.Collections.IEnumerator UseInertia()
        {
            // Each frame moves the content by 1.4 × _inertia and shrinks _inertia by 2.5 ×
            // deltaTime of itself; at 60 fps a value of 10 becomes about 9.58. Below 0.5 in
            // magnitude, the content stops moving while the decay continues.
            while (System.Math.Abs(_inertia) > float.Epsilon)
            {
                Vector2 inertiaPosition = new Vector2(currentPos.x + _inertia, currentPos.y);

                if (Mathf.Abs(_inertia) < .5f)
                {
                    inertiaPosition = currentPos;
                }

                if (currentPos == inertiaPosition)
                {
                    dragging = false;
                    StopCoroutine(UseInertia());
                }
                
                Vector2 distanceToMove = (inertiaPosition - currentPos);
                distanceToMove.y = 0f;
                distanceToMove *= 1.4f;
                
                Vector3 targetLocalPosition = transform.localPosition + (Vector3) distanceToMove;
                
                // Check if move will be in bounds
                if (targetLocalPosition.x > MaxScrollWidth && targetLocalPosition.x < 0)
                {
                    transform.localPosition = targetLocalPosition;
                    currentPos = inertiaPosition;
                    
                    if (_inertia > 0)
                    {
                        // The clamps below prevent the decay step from flipping the sign on a long
                        // frame.
                        _inertia -= (_inertia / 2) * Time.deltaTime * 5f;
                        if (_inertia <= 0)
                        {
                            _inertia = 0;
                        }
                    }
                    else
                    {
                        _inertia += -(_inertia / 2) * Time.deltaTime * 5f;
                        if (_inertia >= 0)
                        {
                            _inertia = 0;
                        }
                    }
                }
                else
                {
                    // Reset inertia in case we exit edge of area
                    _inertia = 0f;
                    
                    if (targetLocalPosition.x <= MaxScrollWidth)
                        targetLocalPosition.x = MaxScrollWidth;
                    
                    if (targetLocalPosition.x >= 0)
                        targetLocalPosition.x = 0;
                    
                    transform.localPosition = targetLocalPosition;
                    currentPos = inertiaPosition;
                }

                yield return null;
            }
            
            dragging = false;
        }

        public void ResetInertia()
        {
            _inertia = 0f;
        }

        /// <summary>
        /// Units per second for the elastic return toward the edge.
        /// </summary>
        public float elasticSpeed = 100f;
        /// <summary>
        /// Moves left each frame until x drops below 40, then snaps to (40, -100, 0), overwriting y
        /// and z as well.
        /// </summary>
        bool returnToZeroFromLeft()
        {
            transform.localPosition -= new Vector3(elasticSpeed * Time.deltaTime, 0f, 0f);
            if (transform.localPosition.x < 40f)
            {
                transform.localPosition = new Vector3(40f, -100f, 0f);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves right each frame until x passes MaxScrollWidth, then snaps to x = MaxScrollWidth
        /// with y -100 and z 0.
        /// </summary>
        bool returnToZeroFromRight()
        {
            float maxScrollWidth = MaxScrollWidth;

            transform.localPosition += new Vector3(elasticSpeed * Time.deltaTime, 0f, 0f);
            if (transform.localPosition.x > maxScrollWidth)
            {
                transform.localPosition = new Vector3(maxScrollWidth, -100f, 0f);
                return true;
            }
            return false;
        }
        #endregion
    }
}
