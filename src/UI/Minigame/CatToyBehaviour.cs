/*
 * Drag handler for the toy in the cat-toy minigame. The first drag records the rest position and
 * starts MoveRoutine, which then runs every frame until the object is destroyed. Each frame it
 * snaps the toy to the target set by the drag callbacks, tilts it by the target angle, and reports
 * three times the distance moved as progress to MinigameCatToy. While dragging, it calls
 * StartPatting at most once per cooldown; after release it calls StopPatting following a short
 * buffer.
 */
using System;
using System.Collections;
using Coffee.UIEffects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CatCafe.UI.Minigame
{
    public class CatToyBehaviour : Behaviours.InteractableBehaviour
    {
        private MinigameCatToy _minigameGroomCat;
        
        /// <summary>
        /// Halves the angle from the rest position, so a 60 degree offset tilts the toy 30 degrees.
        /// </summary>
        private const float AngleMultiplier = 0.5f;

        private Vector2 _startPosition;
        private bool _startPositionSet = false;
        private Vector2 _offset;
        private Vector2 _targetPosition;
        private Vector2 _previousFramePosition;
        private float _targetAngle;
        private float _rotationalInertia = 0;
        private Coroutine _moveRoutine;
        private Camera _mainCamera;
        private float _accumulatedDistance;
        private bool _isDragging;

        private Coroutine _startPattingCoroutine;
        private Coroutine _stopPattingCoroutine;

        private DateTime _nextAvailableStartPatTime;

        /// <summary>
        /// Seconds after release before StopPatting is called.
        /// </summary>
        private float _patTimeoutBuffer = 0.3f;
        /// <summary>
        /// Minimum seconds between StartPatting calls.
        /// </summary>
        private float _beginPatCooldown = 0.2f;
        
        public override void OnBeginDrag(PointerEventData data)
        {
            base.OnBeginDrag(data);
            
            var position = (Vector2) _mainCamera.ScreenToWorldPoint(data.position);
            // Keeps the grab point under the finger: the target is the pointer position plus this
            // offset.
            _offset = (Vector2) transform.position - position;

            _isDragging = true;
            // Only the first drag sets the rest position and starts the routine; later drags reuse
            // both.
            if (!_startPositionSet)
            {
                _startPositionSet = true;
                _startPosition = transform.position;
                _targetPosition = _startPosition;
                _previousFramePosition = _startPosition;
                _moveRoutine = StartCoroutine(MoveRoutine());
            }
        }

        public override void OnDrag(PointerEventData data)
        {
            base.OnDrag(data);
            
            var position = (Vector2) _mainCamera.ScreenToWorldPoint(data.position);
            _targetPosition =  position + _offset;

            _targetAngle = GetAngleForCurrentPosition();
        }

        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);
            
            var position = (Vector2) _mainCamera.ScreenToWorldPoint(data.position);
            // Release sends the toy back to rest upright. MoveRoutine jumps it there on its next
            // frame, and that jump counts as progress too.
            _targetPosition = _startPosition;
            _targetAngle = 0;
            _isDragging = false;
        }

        private void Awake()
        {
            _minigameGroomCat = GetComponentInParent<MinigameCatToy>();
        }

        protected override void Start()
        {
            base.Start();
            _mainCamera = Camera.main;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        private float GetAngleForCurrentPosition()
        {
            // Uses the toy's current position, which is one frame behind the drag target, and
            // treats a world y below 0 as 0. A toy straight to the right of its rest point gives
            // SignedAngle(up, right) = -90, so it tilts -45 degrees.
            var v1 = new Vector2(transform.position.x, transform.position.y > 0 ? transform.position.y : 0);
            var v2 = v1 - _startPosition;

            return Vector2.SignedAngle(Vector2.up, v2) * AngleMultiplier;
        }

        private IEnumerator MoveRoutine()
        {
            while (true)
            {
                transform.position = _targetPosition;
                float distanceDelta = ((Vector2) transform.position - _previousFramePosition).magnitude;
                _minigameGroomCat.AddProgress(distanceDelta * 3);
                _accumulatedDistance += distanceDelta;

                transform.rotation = Quaternion.Euler(0, 0, _targetAngle);

                _previousFramePosition = transform.position;

                if (_isDragging)
                {
                    // Restarts DelayPat on each dragging frame once the cooldown has passed.
                    // DelayPat calls StartPatting at once, so with the 0.2 second cooldown a
                    // steady drag calls it about five times a second.
                    if (_startPattingCoroutine != null)
                    {
                        StopCoroutine(_startPattingCoroutine);
                    }
                    
                    if(DateTime.Now > _nextAvailableStartPatTime)
                        _startPattingCoroutine = StartCoroutine(DelayPat());

                    // Dragging again cancels a pending StopPatting.
                    if (_stopPattingCoroutine != null)
                    {
                        StopCoroutine(_stopPattingCoroutine);
                        _stopPattingCoroutine = null;
                    }
                }
                else if (_stopPattingCoroutine == null)
                {
                    // The field stays set after the delay runs and is only cleared when dragging
                    // resumes, so StopPatting is scheduled once per release.
                    _stopPattingCoroutine = StartCoroutine(DelayReturnToIdle());
                }

                yield return null;
            }
        }

        private IEnumerator DelayReturnToIdle()
        {
            yield return new WaitForSeconds(_patTimeoutBuffer);
            _minigameGroomCat.StopPatting();
        }

        private IEnumerator DelayPat()
        {
            _minigameGroomCat.StartPatting();
            _nextAvailableStartPatTime = DateTime.Now + TimeSpan.FromSeconds(_beginPatCooldown);

            yield return null;
        }
    }
}
