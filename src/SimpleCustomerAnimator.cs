/*
 * Prepares a customer animator without the startup path. It fills the same tables as
 * CustomerAnimator, with "Pair_Success" for Laughing and a second idle tick, and finds the
 * skeleton and renderers. It sets no mode and does not register with the StartableManager, so this
 * class chooses no pose and starts no tick loop until a caller does so.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Data;
using CatCafe.Managers;
using CatCafe.CustomerGenerator;
using CatCafe.Instances;
using CatCafe.Animators;

public class SimpleCustomerAnimator : CustomerAnimator
{

    /// <summary>
    /// Sets up the Animator for the Customer. Specifically, this must be forced to happen when the 
    /// Layout Preview Menu is opened.
    /// </summary>
    public void SetupSimpleAnimator()
    {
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
            {AnimationMode.Laughing, new string[] { "Pair_Success" }},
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

        // Idle can tick with either "Idle_Tick", which loops for 20 s, or "Idle_Tick_2", which
        // loops for 2 s, each with equal chance, once a tick loop is running.
        _posesToTicks = new Dictionary<string, List<string>>()
        {
            {"Floor_Sit", new List<string>()
                {
                "Floor_Sit_Tick"
                }
            },
            {"Idle", new List<string>()
                {
                "Idle_Tick",
                "Idle_Tick_2"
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

        _modesToPres = new Dictionary<AnimationMode, string[]>()
        {
            {AnimationMode.Waiting, new string[] {"Tap_Wait_Pre"}},
            {AnimationMode.Leaving, new string[] { "Walk_Exit", "Walk_Exit_2" }}
        };

        _ticksToDurations = new Dictionary<string, float>()
        {
            {"Idle_Tick", 20.0f },
            {"Idle_Tick_2", 2.0f }
        };

        // The skeleton and state must be set before any SetMode or animation call; this method
        // makes none of those calls itself.
        SkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        _animationState = SkeletonAnimation.AnimationState;

        MeshRenderer[] allRenderers = GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer renderer in allRenderers)
        {
            // Uses the same name-based lookup as CustomerAnimator; renderers with other names stay
            // unassigned, and the last match for a name wins.
            switch (renderer.name)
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

        // Only the offsets are reset here; sorting orders are computed later, when
        // UpdateRendererSortingOrders runs.
        ResetRendererSortingOrders();
    }

    /// <summary>
    /// The empty body takes the place of the base class's OnDestroy for this type, so no unregister
    /// call reaches the StartableManager, which this class never registers with.
    /// </summary>
    void OnDestroy()
    {
    }
}
