/*
 * Turns pointer drags on its object into camera pans. Each drag step converts the previous and
 * current screen positions to world points and passes their difference to
 * CameraController.PanByVector, and ending the drag calls Release.
 */
using CatCafe.Behaviours;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CatCafe.CameraControl
{
    public class CameraPanner : InteractableBehaviour
    {
        [HideInInspector]
        private CameraController _cameraController;
        private Camera _mainCamera;
        
        private Vector2 _cameraDragLastPoint;
        
        protected override void Start()
        {
            base.Start();
            _mainCamera = Camera.main;
        }
        
        public void SetCameraController(CameraController cameraController)
        {
            _cameraController = cameraController;
        }

        public override void OnTapStart(PointerEventData data)
        {
            _cameraDragLastPoint = data.position;
        }
        
        public override void OnDrag(PointerEventData data)
        {
            // Last minus current moves the camera opposite to the pointer, so the scene appears to
            // follow it.
            Vector2 deltaVector = _mainCamera.ScreenToWorldPoint(_cameraDragLastPoint) - _mainCamera.ScreenToWorldPoint(data.position);
            _cameraController.PanByVector(deltaVector);
            _cameraDragLastPoint = data.position;
        }

        public override void OnEndDrag(PointerEventData data)
        {
            _cameraController.Release();
        }

        /// <summary>
        /// Takes over a drag already in progress: it records the start point and sets pointerDrag
        /// so later drag events are routed to this object.
        /// </summary>
        public void GrabInProgressDrag(PointerEventData data)
        {
            OnTapStart(data);
            data.pointerDrag = gameObject;
        }
    }
}
