// Stand-in for the Spine Unity modules (Spine.Unity.Modules, Spine.Unity.Modules.AttachmentTools,
// Spine.Unity.Examples): the render separator and the skin/attachment tools the game calls. A plain
// stand-in for a renderer: skins and attachments are copied as Spine does, nothing is drawn or packed.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity.Modules
{
    public class SkeletonPartsRenderer : MonoBehaviour
    {
        public MeshRenderer MeshRenderer => GetComponent<MeshRenderer>();
    }

    /// <summary>Splits a skeleton's drawing at its separator slots into several part renderers.</summary>
    public class SkeletonRenderSeparator : MonoBehaviour
    {
        public SkeletonRenderer SkeletonRenderer;
        public List<SkeletonPartsRenderer> partsRenderers = new List<SkeletonPartsRenderer>();

        /// <summary>Adds a separator to the skeleton's object with one part renderer per separated part
        /// (separator slots + 1 when <paramref name="addMinimumPartsRenderers"/>) plus the extra ones, each a
        /// child object with its own MeshRenderer, their sorting orders stepping up from the base.</summary>
        public static SkeletonRenderSeparator AddToSkeletonRenderer(SkeletonRenderer skeletonRenderer,
            int sortingLayerID = 0, int extraPartsRenderers = 0, int sortingOrderIncrement = 5, int baseSortingOrder = 0,
            bool addMinimumPartsRenderers = true)
        {
            var separator = skeletonRenderer.gameObject.AddComponent<SkeletonRenderSeparator>();
            separator.SkeletonRenderer = skeletonRenderer;
            int count = extraPartsRenderers + (addMinimumPartsRenderers ? skeletonRenderer.separatorSlots.Count + 1 : 0);
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Part" + i);
                go.transform.SetParent(skeletonRenderer.transform, false);
                var mr = go.AddComponent<MeshRenderer>();
                mr.sortingLayerID = sortingLayerID;
                mr.sortingOrder = baseSortingOrder + i * sortingOrderIncrement;
                separator.partsRenderers.Add(go.AddComponent<SkeletonPartsRenderer>());
            }
            return separator;
        }
    }
}

namespace Spine.Unity.Modules.AttachmentTools
{
    public static class AtlasUtilities
    {
        /// <summary>Clears the cache of packed atlas textures; the stand-in packs none.</summary>
        public static void ClearCache()
        {
        }

        /// <summary>A copy of the attachment that would draw the given sprite with the material.</summary>
        public static Attachment GetRemappedClone(this Attachment o, Sprite sprite, Material sourceMaterial,
            bool premultiplyAlpha = true, bool cloneMeshesAsLinked = true)
        {
            return new Attachment(o.Name);
        }

        /// <summary>A new skin with the same attachments, as if packed into one atlas page; the stand-in packs
        /// nothing and hands back a blank atlas texture (and the given material) when none was given.</summary>
        public static Skin GetRepackedSkin(this Skin o, string newName, Material materialPropertySource,
            ref Material outputMaterial, ref Texture2D outputTexture, int maximumPreferredAtlasSize)
        {
            outputMaterial = outputMaterial ?? materialPropertySource;
            outputTexture = outputTexture ?? new Texture2D(1, 1);
            var skin = new Skin(newName);
            skin.Append(o);
            return skin;
        }

        public static Skin GetRepackedSkin(this Skin o, string newName, Material materialPropertySource,
            out Material outputMaterial, out Texture2D outputTexture)
        {
            outputMaterial = materialPropertySource;
            outputTexture = new Texture2D(1, 1);
            var skin = new Skin(newName);
            skin.Append(o);
            return skin;
        }
    }

    public static class SkinUtilities
    {
        /// <summary>A new skin holding the attachments of the skeleton's current skin.</summary>
        public static Skin GetClonedSkin(this Skeleton skeleton, string newSkinName)
        {
            var skin = new Skin(newSkinName);
            if (skeleton.Skin != null) skin.Append(skeleton.Skin);
            return skin;
        }
    }
}

namespace Spine.Unity.Examples
{
    /// <summary>The game imports this namespace of Spine's examples without using anything from it.</summary>
    public static class SpineExamples
    {
    }
}
