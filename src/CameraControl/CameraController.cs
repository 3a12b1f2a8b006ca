/*
 * Moves the camera smoothly toward a target point set by other code. It keeps the view inside
 * CameraBounds or, when CameraStretchy is set, lets it overshoot the edge by a limited distance.
 * Initialise receives the bounds and device info by injection, and Start then sizes the main
 * camera, computes its half-extents and links the child CameraPanner. Panning calls only change
 * _targetPoint, and while the camera is unlocked the UpdateCamera coroutine eases
 * transform.position toward it every frame.
 */
using System.Collections;
using UnityEngine;
using Zenject;
using CatCafe.Managers;
using UnityEngine.UI;

namespace CatCafe.CameraControl
{
    public class CameraController : MonoBehaviour
    {
        public bool LockCamera;
        public float CameraZLock = -10f;
        public float Damping = 0.05f;
        public float DefaultCameraSize = 5f;
        public float TallCameraSize = 5.8f;
        public bool CameraStretchy;
        public float EdgeStretchDistance = 2f;
        
        private CameraPanner _cameraPanner;
        private CameraBounds _cameraBounds;
        private DeviceManager _deviceManager;
        /// <summary>
        /// When true, stretchy panning throws away the vertical part of each drag.
        /// </summary>
        private bool _onlyHorizontal = true;

        /// <summary>
        /// Half-width and half-height of the view in world units, passed with every point given to
        /// GetClosestInBoundsPoint.
        /// </summary>
        private Vector2 _cameraSize;
        /// <summary>
        /// Where the camera is heading; the panning methods write it and UpdateCamera eases toward
        /// it.
        /// </summary>
        private Vector2 _targetPoint;
        private Vector2 _currentPoint;
        /// <summary>
        /// SmoothDamp velocity carried from frame to frame; it must persist between calls for the
        /// easing to stay continuous.
        /// </summary>
        private Vector2 _currentVelocity;

        [Inject]
        public void Initialise(CameraBounds cameraBounds, DeviceManager deviceManager)
        {
            _cameraBounds = cameraBounds;
            _deviceManager = deviceManager;
        }
        
        private void Start()
        {
            // Reads the injected DeviceManager, so Initialise must have run first.
            if (_deviceManager.IsTallScreen)
            {
                Camera.main.orthographicSize = TallCameraSize;
            }
            else
            {
                Camera.main.orthographicSize = DefaultCameraSize;
            }
            
            
            // orthographicSize is half the view height, so with size 5 on a 1920x1080 screen the
            // half-width is 5 * 1.778 ≈ 8.89 and _cameraSize is (8.89, 5).
            float camH = Camera.main.orthographicSize;
            float camAspectRatio = (float) Screen.width / (float) Screen.height;
            float camWidth = camH * camAspectRatio;
            _cameraSize = new Vector2(camWidth, camH);
            
            // The panner needs this back-reference before any drag reaches it.
            _cameraPanner = GetComponentInChildren<CameraPanner>();
            _cameraPanner.SetCameraController(this);

            SetCameraLocked(LockCamera);
        }

        public Vector2 GetCameraSize()
        {
            return _cameraSize;
        }

        /// <summary>
        /// Locking stops every coroutine on this component; each unlocking call starts another
        /// UpdateCamera loop.
        /// </summary>
        public void SetCameraLocked(bool locked)
        {
            if (locked)
            {
                StopAllCoroutines();
            }
            else
            {
                StartCoroutine(UpdateCamera());
            }
        }
        
        public void PanToPoint(Vector2 targetPoint)
        {
            // Only the target changes here; the running UpdateCamera loop performs the motion.
            _targetPoint = _cameraBounds.GetClosestInBoundsPoint(targetPoint, _cameraSize);
        }
        
        public void PanByVector(Vector2 deltaVector)
        {
            if (CameraStretchy)
            {
                if (_onlyHorizontal) { deltaVector.y = 0; }
                Vector2 pointWithDelta = _targetPoint + deltaVector;
                Vector2 validPoint = _cameraBounds.GetClosestInBoundsPoint(pointWithDelta, _cameraSize);

                Vector2 delta = validPoint - pointWithDelta;
                float deltaMagnitude = delta.magnitude;
                Debug.DrawLine(validPoint, pointWithDelta, Color.yellow, 0.3f);
                
                // Overshoot is applied sideways only: the offset points right unless the dragged
                // point lies left of the clamped one.
                Vector2 directionOffset = Vector2.right * EdgeStretchDistance;
                if (pointWithDelta.x < validPoint.x)
                {
                    directionOffset *= -1;
                }

                // With EdgeStretchDistance 2, a clamped x of 10 and a dragged x of 13, the
                // overshoot is 3, so the target is pinned at x 12; a dragged x of 11.5 is within
                // the limit and the drag applies in full.
                if (deltaMagnitude > EdgeStretchDistance)
                {
                    _targetPoint = validPoint + directionOffset;
                }
                else
                {
                    _targetPoint += deltaVector;
                }
            }
            else
            {
                // Without stretch, every pan is clamped at once.
                _targetPoint = _cameraBounds.GetClosestInBoundsPoint(_targetPoint + deltaVector, _cameraSize);
            }
        }
        
        public void Release()
        {
            // Called when a drag ends; pulling a stretched target back inside the bounds makes the
            // camera ease back.
            _targetPoint = _cameraBounds.GetClosestInBoundsPoint(_targetPoint, _cameraSize);
        }
        
        private IEnumerator UpdateCamera()
        {
            while (true)
            {
                // The real position is read each frame, so moves made to the transform elsewhere
                // are picked up.
                _currentPoint = transform.position;
                Vector2 smoothedPos;
                if (CameraStretchy)
                {
                    // There is no clamp here, so the camera follows a target lying past the
                    // bounds.
                    smoothedPos = Vector2.SmoothDamp(_currentPoint, _targetPoint, ref _currentVelocity, Damping, Mathf.Infinity, Time.deltaTime);
                }
                else
                {
                    Vector2 res = Vector2.SmoothDamp(_currentPoint, _targetPoint, ref _currentVelocity, Damping, Mathf.Infinity, Time.deltaTime);
                    smoothedPos = _cameraBounds.GetClosestInBoundsPoint(res, _cameraSize);
                }
                
                Debug.DrawLine(_currentPoint, _targetPoint, Color.blue, 0.3f);
                Debug.DrawLine(_currentPoint, smoothedPos, Color.red, 0.3f);
                // Z is forced to CameraZLock so the 2D move never changes depth.
                transform.position = new Vector3(smoothedPos.x, smoothedPos.y, CameraZLock);
                // Yields one frame; the loop only ends through StopAllCoroutines or when the
                // object is deactivated or destroyed.
                yield return null;
            }
        }
    }
}
