/*
 * Moves a game object either straight to a point or along a path planned by its NavigationAgent.
 * The movement runs frame by frame in coroutines, and arrival is reported through
 * OnDestinationReached, which Awake wires to the AI's BehaviourHasReachedTarget. Every move
 * request and CancelMove first releases the agent's last reserved destination and stops every
 * coroutine in _moveRoutines, so only the newest move keeps running. Awake registers the object
 * for game ticks, Tick forwards the frame time to the AI, and OnDestroy unregisters it. The rest
 * toggles renderers, colliders and a generated shadow for furniture and snapshot modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatCafe.AI;
using CatCafe.CameraControl;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.Navigation;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
    public class BehaviourBase : InteractableBehaviour, IGameTickable
    {
        public delegate void OnDestinationReachedHandler();

        /// <summary>
        /// GenerateShadow calls this factory again each time it runs, after destroying any shadow
        /// already made.
        /// </summary>
        [Inject] private ShadowBehaviour.Factory _shadowFactory;
        [Inject] protected StartableManager _startableManager;
 
        /// <summary>
        /// Stays null until GenerateShadow runs, and the shadow helpers skip their work while it is
        /// null.
        /// </summary>
        protected ShadowBehaviour _shadow;
        protected Camera MainCamera;
        /// <summary>
        /// Set false when a move coroutine starts and true when it ends, so it stays false after
        /// CancelMove or a superseded move. MoveToPoint sets it after invoking
        /// OnDestinationReached, and the other coroutines set it before, so handlers see different
        /// values depending on the route taken.
        /// </summary>
        public bool HasReachedTarget { get; private set; }
        
        /// <summary>
        /// A public field rather than an event, so Awake's assignment replaces anything stored
        /// earlier and any caller can overwrite it.
        /// </summary>
        public OnDestinationReachedHandler OnDestinationReached;
        
        public ItemInstance ItemInstance;

        public AIBase AI;
        public NavigationAgent NavigationAgent;
        public NavigationObstacle NavigationObstacle;
        public SnapToGrid SnapToGrid;

        #region locals
        /// <summary>
        /// Heading in radians that is turned into the direction (sin h, -cos h) through
        /// ANGLE_CORRECTION, so h = 0 points down and h = π/2 points right.
        /// </summary>
        private float _facingDirection;
        private readonly float _turnSpeed = 0.1f;
        /// <summary>
        /// Compared against squared distance, so a waypoint counts as reached within about 0.55
        /// units (√0.3).
        /// </summary>
        private readonly float _sqrTurnDistance = 0.3f;
        private const float ANGLE_CORRECTION = Mathf.PI / 2f;
        
        private CameraPanner _cameraPanner;
        
        /// <summary>
        /// Units per second before moveSpeedModifier is applied, so Run with a modifier of 1.5
        /// covers 3.15 units a second. A MovementType missing from the table throws
        /// KeyNotFoundException mid-move.
        /// </summary>
        public Dictionary<MovementType, float> MovementTypesToSpeeds = new Dictionary<MovementType, float>
        {
            { MovementType.Walk, 1f },
            { MovementType.Run, 2.1f },
            { MovementType.Crawl, 0.6f }
        };
        /// <summary>
        /// Holds the outer move coroutine plus every nested one it starts, because stopping a
        /// coroutine in Unity does not stop the coroutines it started with StartCoroutine.
        /// </summary>
        private List<Coroutine> _moveRoutines = new List<Coroutine>();

        public bool IsSelected;
        #endregion
        
        protected virtual void Awake()
        {
            OnDestinationReached = HandleOnDestinationReached;

            MainCamera = Camera.main;

            // CameraPanner is looked up once here, and SwitchInputToCameraPanner relies on it
            // having been found under the main camera.
            _cameraPanner = MainCamera.GetComponentInChildren<CameraPanner>(); 
            
            // Paired with the unregister call in OnDestroy, so Tick only runs while the object
            // exists.
            _startableManager.RegisterForTickUpdates(this);
        }
        
        public virtual void Tick()
        {
            if (AI != null)
                AI.Tick(Time.deltaTime);
        }
        
        private void HandleOnDestinationReached()
        {
            // Assumes AI is assigned by the time any move completes. Tick, by contrast, tolerates
            // a null AI.
            AI.BehaviourHasReachedTarget();
        }

        public void RefreshNavigation()
        {
            NavigationAgent.ReserveCurrentPosition();
        }

        public void BeginMoveToPoint(Vector2 point, MovementType movementType, bool forceMove, float moveSpeedModifier)
        {
            BeginMoveToPoint(point, movementType, forceMove, moveSpeedModifier, false);
        }
        
        public void BeginMoveToPoint(Vector2 point, MovementType movementType, bool forceMove, float moveSpeedModifier, bool nextBest)
        {
            // Stop moving to a previous point if we are doing so, allows for changes of point in real time
            if (NavigationAgent != null)
                NavigationAgent.UnreserveLastDestination();

            foreach (var moveRoutine in _moveRoutines)
            {
                if (moveRoutine != null)
                    StopCoroutine(moveRoutine);
            }
            _moveRoutines.Clear();
            
            // With no agent, or when forced, the object slides in a straight line with no
            // pathfinding and no reservation.
            if (NavigationAgent == null || forceMove)
            {
                _moveRoutines.Add(StartCoroutine(MoveToPoint(point, movementType, moveSpeedModifier)));
            }
            else
            {
                _moveRoutines.Add(StartCoroutine(NavigateToPoint(point, movementType, moveSpeedModifier, nextBest)));
            }
        }
        
        private IEnumerator MoveToPoint(Vector2 targetPoint, MovementType movementType, float moveSpeedModifier)
        {
            HasReachedTarget = false;

            // Added to the list so that a later BeginMoveToPoint or CancelMove also stops this
            // inner loop, not just the waiting outer coroutine.
            Coroutine curRoutine = StartCoroutine(MoveRoutine(targetPoint, movementType, moveSpeedModifier));
            
            _moveRoutines.Add(curRoutine);
            
            yield return curRoutine;
            
            OnDestinationReached();

            HasReachedTarget = true;
        }
        
        private IEnumerator MoveRoutine(Vector2 targetPoint, MovementType movementType, float moveSpeedModifier)
        {
            // MoveTowards never overshoots, so the last step lands exactly on the target and the
            // loop ends.
            while ((targetPoint - (Vector2)gameObject.transform.position).magnitude > 0.00001f)
            {
                Vector2 newLocalPos = Vector2.MoveTowards(gameObject.transform.position, targetPoint,
                    MovementTypesToSpeeds[movementType] * moveSpeedModifier * Time.deltaTime);

                // Only x and y change; z is carried over from the current position.
                gameObject.transform.position = new Vector3(newLocalPos.x, newLocalPos.y, gameObject.transform.position.z);

                Debug.DrawLine(gameObject.transform.position, targetPoint, Color.green);
                
                float xDelta = (targetPoint - (Vector2)gameObject.transform.position).x;

                // When the remaining horizontal distance is zero, for example on arrival or on a
                // purely vertical step, the previous facing is kept instead of flipping.
                if (xDelta > float.Epsilon || xDelta < -float.Epsilon)
                {
                    AI.Animator.SetFaceLeft((targetPoint - (Vector2)gameObject.transform.position).x < 0);
                }

                yield return null;
            }
        }
        
        private IEnumerator NavigateToPoint(Vector2 targetPoint, MovementType movementType, float moveSpeedModifier, bool nextBest)
        {
            HasReachedTarget = false;
            
            // The agent stores the path internally, and GetPathLength, GetPoint and
            // PeekDestination all read from that stored path.
            NavigationAgent.PathToPoint(targetPoint, nextBest);

            var pathLength = NavigationAgent.GetPathLength();

            var currentTarget = NavigationAgent.GetPoint(0);
            
            // Starting heading pointing at the first waypoint. With the object at (0,0) and the
            // waypoint at (1,0), the vector is (-1,0), SignedAngle gives +90°, so h = π/2, which
            // gives the direction (1,0).
            _facingDirection = Vector2.SignedAngle(Vector2.up, transform.localPosition - (Vector3) currentTarget) * Mathf.Deg2Rad;

            for (int i = 0; i < pathLength; i++)
            {
                currentTarget = NavigationAgent.GetPoint(i);
                
                // Steering works in localPosition, while MoveRoutine works in world position.
                while (((Vector2)transform.localPosition - currentTarget).sqrMagnitude > _sqrTurnDistance)
                {
                    var targetDirectionVec = ((Vector3)currentTarget - transform.localPosition);
                    
                    // Unit vector of the current heading, measured against the target direction to
                    // get the turn amount.
                    var x = Mathf.Cos(_facingDirection - ANGLE_CORRECTION);
                    var y = Mathf.Sin(_facingDirection - ANGLE_CORRECTION);

                    // SignedAngle returns degrees, which the turn step adds to the heading in
                    // radians: that is the tuned turn rate.
                    var angleDiff = Vector2.SignedAngle(new Vector2(x,y), targetDirectionVec);

                    // Each frame the heading closes 0.1 × deltaTime of the remaining angle in
                    // degrees, taken as radians: at 60 fps about 10% of the gap.
                    _facingDirection += angleDiff * _turnSpeed * Time.deltaTime;
                    
                    var nextX = Mathf.Cos(_facingDirection - ANGLE_CORRECTION);
                    var nextY = Mathf.Sin(_facingDirection - ANGLE_CORRECTION);

                    var nextDirection = new Vector3(nextX, nextY, 0);
                    
                    var speed = MovementTypesToSpeeds[movementType];
                    
                    // The object moves along its smoothed heading rather than straight at the
                    // waypoint, so paths curve around corners at a constant speed.
                    Vector3 movement = new Vector3(
                        transform.localPosition.x + speed * moveSpeedModifier * nextX * Time.deltaTime,
                        transform.localPosition.y + speed * moveSpeedModifier * nextY * Time.deltaTime,
                        transform.localPosition.z);

                    transform.localPosition = movement;
                    
                    float xDelta = nextDirection.x;

                    if (xDelta > float.Epsilon || xDelta < -float.Epsilon)
                    {
                        AI.Animator.SetFaceLeft(nextDirection.x < 0);
                    }
                    
                    // Debug Stuff
                    NavigationAgent.DrawPath();
                    
                    Debug.DrawLine(transform.localPosition, transform.localPosition + nextDirection * 0.5f, Color.cyan);
                    
                    yield return null;
                }
            }

            // The steering loop stops up to about 0.55 units short of each waypoint, so a straight
            // MoveRoutine finishes exactly on the destination.
            var coroutine = StartCoroutine(MoveRoutine(NavigationAgent.PeekDestination(), movementType, moveSpeedModifier));
            
            _moveRoutines.Add(coroutine);
            
            yield return coroutine;

            HasReachedTarget = true;
            OnDestinationReached();
        }
        
        public void MoveToClosestFreeSpace()
        {
            MoveToClosestFreeSpace(MovementType.Walk, 1.0f);
        }
        
        public void MoveToClosestFreeSpace(MovementType movementType, float moveSpeedModifier)
        {
            // Stop moving to a previous point if we are doing so, allows for changes of point in real time
            if (NavigationAgent != null)
                NavigationAgent.UnreserveLastDestination();

            foreach (var moveRoutine in _moveRoutines)
            {
                if (moveRoutine != null)
                    StopCoroutine(moveRoutine);
            }
            _moveRoutines.Clear();
            
            _moveRoutines.Add(StartCoroutine(PathToClosestFreeSpace(movementType, moveSpeedModifier)));
        }
        
        private IEnumerator PathToClosestFreeSpace(MovementType movementType, float moveSpeedModifier)
        {
            HasReachedTarget = false;
            
            // The agent plans the route; GetNextPoint then yields its points one by one until
            // HasNextPoint is false.
            NavigationAgent.PathToClosestFreeSpace();

            // Each path point is walked in turn with MoveRoutine, so OnDestinationReached
            // fires only once, after the last point.
            while (NavigationAgent.HasNextPoint())
            {
                var point = NavigationAgent.GetNextPoint();
                
                var pointRoutine = StartCoroutine(MoveRoutine(point, movementType, moveSpeedModifier));
                _moveRoutines.Add(pointRoutine);
                yield return pointRoutine;
            }
            
            HasReachedTarget = true;
            OnDestinationReached();
        }

        /// <summary>
        /// Re-reserving the current position keeps the stopped object's cell held. Neither
        /// OnDestinationReached nor HasReachedTarget = true happens on a cancel.
        /// </summary>
        public void CancelMove()
        {
            if (NavigationAgent != null)
            {
                NavigationAgent.UnreserveLastDestination();
                NavigationAgent.ReserveCurrentPosition();   
            }

            foreach (var moveRoutine in _moveRoutines)
            {
                if (moveRoutine != null)
                    StopCoroutine(moveRoutine);
            }
            _moveRoutines.Clear();
        }

        /// <summary>
        /// Furniture mode hides both renderers and colliders, so the object can neither be seen nor
        /// clicked.
        /// </summary>
        public virtual void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            SetRenderersActive(!furnitureModeSet);
            SetCollidersActive(!furnitureModeSet);
        }
        
        /// <summary>
        /// Snapshot mode only disables clicking; the object stays visible.
        /// </summary>
        public virtual void HandleSnapshotModeEntered(object sender, EventArgs e)
        {
            SetCollidersActive(false);
        }
        
        public virtual void HandleSnapshotModeExited(object sender, EventArgs e)
        {
            SetCollidersActive(true);
        }
        
        public virtual void SetRenderersActive(bool active)
        {
            // GetComponentsInChildren without includeInactive skips inactive children, so their
            // renderers keep whatever state they had.
            var meshRenderers = GetComponentsInChildren<MeshRenderer>();

            foreach (var curRenderer in meshRenderers)
            {
                curRenderer.enabled = active;
            }

            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            
            foreach (var curRenderer in spriteRenderers)
            {
                curRenderer.enabled = active;
            }

            if (_shadow != null)
            {
                SetShadowVisible(active);
            }
        }

        public virtual void SetCollidersActive(bool active)
        {
            var colliders = GetComponentsInChildren<Collider2D>();

            foreach (var curCollider in colliders)
            {
                curCollider.enabled = active;
            }
        }
        
        protected void SwitchInputToCameraPanner(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Hands a drag that began on this object to the camera so that the view pans instead.
            _cameraPanner.GrabInProgressDrag(eventData);
        }
        
        public virtual void OnDestroy()
        {
            // UnloadResource and AI.Unsubscribe run only when an AI is assigned; the tick
            // unregistration below always runs.
            if (AI != null)
            {
                UnloadResource();
                AI.Unsubscribe();
            }

            _startableManager.UnregisterForTickUpdates(this);
        }
        
        /// <summary>
        /// Empty hook that subclasses override; OnDestroy calls it only when AI is set.
        /// </summary>
        public virtual void UnloadResource()
        {
            
        }
        
        public void GenerateShadow()
        {
            if (_shadow != null)
            {
                Destroy(_shadow.gameObject);
                _shadow = null;
            }

            _shadow = _shadowFactory.Create();
            // worldPositionStays = false keeps the shadow's local transform, so it sits at the
            // parent's origin before the offset below.
            _shadow.transform.SetParent(transform, false);
            _shadow.SetOpacity(0.35f);
            
            // A BoxCollider2D sets the shadow size and a small downward offset. Without one, the
            // shadow gets a fixed 0.9 × 0.4 size at the parent's origin.
            var behaviourCollider = GetComponent<BoxCollider2D>();

            if (behaviourCollider != null)
            {
                _shadow.transform.localPosition = new Vector2(0f, -0.1f);
                _shadow.SetSize(behaviourCollider.size);
            }
            else
            {
                var shadowSize = new Vector2(.9f, .4f);
                _shadow.SetSize(shadowSize);
            }
        }

        public void SetShadowVisible(bool visible)
        {
            if (_shadow != null)
            {
                _shadow.SetShadowVisible(visible);
            }
        }
    }
}
