/*
 * Sets up kitten rendering on top of the base cat animator: finds the Base, Head and L_Ear
 * renderers by name, zeroes the Spine default mix, then signals readiness; Tick layers those
 * renderers by height unless sorting updates are switched off.
 */
using UnityEngine;
using Spine.Unity;

namespace CatCafe.Animators
{
    public class KittenAnimator : CatAnimator
    {
        public override void SetupAnimator(string skinName)
        {
            base.SetupAnimator(skinName);

            // Setup renderers
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            // Renderers with other names are skipped; if two share a name, the last match wins.
            for (int i = 0; i < renderers.Length; i++)
            {
                MeshRenderer meshRenderer = renderers[i];

                switch (meshRenderer.name)
                {
                    case "Base":
                        BaseRenderer = meshRenderer;
                        break;

                    case "Head":
                        HeadRenderer = meshRenderer;
                        break;

                    case "L_Ear":
                        LEarRenderer = meshRenderer;
                        break;
                }
            }

            SkeletonAnimation.SkeletonDataAsset.defaultMix = 0f;

            ReadyForStartup();
        }

        public override void Tick()
        {
            if (ShouldUpdateRendererSortingOrder)
            {
                if (HeadRenderer != null)
                {
                    // Lower objects draw in front: y = 2.5 gives base and ear -250 and head -249,
                    // one step above the body.
                    BaseRenderer.sortingOrder = -(int)(transform.position.y * 100);
                    HeadRenderer.sortingOrder = -(int)(transform.position.y * 100) + 1;
                    LEarRenderer.sortingOrder = -(int)(transform.position.y * 100);
                }
            }
        }
    }
}
