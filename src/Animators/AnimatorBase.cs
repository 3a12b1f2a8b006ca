/*
 * Drives a Spine skeleton for a scene object by mapping a mode to a randomly chosen looping pose
 * on track 0, sometimes preceded by a lead-in "pre" animation. A coroutine periodically plays an
 * idle "tick" variation of the current pose and then returns to it. Subclasses fill the four
 * lookup dictionaries and set SkeletonAnimation and _animationState before calling SetMode or
 * ReadyForStartup. After ReadyForStartup registers with the StartableManager, GameStarted starts
 * the tick coroutine, and each Tick re-sorts the base renderer by world position so that lower
 * objects draw in front.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;
using System.Collections;
using CatCafe.Enums;
using Zenject;
using CatCafe.Managers;
using CatCafe.Instances;
using CatCafe.Behaviours;
using CatCafe.Interfaces;

namespace CatCafe.Animators
{
    public class AnimatorBase : MonoBehaviour, IRenderer, IGameStartable, IGameTickable
    {
        public readonly int SortingOrderAmplifier = 1000;
        public ItemInstance ItemInstance;
        public AnimationMode CurrentMode;
        public MeshRenderer BaseRenderer;

        public bool ShouldUpdateRendererSortingOrder = true;

        /// <summary>
        /// The pose currently looping on track 0; tick lookups are keyed on it and finished ticks
        /// return to it.
        /// </summary>
        protected string _pose = string.Empty;
        /// <summary>
        /// Bounds in seconds of the random wait added after each tick before the next one can
        /// start.
        /// </summary>
        protected float _tickDelayMin = 5f;
        protected float _tickDelayMax = 6f;
        protected readonly int SORTING_LAYER_OFFSET_DEFAULT = 0;
        protected int _sortingLayerOffset;

        protected bool _canRunTickCoroutine = true;

        private Coroutine _tickCoroutine;

        protected AnimationState _animationState;
        protected AnimationStateData _animationStateData;
        public SkeletonAnimation SkeletonAnimation { get; protected set;}

        protected Dictionary<AnimationMode, string[]> _modesToPoses;
        protected Dictionary<string, List<string>> _posesToTicks;
        protected Dictionary<AnimationMode, string[]> _modesToPres;
        protected Dictionary<string, float> _ticksToDurations;

        /// <summary>
        /// Counts down in AnimationTickRoutine; TriggerTick refills it as soon as a tick starts, so
        /// only one tick begins per expiry.
        /// </summary>
        protected float _internalTickCooldown;
        public BehaviourBase ReferenceBehaviour;
        private StartableManager _startableManager;

        /// <summary>
        /// Called through Zenject injection; it must run before ReadyForStartup or OnDestroy, which
        /// both dereference the manager.
        /// </summary>
        [Inject]
        private void Initialise(StartableManager startableManager)
        {
            _startableManager = startableManager;
        }

        protected void ReadyForStartup()
        {
            _startableManager.RegisterForStartup(this);
            // Tick registration makes the manager call Tick, which keeps the sorting order in step
            // with movement.
            _startableManager.RegisterForTickUpdates(this);
        }

        void OnDestroy()
        {
            _startableManager.UnregisterForTickUpdates(this);
        }

        public virtual void GameStarted()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this stops work on an object destroyed before startup.
            if (this == null) return;

            if (isActiveAndEnabled)
            {
                _tickCoroutine = StartCoroutine(AnimationTickRoutine());
                UpdateRendererSortingOrders();
            }

        }

        public void SetAnimation(string animation)
        {
            _animationState.SetAnimation(0, animation, true);
        }

        public virtual void PlayAnimationOneShot(string animation)
        {
            _animationState.SetAnimation(0, animation, false);
        }

        public virtual float PlayAnimationAndGetDuration(string animation)
        {
            // Returns real seconds at the global time scale and ignores the state's own TimeScale.
            // For example, a 2 s clip at Time.timeScale 0.5 returns 4. A time scale of zero gives
            // an infinite result.
            return _animationState.SetAnimation(0, animation, false).Animation.Duration / Time.timeScale;
        }

        public void QueueAnimation(string animation)
        {
            _animationState.AddAnimation(0, animation, true, 0f);
        }

        public float QueueAnimationAndGetDuration(string animation)
        {
            return _animationState.AddAnimation(0, animation, false, 0f).Animation.Duration / Time.timeScale;
        }

        public void SetFaceLeft(bool shouldFaceLeft)
        {
            // Facing left corresponds to FlipX being false, so the flag is inverted both here and
            // in GetIsFacingLeft.
            SkeletonAnimation.skeleton.FlipX = !shouldFaceLeft;
        }

        public bool GetIsFacingLeft()
        {
            return !SkeletonAnimation.skeleton.FlipX;
        }

        public virtual void SetMode(AnimationMode mode)
        {
            // A mode with no pose table entry falls back to Idle; _modesToPoses must already be
            // assigned when this runs.
            if (_modesToPoses.ContainsKey(mode))
            {
                CurrentMode = mode;
            }
            else
            {
                CurrentMode = AnimationMode.Idle;
            }

            UpdatePose();
        }

        public void ResumeCoroutines()
        {
            _canRunTickCoroutine = true;
            _tickCoroutine = StartCoroutine(AnimationTickRoutine());
        }

        public void DisableAnimatorTicks()
        {
            _canRunTickCoroutine = false;
            if(_tickCoroutine != null)
                StopCoroutine(_tickCoroutine);
        }

        public void OffsetSortingOrder(int offset)
        {
            _sortingLayerOffset = offset;
        }

        protected virtual void UpdatePose()
        {
            bool needsQueue = false;

            // When the mode has a pre animation, it is set looping and the chosen pose is queued
            // behind it; otherwise the pose replaces track 0 directly. For Waiting in
            // CustomerAnimator, "Tap_Wait_Pre" plays and then "Tap_Wait" or "Tap_Wait3".
            if (_modesToPres.ContainsKey(CurrentMode))
            {
                string[] presArray;
                _modesToPres.TryGetValue(CurrentMode, out presArray);

                if(presArray != null)
                {
                    // Random.Range with ints excludes the upper bound, giving an index from 0 to
                    // Length - 1. The arrays must be non-empty, because Range(0, 0) returns 0.
                    _pose = presArray[Random.Range(0, presArray.Length)];
                    SetAnimation(_pose);
                    needsQueue = true;
                }
            }

            if (_modesToPoses.ContainsKey(CurrentMode))
            {
                string[] posesArray;
                _modesToPoses.TryGetValue(CurrentMode, out posesArray);

                if (posesArray != null)
                {
                    _pose = posesArray[Random.Range(0, posesArray.Length)];

                    if (needsQueue)
                    {
                        QueueAnimation(_pose);
                    }
                    else
                    {
                        SetAnimation(_pose);
                    }
                }
                else
                {
                    Debug.LogFormat("Found no poses for mode: {0}", CurrentMode);
                }
            }
        }

        public virtual void Tick()
        {
            if (ShouldUpdateRendererSortingOrder && BaseRenderer != null)
            {
                UpdateRendererSortingOrders();
            }
        }

        private IEnumerator AnimationTickRoutine()
        {
            while(_canRunTickCoroutine)
            {
                // The cooldown counts down in scaled seconds, once per frame, because the yield at
                // the end of the loop resumes here on the next frame.
                _internalTickCooldown -= Time.deltaTime;

                if (_internalTickCooldown <= 0f)
                {
                    if (_pose == null) yield return 0;

                    List<string> ticksArray;
                    // A pose with no tick list leaves ticksArray null, so nothing plays and the
                    // check repeats every frame until the pose changes.
                    _posesToTicks.TryGetValue(_pose, out ticksArray);

                    if (ticksArray != null)
                    {
                        // The tick runs as its own coroutine so that the wait inside TriggerTick
                        // does not pause this countdown loop.
                        StartCoroutine(TriggerTick(ticksArray[Random.Range(0, ticksArray.Count)]));
                    }
                }
                yield return 0;
            }
        }

        private IEnumerator TriggerTick(string tick)
        {
            
            // The tick plays once first; it is replaced below by a looping version only when a
            // duration is known.
            PlayAnimationOneShot(tick);

            bool foundTickDuration = false;

            if (_ticksToDurations != null)
            {
                float tickDuration;
                _ticksToDurations.TryGetValue(tick, out tickDuration);

                // TryGetValue leaves 0 for unknown ticks, so only ticks with a positive listed
                // duration take this path. With "Idle_Tick" at 20 s and delays of 5 to 6 s, the
                // tick loops for 20 s and the cooldown becomes 25 to 26 s, leaving 5 to 6 s of
                // pose before the next tick.
                if (tickDuration > float.Epsilon)
                {
                    foundTickDuration = true;
                    SetAnimation(tick);
                    _internalTickCooldown = tickDuration + Random.Range(_tickDelayMin, _tickDelayMax);
                    yield return new WaitForSeconds(tickDuration);
                }
            }

            // Without a duration, the one-shot plays out, the pose is queued to loop after it, and
            // the next tick can start 5 to 6 s from now.
            if (!foundTickDuration)
            {
                _internalTickCooldown = Random.Range(_tickDelayMin, _tickDelayMax);
                QueueAnimation(_pose);
            }
            // A looped tick returns to the current pose unless ticks have been disabled in the meantime.
            else if (_canRunTickCoroutine)
                SetAnimation(_pose);
        }

        public AnimationMode GetCurrentMode()
        {
            return CurrentMode;
        }

        public virtual void SetSortingLayer(string sortingLayer)
        {
            BaseRenderer.sortingLayerName = sortingLayer;
        }

        public virtual void ResetRendererSortingOrders()
        {
            _sortingLayerOffset = SORTING_LAYER_OFFSET_DEFAULT;
        }

        public virtual void UpdateRendererSortingOrders()
        {
            // ReferenceBehaviour's position is used when it is set, so the renderer sorts by the
            // owning behaviour rather than by this transform.
            if (BaseRenderer == null) return;

            var transformReference = ReferenceBehaviour == null ? transform : ReferenceBehaviour.transform;

            BaseRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(transformReference.position);
            // The offset from OffsetSortingOrder is added after the position-based order;
            // ResetRendererSortingOrders puts it back to zero.
            BaseRenderer.sortingOrder += _sortingLayerOffset;
        }

        public void SetAnimationSpeedModifier(float modifier)
        {
            // This scales playback on this state only; HaltAnimation and ResumeAnimation in
            // CustomerAnimator overwrite the same value.
            _animationState.TimeScale = modifier;
        }

        public Vector2 GetRendererSize()
        {
            return BaseRenderer.bounds.size;
        }

        public void SetAnimatorOffset(Vector2 offset)
        {
            transform.localPosition = offset;
        }

        public void SetRendererTint(Color color)
        {
            SkeletonAnimation.skeleton.SetColor(color);
        }

        public void ResetRendererTint()
        {
            SetRendererTint(Color.white);
        }

        public static int CalculateSortingOrderFromCoordinate(Vector2 position)
        {
            // Y dominates with a factor of 1000, x breaks ties with a factor of 100, and each
            // product is truncated toward zero. For example, position (2.5, 1.2) gives -1200 - 250
            // = -1450. Higher or further-right positions get lower orders and draw behind.
            return -(int)(position.y * 1000) - (int)(position.x * 100);
        }
    }
}
