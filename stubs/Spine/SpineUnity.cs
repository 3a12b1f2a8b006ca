// Stand-in for the Spine Unity runtime (namespace Spine.Unity): the skeleton components and data asset,
// and the inspector attributes. A plain stand-in for a renderer: the components build their skeleton
// and animation state (see SpineRuntime.cs), advance the state in their Update as Spine does, and draw
// nothing. Without skeleton art, a component with no data asset gets a blank one. A skeleton renderer comes with its
// MeshRenderer, as Spine's does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        /// <summary>The atlas pages' materials; a blank atlas has one page with no material.</summary>
        public Material[] materials = new Material[1];
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets;
        public float defaultMix;
        SkeletonData _data;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (atlasAssets == null || atlasAssets.Length == 0) atlasAssets = new[] { CreateInstance<AtlasAsset>() };
            return _data ?? (_data = new SkeletonData());
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public List<Slot> separatorSlots = new List<Slot>();
        public Skeleton skeleton;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        protected bool valid;

        /// <summary>Builds the skeleton from the data asset, with the initial skin if one is named.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            valid = true;
        }

        public virtual void Awake()
        {
            Initialize(false);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        /// <summary>The name of the animation now playing on track 0, or null.</summary>
        public string AnimationName => AnimationState.GetCurrent(0)?.Animation.Name;

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = new AnimationState(new AnimationStateData(skeleton.Data) { DefaultMix = skeletonDataAsset.defaultMix });
        }

        void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            if (!valid) return;
            state.Update(deltaTime);
        }
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        AnimationState _state;

        public AnimationState AnimationState
        {
            get
            {
                if (_state == null)
                {
                    if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                    var data = skeletonDataAsset.GetSkeletonData(false);
                    _state = new AnimationState(new AnimationStateData(data) { DefaultMix = skeletonDataAsset.defaultMix });
                }
                return _state;
            }
        }

        void Update()
        {
            _state?.Update(Time.deltaTime);
        }
    }

    public static class SkeletonExtensions
    {
        /// <summary>Tints the whole skeleton.</summary>
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r;
            skeleton.G = color.g;
            skeleton.B = color.b;
            skeleton.A = color.a;
        }
    }

    /// <summary>Inspector attribute: picks a skin name. The stand-in keeps nothing from it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSkin : Attribute
    {
        public SpineSkin(string dataField = "", string skeletonField = "", bool includeNone = true,
            bool fallbackToTextField = false)
        {
        }
    }

    /// <summary>Inspector attribute: picks a slot name. The stand-in keeps nothing from it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : Attribute
    {
    }

    /// <summary>Inspector attribute: picks an attachment name. The stand-in keeps nothing from it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttachment : Attribute
    {
    }
}
