/*
 * Animates a customer built from several Spine mesh renderers. SetupAnimator fills the base
 * class's mode, pose, pre and tick tables, finds the skeleton and the base, arm and back renderers
 * by name, and registers with the StartableManager. SetupManagers must run before
 * ApplyCustomerInstanceToAnimator, which builds a CustomerRandomizer from those managers and
 * either reapplies a customer's stored parts or generates and stores new random ones. Once
 * started, a blink loop plays on track 1 over the body animation, and each tick sorts the arm and
 * back renderers a few steps above the base renderer.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;
using CatCafe.Enums;
using Zenject;
using UnityEngine.UI;
using CatCafe.Data;
using CatCafe.Managers;
using CatCafe.Interfaces;
using CatCafe.Instances;
using CatCafe.CustomerGenerator;
using CatCafe.Behaviours;

namespace CatCafe.Animators
{
    public class CustomerAnimator : AnimatorBase
    {
        private DataManager _dataManager;
        private PartLookupManager _partLookupManager;
        private CustomerNameManager _customerNameManager;
        private WorldManager _worldManager;
        private CustomerManager _customerManager;
        private ResourceManager _resourceManager;

        public MeshRenderer RArmRenderer;
        public MeshRenderer LArmRenderer;
        public MeshRenderer BackRenderer;

        public int RArmOffset;
        public int LArmOffset;
        public int BackOffset;

        public CustomerRandomizer CustomerRandomizer;
        /// <summary>
        /// The customer whose appearance is shown; GenerateNewRandomCustomer writes the generated
        /// parts back into it.
        /// </summary>
        public CustomerInstance _customerInstance;

        /// <summary>
        /// Each value is added to the position-based order of one extra renderer. Higher orders
        /// draw on top, so the left arm sits just above the base, then the back, then the right
        /// arm.
        /// </summary>
        private readonly int R_ARM_OFFSET_DEFAULT = 3;
        private readonly int L_ARM_OFFSET_DEFAULT = 1;
        private readonly int BACK_OFFSET_DEFAULT = 2;

        /// <summary>
        /// The gap between blinks is rolled uniformly between these two values in seconds.
        /// </summary>
        private float _blinkPeriodMin = 2f;
        private float _blinkPeriodMax = 6f;

        private Coroutine _blinkCoroutine;

        public void SetupManagers(DataManager dataManager, PartLookupManager partLookupManager, 
            WorldManager worldManager, CustomerNameManager customerNameManager, CustomerManager customerManager, ResourceManager resourceManager)
        {
            _dataManager = dataManager;
            _partLookupManager = partLookupManager;
            _worldManager = worldManager;
            _customerNameManager = customerNameManager;
            _customerManager = customerManager;
            _resourceManager = resourceManager;
        }

        public override void Tick()
        {
            // The base sorts only when BaseRenderer is set, but this call still sorts the arm and
            // back renderers when it is missing.
            base.Tick();
            if (ShouldUpdateRendererSortingOrder)
                UpdateRendererSortingOrders();
        }

        public void SetupAnimator()
        {
            // A mode must appear here for SetMode to keep it; any missing mode falls back to Idle.
            // A mode with two poses picks one at random on each SetMode call.
            _modesToPoses = new Dictionary<AnimationMode, string[]>()
            {
                {AnimationMode.Entering, new string[] {"Enter"}},
                {AnimationMode.Walking, new string[] {"Walk", "Walk_Tick"}},
                {AnimationMode.Idle, new string[] { "Idle"}},
                {AnimationMode.Sitting_Floor, new string[] { "Floor_Sit"}},
                {AnimationMode.Sitting_Couch, new string[] { "Sofa_Sit", "Sofa_Sit2"}},
                {AnimationMode.Conversing, new string[] { "Talk"}},
                {AnimationMode.Interacting, new string[] { "Stand_Pat"}},
                {AnimationMode.Unsure, new string[] { "Idle"}},
                {AnimationMode.Excited, new string[] { "Tap_Wait2" }},
                {AnimationMode.WaitForKitten, new string[] { "Floor_Sit" }},
                {AnimationMode.Laughing, new string[] { "Talk_Listen" }},
                {AnimationMode.Waiting, new string[] { "Tap_Wait", "Tap_Wait3" }},
                {AnimationMode.Wait_No_Pre, new string[] { "Tap_Wait", "Tap_Wait3" }},
                {AnimationMode.Interacting_Kitten_A, new string[] { "Stand_Hold_Kitten_1" }},
                {AnimationMode.Interacting_Kitten_B, new string[] { "Stand_Hold_Kitten_2" }},
                {AnimationMode.Interacting_Kitten_C, new string[] { "Stand_Hold_Kitten_3" }},
                {AnimationMode.Carrying, new string[] { "Stand_Hold_Walk" }},
                {AnimationMode.Leaving, new string[] { "Walk" }},
                {AnimationMode.Stand_Look_Down, new string[] {"Idle_Look_Down"}},
                {AnimationMode.Floor_Sit_Look_Down, new string[] {"Floor_Sit_Look_Down"}},
                {AnimationMode.Chair_Sit_Look_Down, new string[] {"Chair_Sit_Look_Down"}}
            };

            // Poses not listed here never tick. "Talk" ticks with itself, which plays once before
            // the pose is queued again.
            _posesToTicks = new Dictionary<string, List<string>>()
            {
                {"Floor_Sit", new List<string>()
                    {
                    "Floor_Sit_Tick"
                    }
                },
                {"Idle", new List<string>()
                    {
                    "Idle_Tick"
                    }
                },
                {"Sofa_Sit", new List<string>()
                    {
                    "Sofa_Sit_Tick"
                    }
                },
                {"Talk", new List<string>()
                    {
                    "Talk"
                    }
                }
            };

            // Only Waiting and Leaving play a lead-in before their looping pose; Wait_No_Pre uses
            // the same poses as Waiting without one.
            _modesToPres = new Dictionary<AnimationMode, string[]>()
            {
                {AnimationMode.Waiting, new string[] {"Tap_Wait_Pre"}},
                {AnimationMode.Leaving, new string[] { "Walk_Exit", "Walk_Exit_2" }}
            };

            // Only ticks listed here loop for a fixed time: "Idle_Tick" loops for 20 s before Idle
            // resumes, while the other ticks play once.
            _ticksToDurations = new Dictionary<string, float>()
            {
                {"Idle_Tick", 20.0f },
                {"Idle_Tick_2", 2.0f }
            };

            SkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();

            // The tables and _animationState must be set before SetMode, which picks and plays a
            // pose immediately.
            _animationState = SkeletonAnimation.AnimationState;

            SetMode(AnimationMode.Idle);

            MeshRenderer[] allRenderers = GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer renderer in allRenderers)
            {
                // Renderers are matched by GameObject name, and unmatched names are ignored. If
                // two renderers share a name, the later one in child order wins; continue moves on
                // to the next renderer.
                switch(renderer.name)
                {
                    case "Base":
                        BaseRenderer = renderer;
                        continue;
                    case "R_Arm":
                        RArmRenderer = renderer;
                        continue;
                    case "L_Arm":
                        LArmRenderer = renderer;
                        continue;
                    case "Back":
                        BackRenderer = renderer;
                        continue;
                }
            }

            // Gives the extra renderers their default offsets before the first sort.
            ResetRendererSortingOrders();

            // Registration comes last so that GameStarted and Tick reach only a fully set up
            // animator.
            ReadyForStartup();
        }

        public override void GameStarted()
        {
            base.GameStarted();

            // Checked again because a destroyed component compares equal to null; base.GameStarted
            // returns early in that case, but this override would otherwise go on.
            if (this != null)
            {
                StartBlinkRoutine();
            }
        }

        public void ApplyCustomerInstanceToAnimator(CustomerInstance customerInstance, bool instant)
        {
            _customerInstance = customerInstance;
            CustomerRandomizer = new CustomerRandomizer(_dataManager, _partLookupManager, _worldManager, this, _customerNameManager, _resourceManager);

            // A customer that already has a generated look is reapplied from the parts the
            // CustomerManager keeps for it; otherwise a new random look is generated and saved on
            // the instance.
            if (customerInstance.HasRandomInstanceGenerated)
            {
                CustomerRandomizer.ApplyCustomerParts(_customerManager.GetCustomerParts(_customerInstance), instant);
                customerInstance.HasRandomInstanceGenerated = true;
            }
            else
            {
                GenerateNewRandomCustomer(instant);
            }
            StartBlinkRoutine();
        }

        public void StartBlinkRoutine()
        {
            // Stopping any running blink keeps at most one blink loop per animator.
            if(_blinkCoroutine != null) StopCoroutine(_blinkCoroutine);

            // Unity cannot start a coroutine on an inactive object, so an inactive customer gets
            // no blink until this is called again while it is active.
            if (isActiveAndEnabled)
                _blinkCoroutine = StartCoroutine(BlinkCoroutine());
        }

        public void GenerateNewRandomCustomer(bool instant)
        {
            RandomCustomerInstance randomCustomerInstance = CustomerRandomizer.RandomizeCustomer(instant);
            _customerInstance.RandomCustomerInstance = randomCustomerInstance;
            _customerInstance.HasRandomInstanceGenerated = true;
        }

        public override void SetMode(AnimationMode mode)
        {
            base.SetMode(mode);
        }

        public void HaltAnimation()
        {
            // A time scale of zero freezes the tracks in place; ResumeAnimation restores a speed
            // of 1 and discards any value set through SetAnimationSpeedModifier.
            _animationState.TimeScale = 0f;
        }

        public void ResumeAnimation()
        {
            _animationState.TimeScale = 1f;
        }

        public void SetAnimationOnTrack(string animationName, int trackIndex)
        {
            // Loops on any track, including track 1, which the blink loop also uses.
            SkeletonAnimation.AnimationState.SetAnimation(trackIndex, animationName, true);
        }

        public void SetMixDuration(float duration)
        {
            // Changes the mix on the data asset rather than on this animator's state.
            SkeletonAnimation.SkeletonDataAsset.defaultMix = duration;
        }

        public override float PlayAnimationAndGetDuration(string animation)
        {
            return base.PlayAnimationAndGetDuration(animation);
        }

        public override void ResetRendererSortingOrders()
        {
            base.ResetRendererSortingOrders();
            RArmOffset = R_ARM_OFFSET_DEFAULT;
            LArmOffset = L_ARM_OFFSET_DEFAULT;
            BackOffset = BACK_OFFSET_DEFAULT;
        }

        public override void UpdateRendererSortingOrders()
        {
            base.UpdateRendererSortingOrders();

            if (RArmRenderer != null)
            {
                // The extra renderers sort by this animator's own transform, whereas the base
                // renderer uses ReferenceBehaviour when it is set. With both at the same position,
                // a zero layer offset and the base at -1450, the left arm, back and right arm get
                // -1449, -1448 and -1447.
                RArmRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(transform.position);
                RArmRenderer.sortingOrder += (RArmOffset + _sortingLayerOffset);
            }

            if (LArmRenderer != null)
            {
                LArmRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(transform.position);
                LArmRenderer.sortingOrder += (LArmOffset + _sortingLayerOffset);
            }

            if (BackRenderer != null)
            {
                BackRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(transform.position);
                BackRenderer.sortingOrder += (BackOffset + _sortingLayerOffset);
            }
        }

        private IEnumerator BlinkCoroutine()
        {
            // The first blink comes after a random delay of 2 to 6 s.
            float timeUntilNextBlink = UnityEngine.Random.Range(_blinkPeriodMin, _blinkPeriodMax);
            while (true)
            {
                if(timeUntilNextBlink <= 0f)
                {
                    // Track 1 plays the blink once over whatever body animation is on track 0,
                    // without looping.
                    _animationState.SetAnimation(1, "Blink_Normal", false);
                    timeUntilNextBlink = UnityEngine.Random.Range(_blinkPeriodMin, _blinkPeriodMax);
                }
                else
                {
                    // The countdown skips the frame on which a blink starts, so each gap is
                    // measured from the following frame.
                    timeUntilNextBlink -= Time.deltaTime;
                }
                yield return 0;
            }
        }

        public void ResetSkin()
        {
            SkeletonAnimation.skeleton.SetSkin("1");
        }

        public void Cleanup()
        {
            // CustomerRandomizer is set by ApplyCustomerInstanceToAnimator, so that method must
            // have run first.
            CustomerRandomizer.Cleanup();
        }
    }
}
