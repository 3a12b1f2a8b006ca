/*
 * Re-skins a Spine customer from a list of part instances. Reset puts the skeleton back on the
 * template skin "1" and empties the custom skin. Apply then runs UpdateCustomer as a coroutine on
 * the animator, which pairs each part's slots with attachment keys, requests the part sprites
 * through the ResourceManager and waits for them to load. It then clones template attachments onto
 * those sprites and repacks them into one skin. The customer's mesh renderers stay off from the
 * start of the coroutine until the new skin is in place.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Animators;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using Runaway.Extensions.Managers;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using System.Linq;
using UnityEngine;

namespace CatCafe.CustomerViewer
{
    public class ViewerMixAndMatch
    {
        const bool _debug = false;

        CustomerAnimator _customerAnimator;
        CustomerPartData _customerPartData;
        ResourceManager _resourceManager;
        AssetBundleManager _assetBundleManager;

        [HideInInspector]
        public List<CustomerComponentInstance> Components;

        // Runtime objects
        Texture2D _runtimeAtlas;
        Material _runtimeMaterial;
        Material _sourceMaterial;
        Skin _customSkin;

        bool _collaredShirt;

        bool _repack = true;

        [SpineSkin]
        string _templateAttachmentSkin = "1";

        /// <summary>
        /// Bundle IDs still loading. An entry is added before each request and removed by that
        /// request's callback, and the coroutine waits while any remain.
        /// </summary>
        List<string> _loadingAssets = new List<string>();

        public ViewerMixAndMatch(CustomerAnimator customerAnimator, CustomerPartData customerPartData, ResourceManager resourceManager)
        {
            _customerAnimator = customerAnimator;
            _customerPartData = customerPartData;

            // Local
            _resourceManager = resourceManager;
            _assetBundleManager = new AssetBundleManager();

            // The ResourceManager is given its own data, event and asset bundle managers.
            // Registering the bundle manifest is passed to UnityTaskManager.Task.Create instead of
            // being run inline.
            _resourceManager.Initialise(new DataManager(), new IGEventManager(), _assetBundleManager);

            // Registers the asset bundle manifest from streaming assets.
            UnityTaskManager.Task.Create(_assetBundleManager.RegisterBundleManifestFromStreamingAssets(true));
        }

        public void Reset()
        {
            SkeletonAnimation skeletonAnimation = _customerAnimator.GetComponentInChildren<SkeletonAnimation>();
            _sourceMaterial = skeletonAnimation.SkeletonDataAsset.atlasAssets[0].materials[0];

            Skeleton skeleton = skeletonAnimation.Skeleton;
            // Going back to the template skin and setup pose drops the previous outfit's
            // attachments before the next Apply.
            skeleton.SetSkin(_templateAttachmentSkin);
            skeleton.SetSlotsToSetupPose();

            if (_customSkin != null)
            {
                _customSkin.Clear();
            }
        }

        public void Apply()
        {
            // StartCoroutine returns at once, so the new look appears only after the coroutine's
            // loads finish.
            _customerAnimator.StartCoroutine(UpdateCustomer());
        }

        public IEnumerator UpdateCustomer()
        {
            #region  DISABLE ALL MESH RENDERERS IN THE CUSTOMER GAMEOBJECT, TO AVOID FLICKERING
            SetCustomerRenderersEnabled(false);
            #endregion

            SkeletonAnimation skeletonAnimation = _customerAnimator.GetComponentInChildren<SkeletonAnimation>();
            _sourceMaterial = skeletonAnimation.SkeletonDataAsset.atlasAssets[0].materials[0];
            Skeleton skeleton = skeletonAnimation.Skeleton;
            Skin currSkin = skeleton.Data.FindSkin(_templateAttachmentSkin);	// the currently applied skin

            // Recomputed on every run. It is true when any worn part is a Shirts part whose Tags
            // contain DRESSSHIRT.
            _collaredShirt = false;

            foreach (CustomerComponentInstance component in Components)
            {
                // Grab our part:
                PartItemData part = _customerPartData.CustomerPartsDB.Items.Where(i => i.ID == component.PartID).FirstOrDefault();

                // Grab Slot/Attachment pairs:
                PartTypeToMixesData mixData = _customerPartData.PartTypeToMixesDB.Items.Where(i => i.PartType == part.Type).FirstOrDefault();

                if (part.Type == "Shirts" && part.Tags.Contains("DRESSSHIRT"))
                {
                    _collaredShirt = true;
                }

                #region Check for count errors
                // A length mismatch is only logged; the loop below still indexes both arrays up to
                // SlotValues.Length.
                if (mixData.SlotValues.Length != mixData.AttachmentValues.Length)
                {
                    Debug.LogErrorFormat("Data error: Slot Values length must be equivalent to Attachment Values length. PartTypeToMixes ID: {0}", mixData.ID);
                }
                #endregion

                // Create mixes
                for (int i = 0; i < mixData.SlotValues.Length; i++)
                {
                    // Mixes are appended to the component's existing list, so mix i lines up with
                    // part.Resources[i] only if that list started empty.
                    component.Mixes.Add(new CustomerPartMixInstance(mixData.SlotValues[i], mixData.AttachmentValues[i]));
                }

                // Get Sprites
                for (int i = 0; i < component.Mixes.Count; i++)
                {
                    #region Check for index overflow (ie unexpected count errors)
                    if (i >= part.Resources.Length)
                    {
                        Debug.LogErrorFormat("Component Overflow on: {0}", part.Alias);
                    }
                    #endregion

                    // An empty resource name leaves that mix without a sprite, and mixes without a
                    // sprite are skipped when the skin is built.
                    if (part.Resources[i] != "")
                    {
                        // Add to local buffer
                        _loadingAssets.Add(_resourceManager.GetCustomerPartBundleID(part.Path, part.Resources[i]));
                        _resourceManager.GetCustomerPartIntoCustomerPartMixInstance(part.Path, part.Resources[i], component.Mixes[i], (loadedAssetID) =>
                        {
                            // Remove from local buffer when loaded
                            _loadingAssets.Remove(loadedAssetID);
                        });
                    }
                }
            }

            // Wait until out of frames, or assets are loaded
            int frameBuffer = 20000;
            // Polls once per frame until every load has reported back or 20000 frames have passed,
            // about 333 seconds at 60 fps. After a timeout the skin is built from whatever sprites
            // have arrived.
            while (_loadingAssets.Any() && frameBuffer > 0)
            {
                yield return null;
                frameBuffer--;
            }

            #region  CUSTOM SKIN
            // The custom skin is created once and reused; Reset clears it between outfits.
            _customSkin = _customSkin ?? new Skin("custom skin");
            foreach (CustomerComponentInstance component in Components)
            {
                foreach (CustomerPartMixInstance mix in component.Mixes)
                {
                    if (mix.sprite != null)
                    {
                        // Neck slots depend on the shirt: with a collared shirt Neck_A is skipped
                        // and Neck_B is used; otherwise Neck_B is skipped and Neck_A is used.
                        if (!(mix.slot == "Neck_A" && _collaredShirt) && !(mix.slot == "Neck_B" && !_collaredShirt))
                        {
                            int slotID = skeleton.FindSlotIndex(mix.slot);
                            Attachment attachment = currSkin.GetAttachment(slotID, mix.key);

                            // Mixes whose slot and key have no attachment in the template skin are
                            // dropped.
                            if (attachment != null)
                            {
                                // The clone keeps the template attachment's placement but draws
                                // the loaded sprite with the source material.
                                Attachment newAttachment = attachment.GetRemappedClone(mix.sprite, _sourceMaterial);
                                _customSkin.AddAttachment(slotID, mix.key, newAttachment);
                            }
                        }
                    }
                }
            }
            #endregion

            #region  REPACKING
            // With _repack true, every custom attachment is packed into one runtime atlas and
            // material, written to _runtimeAtlas and _runtimeMaterial, and the repacked skin is
            // applied instead of _customSkin.
            if (_repack)
            {
                Skin repackedSkin = new Skin("repacked skin");
                repackedSkin.Append(_customSkin);
                repackedSkin = AtlasUtilities.GetRepackedSkin(repackedSkin, "repacked skin", _sourceMaterial, out _runtimeMaterial, out _runtimeAtlas);

                skeleton.SetSkin(repackedSkin);
            }
            else
            {
                skeleton.SetSkin(_customSkin);
            }
            #endregion skin

            skeleton.SetSlotsToSetupPose();
            // Update(0) applies the new skin and pose without advancing the animation, before the
            // renderers are turned back on.
            skeletonAnimation.Update(0);

            #region   ENABLE ALL MESH RENDERERS BACK AGAIN IN THE CUSTOMER GAMEOBJECT
            SetCustomerRenderersEnabled(true);
            #endregion

            // Remove unused sprites
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Turns every MeshRenderer under the customer's SkeletonAnimation on or off; it hides the
        /// figure while its skin is being swapped.
        /// </summary>
        public void SetCustomerRenderersEnabled(bool enabled)
        {
            MeshRenderer[] renderers = _customerAnimator.GetComponentInChildren<SkeletonAnimation>().GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = enabled;
            }
        }
    }
}
