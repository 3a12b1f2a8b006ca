/*
 * Drives a resizable snapshot frame on the snapshot canvas. The player drags it in Small or Medium
 * size, and each drag is clamped so the whole frame stays inside the camera view. Choosing Large
 * remembers the previous size, records the screen size and fires OnSnapshotTaken at once.
 * SnapshotUIBehaviour's ready and complete callbacks hide and restore the corner and guidance
 * overlays, and completion shrinks a Large frame back to the size it had before.
 */
using DG.Tweening;
using Zenject;
using Runaway.Extensions;
using CatCafe.Behaviours;
using CatCafe.Instances;
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CatCafe.SnapshotSharing
{
	public class SnapshotWidget : BehaviourBase
	{
        public delegate void SnapshotTakenHandler(SnapshotWidget snapshotWidget);

        /// <summary>
        /// Invoked directly by SnapshotTaken, so Awake adds an empty handler to give it at least
        /// one target before any subscriber arrives.
        /// </summary>
        public SnapshotTakenHandler OnSnapshotTaken;

        public SnapshotCameraSize CurrentSize = SnapshotCameraSize.Medium;
        /// <summary>
        /// Holds the size to return to after a Large capture. Only SetToCameraSize writes it, and
        /// only when switching to Large.
        /// </summary>
        public SnapshotCameraSize _previousSize = SnapshotCameraSize.Medium;

        public Canvas RootCanvas;
        public Canvas ParentCanvas;
        public RectTransform RootRect;

        /// <summary>
        /// Has a setter, unlike the other sizes, because a Large request overwrites it with the
        /// current Screen.width and Screen.height.
        /// </summary>
        public Vector2 LargeDimensions { get; set; } = new Vector2(720, 1280);
        public Vector2 MediumDimensions { get; } = new Vector2(403, 309);
        public Vector2 SmallDimensions { get; } = new Vector2(290, 209);

        [Inject]
        CatCafe.Managers.ExpansionManager _expansionManager;
		
		// - - - - - - Private Members - - - - - -

		bool _isDragging = false;
        Camera _mainCamera;
        private Transform _maskTransform;

        private Transform _cornersTransform;
        private Transform _guidanceTransform;

		// - - - - - - Unity Methods - - - - - -

        protected override void Awake()
        {
            base.Awake();
            // References must be found before Start calls SetToCameraSize, which reads RootRect
            // and _maskTransform.
            GetReferences();

            OnSnapshotTaken += OnSnapshotTakenHandlerEmpty;
        }

        protected override void Start()
        {
            base.Start();
            SetToCameraSize(SnapshotCameraSize.Medium);
        }

        // - - - - - - Public Methods - - - - - -

        // Each managed snapshot widget needs to be setup referencing the snapshot ready and completion callbacks to handle showing/hiding overlays
        // If there are multiple snapshot widgets, but only one overlay, we can keep this generic here
        public void SetupWithManager(SnapshotUIBehaviour snapshotUIBehaviour)
        {
            snapshotUIBehaviour.OnSnapshotReady += HandleSnapshotReady;
            snapshotUIBehaviour.OnSnapshotComplete += HandleSnapshotComplete;
        }

        private void GetReferences()
        {
            RootRect = GetComponent<RectTransform>();
            // Looks these objects up by name in the scene, so renaming SnapshotCanvas,
            // ResizableCanvas, Mask, Corners or Guidance breaks the lookup.
            RootCanvas = GameObject.Find("SnapshotCanvas").GetComponent<Canvas>();

            ParentCanvas = RootCanvas.transform.SearchForNamedChild<Canvas>("ResizableCanvas");

            _mainCamera = Camera.main;
            _maskTransform = transform.SearchForNamedChild("Mask");
            _cornersTransform = transform.SearchForNamedChild("Corners");
            _guidanceTransform = transform.SearchForNamedChild("Guidance");
        }
        
        public void OnSnapshotTakenHandlerEmpty(SnapshotWidget snapshotWidget)
        {
        }

        #region - - - - - - Dragging - - - - - -

        public override void OnBeginDrag(PointerEventData data)
        {
            _isDragging = true;
        }

        public override void OnEndDrag(PointerEventData data)
        {
            _isDragging = false;
        }

        public override void OnDrag(PointerEventData data)
        {          
            // The flag is set by OnBeginDrag and cleared by OnEndDrag, so drag events that arrive
            // outside a begun drag are ignored.
            if (_isDragging)
            {
                Vector2 desiredPos = _mainCamera.ScreenToWorldPoint(data.position);
                // A Large frame is not moved by dragging.
                if (CurrentSize != SnapshotCameraSize.Large)
                {
                    MoveToNearestValidPosition(desiredPos);
                }
            }
        }

        void MoveToNearestValidPosition(Vector2 desiredPos)
        {
            Vector2 nearestValidPos = GetNearestValidDragLocation(desiredPos);
            // Tweens towards the clamped point over 0.075 s instead of snapping, and a new tween
            // starts on every drag event.
            transform.DOMove(nearestValidPos, 0.075f);
        }

        /// <summary>
        /// Works in viewport space (0 to 1 on both axes) and clamps the frame centre so the frame's
        /// edges stay inside the view. Half the rect size times the canvas scale factor gives the
        /// half-extent in screen pixels, which is converted to a viewport fraction.
        /// </summary>
        private Vector2 GetNearestValidDragLocation(Vector2 targetPos)
        {
            //Get stuff we need for the Maths!
            var halfRects = RootRect.rect;

            float widthOfScreen = (halfRects.width / 2)* ParentCanvas.scaleFactor;
            float heightOfScreen = (halfRects.height / 2) * ParentCanvas.scaleFactor;

            var halfScreenSize = new Vector2(widthOfScreen, heightOfScreen); 
            // For example, a 403-wide Medium rect at scale 1 on a 1080-pixel-wide screen gives
            // 201.5 px, or about 0.187 of the viewport.
            var halfScreenViewportSize = (Vector2)_mainCamera.ScreenToViewportPoint(halfScreenSize);
            var targetPosViewport = (Vector2)_mainCamera.WorldToViewportPoint(targetPos);

            //The Maths
            //We want to get the nearest available viewport point that allows the whole screenshot area to be in-frame.
            float targetPointLeftEdgeDistToRightOfScreen = targetPosViewport.x - halfScreenViewportSize.x;
            float targetPointRightEdgeDistToRightOfScreen = targetPosViewport.x + halfScreenViewportSize.x;
            float targetPointTopEdgeDistToTopOfScreen = targetPosViewport.y - halfScreenViewportSize.y;
            float targetPointBottomEdgeDistToTopOfScreen = targetPosViewport.y + halfScreenViewportSize.y;

            float nearestValidX = targetPosViewport.x;

            //Horizontal Adjustments
            if (targetPointLeftEdgeDistToRightOfScreen < 0)
            {
                nearestValidX = halfScreenViewportSize.x;
            }
            // Checked after the left edge. If the frame is wider than the view, both tests pass
            // and the right-edge clamp wins.
            if (targetPointRightEdgeDistToRightOfScreen > 1)
            {
                nearestValidX = 1 - halfScreenViewportSize.x;
            }


            float nearestValidY = targetPosViewport.y;

            //Vertical Adjustments
            if (targetPointTopEdgeDistToTopOfScreen < 0)
            {
                nearestValidY = halfScreenViewportSize.y;
            }
            if (targetPointBottomEdgeDistToTopOfScreen > 1)
            {
                nearestValidY = 1 - halfScreenViewportSize.y;
            }

            var nearestValidPos = new Vector2(nearestValidX, nearestValidY);
            //Convert back to world coordinates.
            return _mainCamera.ViewportToWorldPoint(nearestValidPos);
        }
        #endregion

        #region - - - - - - Sizing - - - - - -

        public void SetToCameraSize(SnapshotCameraSize cameraSize)
        {
            // Only a switch to Large saves the old size, so repeated Large requests cannot
            // overwrite the remembered Small or Medium size with Large.
            if (cameraSize == SnapshotCameraSize.Large)
            {
                _previousSize = CurrentSize;
            }
            CurrentSize = cameraSize;

            float cornerScaleFactor = 0.75f;

            Vector2 newDimensions = RootRect.sizeDelta;
            Vector2 newCornerScale = _maskTransform.localScale;

            switch (cameraSize)
            {
                case SnapshotCameraSize.Small:
                    newDimensions = SmallDimensions;
                    // The mask scale follows the pixel size at 0.75. For example, Medium 403×309
                    // gives 302.25×231.75.
                    newCornerScale = newDimensions * cornerScaleFactor;
                    break;

                case SnapshotCameraSize.Medium:
                    newDimensions = MediumDimensions;
                    newCornerScale = newDimensions * cornerScaleFactor;
                    break;

                case SnapshotCameraSize.Large:
                    // Large does not resize the rect or mask. It records the screen size, fires
                    // the snapshot and returns before the resize and re-clamp below.
                    LargeDimensions = new Vector2(Screen.width, Screen.height);
                    SnapshotTaken();
                    return;
            }
            
            RootRect.sizeDelta = newDimensions;
            _maskTransform.localScale = newCornerScale;

            if (CurrentSize != SnapshotCameraSize.Large)
            {
                // Re-clamps the current position, because a size change can push the frame's edges
                // past the view.
                MoveToNearestValidPosition(transform.position);
            }
            
        }

        public void JumpToPoint(Vector2 point)
        {
            transform.position = point;
        }

        public void SnapshotTaken()
        {
            // Raises the event before logging, and Awake's empty handler keeps this call from
            // having no target.
            OnSnapshotTaken(this);
            Debug.Log("SNAP!");
        }

        #endregion

        #region - - - - - - Handling UI Overlays - - - - - -

        public void HandleSnapshotReady()
        {
            // Hides the corners and guidance so they do not appear in the captured image.
            _cornersTransform.gameObject.SetActive(false);
            _guidanceTransform.gameObject.SetActive(false);
        }
    
        public void HandleSnapshotComplete(bool fullCafe)
        {
            _cornersTransform.gameObject.SetActive(true);
            _guidanceTransform.gameObject.SetActive(true);

            // put the snapshot border widget back to original size if we were doing the whole cafe
            if (CurrentSize == SnapshotCameraSize.Large)
            {
                SetToCameraSize(_previousSize);
            }
        }

		#endregion
    }
}
