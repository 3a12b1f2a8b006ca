/*
 * Builds a random cafe customer and dresses its Spine skeleton. CustomerRandomizer picks a region
 * and sex, turns them into tag clashes, then picks at most one part per type. A pick is skipped if
 * it matches a clash, and parts not yet used this session are preferred. Each picked part adds its
 * own clash arrays, so earlier picks narrow later ones. MixAndMatch then loads each part's
 * sprites. It clones the template skin's attachments onto those sprites and can repack them into
 * one runtime atlas. Callers must run Reset, then assign Components, then run the Apply coroutine;
 * CleanUp frees the runtime atlas and material.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using System;
using CatCafe.Animators;
using CatCafe.Managers;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Enums;
using CatCafe.Behaviours;

namespace CatCafe.CustomerGenerator
{
    public static class CustomerRandomizerHelper
    {
        /// <summary>
        /// A type is kept only if Random.Range(0f, 1f) does not exceed its value, so 1.0 always
        /// passes and 0.05 lets hats through about one time in twenty. Even a type that passes gets
        /// no part when every candidate is filtered out.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, float> PartTypesToProbability = new System.Collections.Generic.Dictionary<string, float>()
        {
            { "Skins", 1.0f }, // required
            { "Hairstyles", 1.0f }, // required
            { "Eyes", 1.0f }, // required
            { "Mouths", 1.0f }, // required
            { "Noses", 1.0f }, // required
            { "Brows", 1.0f }, // required
            { "Shirts", 1.0f },
            { "Skirts", 0.3f },
            { "Pants", 1.0f },
            { "Shoes", 1.0f },
            { "Socks", 1.0f },
            { "Hats", 0.05f },
            { "Bracelets", 0.2f },
            { "Glasses", 0.1f },
            { "Belts", 0.7f },
            { "Beards", 0.5f },
        };

        /// <summary>
        /// Parts of these types never enter PickOne's availableChoices. They are always drawn from
        /// all choosable parts, so reuse within the session does not count against them.
        /// </summary>
        public static readonly string[] IndependentPartTypes = {
            "Skins"
        };

        /// <summary>
        /// For these types PickOne draws by region weight from RegionToColorsManager instead of
        /// uniformly. The type is read from the first candidate only.
        /// </summary>
        public static readonly string[] RegionBasedPartTypes = {
            "Skins",
            "Eyes",
            "Hairstyles"
        };

        /// <summary>
        /// The weights sum to 200, of which AmericaEurope carries 140 and each other region 15.
        /// </summary>
        public static readonly Dictionary<Region, int> RegionWeights = new Dictionary<Region, int>()
        {
            { Enums.Region.AmericaEurope, 140 },
            { Enums.Region.EastAsia, 15 },
            { Enums.Region.Africa, 15 },
            { Enums.Region.SouthAsia, 15 },
            { Enums.Region.SouthAmericaPolynesia, 15 },
        };

        /// <summary>
        /// Enum values are cached here. Callers index them with the int Random.Range(0, Length),
        /// whose upper bound is exclusive, so every value can be chosen.
        /// </summary>
        public static readonly Array PersonalityTypes = Enum.GetValues(typeof(PersonalityType));
        public static readonly Array StarSigns = Enum.GetValues(typeof(StarSign));

        /// <summary>
        /// Linear scan with string value equality; an empty array returns false.
        /// </summary>
        public static bool DoesContain(String[] array, String value)
        {
            foreach (String item in array)
            {
                if (item == value)
                {
                    return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Holds one customer's skin-building state across calls. Apply sets Components to null after
    /// repacking, so Components must be assigned again before each Apply.
    /// </summary>
    public class MixAndMatch
    {

        private const bool _debug = false;

        private CustomerAnimator _customerAnimator;
        private PartLookupManager _partLookupManager;
        private ResourceManager _resourceManager;


        /// <summary>
        /// This skin's attachments are the templates that get remapped, and Reset restores the
        /// skeleton to it.
        /// </summary>
        [SpineSkin("", "", true, false)]
        private string _templateAttachmentSkin = "1";


        private Material _sourceMaterial;

        /// <summary>
        /// The parts to mix together for the custom skin.
        /// </summary>
        [HideInInspector] public List<CustomerComponentInstance> Components;


        /// <summary>
        /// Both are filled through ref by GetRepackedSkin and are destroyed only in CleanUp.
        /// </summary>
        private Texture2D _runtimeAtlas;
        private Material _runtimeMaterial;

        private Skin _customSkin;
        private Skin _repackedSkin;

        /// <summary>
        /// Set when a shirt carries the DRESSSHIRT tag. It decides which of Neck_A and Neck_B is
        /// applied.
        /// </summary>
        private bool _collaredShirt = false;
        private bool _repack = true;

        /// <summary>
        /// Bundle IDs still loading. Apply adds an ID before each load request, and
        /// HandleAssetLoaded removes one matching entry per callback.
        /// </summary>
        private System.Collections.Generic.List<string> _loadingAssets = new System.Collections.Generic.List<string>();

        public MixAndMatch(PartLookupManager partLookupManager, CustomerAnimator customerAnimator, ResourceManager resourceManager)
        {
            _partLookupManager = partLookupManager;
            _customerAnimator = customerAnimator;
            _resourceManager = resourceManager;
        }


        #region InitCalls

        /// <summary>
        /// Restores the template skin and setup pose and empties both skins. It also caches the
        /// atlas material that later clones and repacking use.
        /// </summary>
        public void Reset()
        {
            var skeletonAnimation = _customerAnimator.GetComponentInChildren<SkeletonAnimation>();
            _sourceMaterial = skeletonAnimation.SkeletonDataAsset.atlasAssets[0].materials[0];
            var skeleton = skeletonAnimation.Skeleton;

            // Reset skeleton to default skin.
            skeleton.SetSkin(_templateAttachmentSkin);
            skeleton.SetSlotsToSetupPose();
            if (_customSkin != null)
            {
                _customSkin.Clear();
            }
            if (_repackedSkin != null)
            {
                _repackedSkin.Clear();
            }
        }

        #endregion

        #region Core Logic

        /// <summary>
        /// A coroutine that requests every part's sprites and waits for them. It then builds the
        /// custom skin and sets it, repacked or not, on the skeleton. When it finishes it marks the
        /// customer's parts as set up.
        /// </summary>
        public IEnumerator Apply(bool instant)
        {
            var skeletonAnimation = _customerAnimator.GetComponentInChildren<SkeletonAnimation>();
            _sourceMaterial = skeletonAnimation.SkeletonDataAsset.atlasAssets[0].materials[0];
            var skeleton = skeletonAnimation.Skeleton;
            var templateAttachmentsForMix = skeleton.Data.FindSkin(_templateAttachmentSkin);

            // Add custom skin items.
            foreach (var component in Components)
            {

                var partResources = _partLookupManager.GetPartDataForID(component.PartID);
                // The type-level data supplies slot names and attachment keys; partResources
                // supplies the per-part sprite names.
                var partTypeToMixes = _partLookupManager.GetResourcesForPartType(partResources.Type);

                // Mixes are rebuilt on every Apply, so sprites from an earlier run are not reused.
                component.Mixes = new List<CustomerPartMixInstance>();

                if (partResources.Type == "Shirts")
                {

                    if (partResources.Tags.Contains("DRESSSHIRT"))
                    {
                        _collaredShirt = true;
                    }
                }

                // This only logs and does not stop. The loop below indexes AttachmentValues by the
                // SlotValues index.
                if (partTypeToMixes.SlotValues.Length != partTypeToMixes.AttachmentValues.Length)
                {
                    Debug.LogErrorFormat("Data error: Slot Values length must be equivalent to Attachment Values length. PartTypeToMixes ID: {0}", partTypeToMixes.ID);
                }

                // Mix i pairs slot i with attachment key i. Resources[i] below supplies its
                // sprite, so the three arrays must line up.
                for (var i = 0; i < partTypeToMixes.SlotValues.Length; ++i)
                {
                    component.Mixes.Add(new CustomerPartMixInstance(partTypeToMixes.SlotValues[i], partTypeToMixes.AttachmentValues[i]));
                }

                // Fetch and map the components to the slot.
                for (int i = 0; i < component.Mixes.Count; ++i)
                {

                    // Logging does not skip the resource lookup that follows.
                    if (i >= partResources.Resources.Length)
                    {
                        Debug.LogErrorFormat("Component Overflow on: {0}", partResources.Alias);
                    }

                    // An empty resource name requests nothing, so that mix keeps no sprite and is
                    // dropped when the skin is built.
                    if (partResources.Resources[i] != "")
                    {

                        // Adding the ID before the request means even a callback that runs at once
                        // finds an entry to remove.
                        _loadingAssets.Add(_resourceManager.GetCustomerPartBundleID(partResources.Path, partResources.Resources[i]));

                        _resourceManager.GetCustomerPartIntoCustomerPartMixInstance(partResources.Path, partResources.Resources[i], component.Mixes[i], HandleAssetLoaded);
                    }

                }

            }

            // Wait until the assets have been loaded.
            int maxFrames = 2000;

            // Waits at most 2000 frames and then carries on with whatever loaded. Mixes still
            // without a sprite are skipped below. The custom skin is created once and reused
            // across Apply calls.
            while (_loadingAssets.Any() && maxFrames > 0)
            {
                --maxFrames;
                yield return null;
            }

            // Apply the skin.
            _customSkin = _customSkin ?? new Skin("custom skin");

            foreach (var component in Components)
            {
                foreach (var mix in component.Mixes)
                {
                    if (mix.sprite != null)
                    {
                        // A collared shirt skips Neck_A and others skip Neck_B. So Neck_B is only
                        // applied with a DRESSSHIRT shirt and Neck_A only without one.
                        if (mix.slot == "Neck_A" && _collaredShirt)
                        {
                            // NOOP
                        }
                        else if (mix.slot == "Neck_B" && !_collaredShirt)
                        {
                            // NOOP
                        }
                        else
                        {
                            var originalSlotIndex = skeleton.FindSlotIndex(mix.slot);

                            // A mix is applied only if the template skin has an attachment under
                            // the same slot and key.
                            Attachment originalAttachment = templateAttachmentsForMix.GetAttachment(originalSlotIndex, mix.key);

                            if (originalAttachment != null)
                            {
                                // White placeholder sprite will be replaced.
                                // Carry over type-specific properties from the original template attachments.
                                var remappedClone = originalAttachment.GetRemappedClone(mix.sprite, _sourceMaterial, premultiplyAlpha: true, cloneMeshesAsLinked: true);

                                if (remappedClone != null)
                                {
                                    _customSkin.AddAttachment(originalSlotIndex, mix.key, remappedClone);
                                }
                            }
                        }



                    }
                }

                // Without instant, one frame passes after each component, spreading the cloning
                // over several frames.
                if (!instant)
                {
                    yield return null;
                }
            }

            if (_repack)
            {
                // The repacked atlas is capped at 1024, or 512 when the LowGraphicsMode preference
                // is 1.
                int defaultMaximumPreferredAtlasSize = 1024;
                //Attempting to repack skin
                //If user is on low graphics mode, clamp max preferred atlas size to 512
                if (PlayerPrefs.GetInt("LowGraphicsMode") == 1)
                {
                    defaultMaximumPreferredAtlasSize = 512;
                }

                // The custom skin is copied into a new skin, which is then repacked into one
                // texture. GetRepackedSkin also fills _runtimeMaterial and _runtimeAtlas through
                // ref.
                _repackedSkin = new Skin("repacked skin");
                _repackedSkin.Append(_customSkin);
                _repackedSkin = _repackedSkin.GetRepackedSkin("repacked skin",
                    _sourceMaterial,
                    ref _runtimeMaterial,
                    ref _runtimeAtlas,
                    maximumPreferredAtlasSize: defaultMaximumPreferredAtlasSize);

                skeleton.SetSkin(_repackedSkin);

                foreach (var component in Components)
                {
                    foreach (var mix in component.Mixes)
                    {
                        // After repacking, the mixes' sprites are cleared and Components is
                        // dropped.
                        mix.SetSprite(null);
                    }
                }

                Components = null;

                //Repacking completed 
            }
            else
            {
                skeleton.SetSkin(_customSkin);
            }

            if (_customSkin != null)
            {
                _customSkin.Clear();
            }
            // Clears the caches kept by the attachment tools after remapping and repacking.
            AtlasUtilities.ClearCache();
            // Slots go back to setup pose, and one zero-time update makes the new attachments
            // show. Unused assets are then unloaded. The packed atlas is applied without mipmaps
            // and made no longer readable, dropping its CPU-side copy.
            skeleton.SetSlotsToSetupPose();
            // Update once to update sprite.
            skeletonAnimation.Update(0f);

            //unload unused resources for performance;
            Resources.UnloadUnusedAssets();
            //apply texture that was packed;
            _runtimeAtlas.Apply(false, true);

            (_customerAnimator._customerInstance.Behaviour as CustomerBehaviour).PartsAreSetUp = true;
        }

        #endregion


        #region Fetch / Remove Sprite

        /// <summary>
        /// Empties and releases both skins and destroys the runtime material and atlas made by
        /// repacking.
        /// </summary>
        public void CleanUp()
        {
            if (_customSkin != null)
            {
                _customSkin.Clear();
                _customSkin = null;
            }
            if (_repackedSkin != null)
            {
                _repackedSkin.Clear();
                _repackedSkin = null;
            }
            UnityEngine.Object.Destroy(_runtimeMaterial);
            UnityEngine.Object.Destroy(_runtimeAtlas);
        }

        /// <summary>
        /// Removes one matching entry; Apply's wait loop ends once the list is empty.
        /// </summary>
        private void HandleAssetLoaded(string loadedAssetID)
        {
            _loadingAssets.Remove(loadedAssetID);
        }

        #endregion
    }

    public class CustomerRandomizer
    {
        // Static so the parts already in use are shared across the session.
        private static IList<string> _otherPartsThisSession = new List<string>();

        /// <summary>
        /// These constants go to the int Random.Range, whose upper bound is exclusive, so ages run
        /// from 21 to 39.
        /// </summary>
        private const int _customerAgeRangeMin = 21;
        private const int _customerAgeRangeMax = 40;

        private MixAndMatch _mixAndMatch;
        private DataManager _dataManager;
        private PartLookupManager _partLookupManager;
        private WorldManager _worldManager;
        private CustomerNameManager _customerNameManager;

        /// <summary>
        /// Chosen in RandomizeCustomer and read by PickOne for region weighting.
        /// </summary>
        private Region _customerRegion;

        public CustomerRandomizer(DataManager dataManager, PartLookupManager partLookupManager, WorldManager worldManager, CustomerAnimator customerAnimator, CustomerNameManager customerNameManager, ResourceManager resourceManager)
        {
            _dataManager = dataManager;
            _partLookupManager = partLookupManager;
            _worldManager = worldManager;
            _customerNameManager = customerNameManager;

            _mixAndMatch = new MixAndMatch(partLookupManager, customerAnimator, resourceManager);

            // Only fills the list when it is empty. It then takes every part ID from the non-VIP
            // customers in the world, with no duplicate check.
            if (_otherPartsThisSession.Count == 0)
            {
                var nonVIPCustomers = _worldManager.GetAllNonVIPCustomersInWorld();

                foreach (var customer in nonVIPCustomers)
                {
                    foreach (var componentInstance in customer.RandomCustomerInstance.Components)
                    {
                        _otherPartsThisSession.Add(componentInstance.PartID);
                    }
                }
            }
        }

        /// <summary>
        /// Picks region, sex, parts and personal details. It starts Apply with the chosen
        /// components and returns without waiting for it. The returned instance holds the same
        /// components list whose Mixes Apply fills in.
        /// </summary>
        public RandomCustomerInstance RandomizeCustomer(bool instant)
        {
            _mixAndMatch.Reset();
            System.Collections.Generic.List<String[]> clashList = new System.Collections.Generic.List<string[]>();

            _customerRegion = Talbefen.Extensions.RandomExtensions.WeightedDictionary<Region>.GetWeightedValue(CustomerRandomizerHelper.RegionWeights);
            // Female with chance 0.3, since Random.value must be at most 0.3.
            bool isFemale = UnityEngine.Random.value <= 0.3f;

            // With no interactions yet in the world, the customer is always male and from
            // AmericaEurope.
            if (_worldManager.GetTotalInteractionCount() == 0)
            {
                isFemale = false;
                _customerRegion = Region.AmericaEurope;
            }

            // Each clash array is one rule: a part is excluded only if its TagList contains every
            // tag in the array. The sex tag here is a one-tag rule.
            if (isFemale)
            {
                clashList.Add(new string[] { "FEMALE" });
            }
            else
            {
                clashList.Add(new string[] { "MALE" });
            }

            // REGION CLASHES - START
            if (_customerRegion == Region.AmericaEurope)
            {
                clashList.Add(new string[] { "ASIAN" });
                clashList.Add(new string[] { "AFRICAN" });
                clashList.Add(new string[] { "SKIN", "YELLOW" });
                clashList.Add(new string[] { "SKIN", "DARK" });
            }
            else if (_customerRegion == Region.EastAsia)
            {
                clashList.Add(new string[] { "AFRICAN" });
                clashList.Add(new string[] { "SKIN", "MEDIUM" });
                clashList.Add(new string[] { "SKIN", "DARK" });
                clashList.Add(new string[] { "EYES", "GREEN" });
                clashList.Add(new string[] { "EYES", "BLUE" });
                clashList.Add(new string[] { "EYES", "BROWN" });
                clashList.Add(new string[] { "HAIR", "BROWN" });
                clashList.Add(new string[] { "HAIR", "LIGHT" });
                clashList.Add(new string[] { "HAIR", "CHESTNUT" });
            }
            else if (_customerRegion == Region.Africa)
            {
                clashList.Add(new string[] { "ASIAN" });
                clashList.Add(new string[] { "SKIN", "MEDIUM" });
                clashList.Add(new string[] { "SKIN", "FAIR" });
                clashList.Add(new string[] { "SKIN", "YELLOW" });
                clashList.Add(new string[] { "EYES", "GREEN" });
                clashList.Add(new string[] { "HAIR", "BROWN" });
                clashList.Add(new string[] { "HAIR", "DARK" });
                clashList.Add(new string[] { "HAIR", "BLACK" });
                clashList.Add(new string[] { "HAIR", "LIGHT" });
                clashList.Add(new string[] { "HAIR", "CHESTNUT" });
            }
            else if (_customerRegion == Region.SouthAmericaPolynesia)
            {
                clashList.Add(new string[] { "ASIAN" });
                clashList.Add(new string[] { "SKIN", "FAIR" });
                clashList.Add(new string[] { "SKIN", "DARK" });
                clashList.Add(new string[] { "SKIN", "YELLOW" });
                clashList.Add(new string[] { "EYES", "BLUE" });
                clashList.Add(new string[] { "HAIR", "LIGHT" });
                clashList.Add(new string[] { "HAIR", "CHESTNUT" });
            }
            else if (_customerRegion == Region.SouthAsia)
            {
                clashList.Add(new string[] { "ASIAN" });
                clashList.Add(new string[] { "AFRICAN" });
                clashList.Add(new string[] { "SKIN", "YELLOW" });
                clashList.Add(new string[] { "SKIN", "FAIR" });
                clashList.Add(new string[] { "HAIR", "LIGHT" });
                clashList.Add(new string[] { "HAIR", "CHESTNUT" });
            }
            // REGION CLASHES - END

            List<CustomerComponentInstance> components = new List<CustomerComponentInstance>();

            // Shared parts go on every customer with no probability roll or clash check. They are
            // not recorded in the session list.
            foreach (var part in _partLookupManager.GetAllPartsOfType("Shared"))
            {
                components.Add(new CustomerComponentInstance(part.ID));
            }

            // Types are picked in turn. Each pick adds its ClashArrays to clashList, so it can
            // exclude parts of types picked after it.
            foreach (var kpv in CustomerRandomizerHelper.PartTypesToProbability)
            {
                var typeOfPartToChoose = kpv.Key;
                var probabilityOfTypeOfPart = kpv.Value;

                var partChosen = PickOne(_partLookupManager.GetAllPartsOfType(typeOfPartToChoose), probabilityOfTypeOfPart, clashList);

                if (partChosen != null)
                {
                    components.Add(new CustomerComponentInstance(partChosen.ID));
                    // Recording the pick makes PickOne move it out of availableChoices for later
                    // customers.
                    if (!_otherPartsThisSession.Contains(partChosen.ID))
                    {
                        _otherPartsThisSession.Add(partChosen.ID);
                    }
                }
            }

            // RANDOMIZE PERSONAL INFO
            string name = _customerNameManager.GetRandomFirstName(_customerRegion, isFemale);
            int age = (int)UnityEngine.Random.Range(_customerAgeRangeMin, _customerAgeRangeMax);
            string occupationID = _dataManager.CustomerOccupationDB.GetRandomItemID();
            // Both draws are uniform over the enum values.
            PersonalityType customerPersonality = (PersonalityType)CustomerRandomizerHelper.PersonalityTypes.GetValue(UnityEngine.Random.Range(0, CustomerRandomizerHelper.PersonalityTypes.Length));
            StarSign starSign = (StarSign)CustomerRandomizerHelper.StarSigns.GetValue(UnityEngine.Random.Range(0, CustomerRandomizerHelper.StarSigns.Length));

            // Apply runs as a task while this method returns.
            _mixAndMatch.Components = components;
            Managers.UnityTaskManager.Task main = new Managers.UnityTaskManager.Task(_mixAndMatch.Apply(instant), true);

            System.GC.Collect();

            return new RandomCustomerInstance(isFemale, name, age, occupationID, _customerRegion, customerPersonality, starSign, components, false);
        }

        /// <summary>
        /// Re-dresses the skeleton with a given component list and no new random choices.
        /// </summary>
        public void ApplyCustomerParts(System.Collections.Generic.List<CustomerComponentInstance> CustomerParts, bool instant)
        {
            _mixAndMatch.Reset();
            _mixAndMatch.Components = CustomerParts;
            Managers.UnityTaskManager.Task main = new Managers.UnityTaskManager.Task(_mixAndMatch.Apply(instant), true);
            System.GC.Collect();
        }

        /// <summary>
        /// Rolls partProbability first and returns null if the roll fails. It then keeps choosable
        /// parts that match no clash rule. Among those, parts unused this session and not of an
        /// independent type are preferred, with a fallback to all choosable parts.
        /// </summary>
        private PartItemData PickOne(List<PartItemData> choices, float partProbability, System.Collections.Generic.List<string[]> clashList)
        {
            System.Collections.Generic.List<PartItemData> availableChoices = new System.Collections.Generic.List<PartItemData>();
            System.Collections.Generic.List<PartItemData> choosableChoices = new System.Collections.Generic.List<PartItemData>();

            System.Collections.Generic.Dictionary<PartItemData, int> regionWeightedChoices = new System.Collections.Generic.Dictionary<PartItemData, int>();

            if (UnityEngine.Random.Range(0f, 1f) > partProbability)
            {
                return null;
            }

            foreach (var currentpart in choices)
            {
                bool complete = true;
                bool containsPart = false;
                // Marks parts already worn by someone this session; they stay choosable but are
                // not preferred.
                if (_otherPartsThisSession.Contains(currentpart.ID))
                {
                    containsPart = true;
                }
                foreach (string[] clashArray in clashList)
                {
                    int count = 0;
                    foreach (string clashElement in clashArray)
                    {
                        if (currentpart.TagList.Contains(clashElement))
                        {
                            count++;
                        }
                    }
                    // Every tag of the array matched, so the part clashes. For example, tags {
                    // SKIN, DARK } against the rule { "SKIN", "DARK" } give count 2 equal to the
                    // length 2.
                    if (count == clashArray.Length)
                    {
                        complete = false;
                    }
                }
                // Parts not marked RandomCustomerChoosable, or stored under a VIPParts path, are
                // never picked here.
                if (!currentpart.RandomCustomerChoosable || currentpart.Path.Contains("VIPParts"))
                {
                    complete = false;
                }
                if (complete)
                {
                    choosableChoices.Add(currentpart);
                    if (!containsPart && (System.Array.IndexOf(CustomerRandomizerHelper.IndependentPartTypes, currentpart.Type) == -1))
                    {
                        availableChoices.Add(currentpart);
                    }
                }
            }

            // No part survived the filters, so this type is left off the customer.
            if (choosableChoices.Count == 0)
            {
                return null;
            }

            PartItemData part;

            // Unused parts are preferred. Both branches use region weights when the type is
            // region-based and a uniform index otherwise.
            if (availableChoices.Count > 0)
            {
                if (CustomerRandomizerHelper.DoesContain(CustomerRandomizerHelper.RegionBasedPartTypes, availableChoices[0].Type))
                {
                    foreach (PartItemData piditem in availableChoices)
                    {
                        int weight = _dataManager.RegionToColorsManager.GetWeightForRegionAndPart(_customerRegion, piditem);
                        regionWeightedChoices.Add(piditem, weight);
                    }
                    part = Talbefen.Extensions.RandomExtensions.WeightedDictionary<PartItemData>.GetWeightedValue(regionWeightedChoices);
                }
                else
                {
                    part = availableChoices[UnityEngine.Random.Range(0, availableChoices.Count)];
                }
            }
            else
            if (CustomerRandomizerHelper.DoesContain(CustomerRandomizerHelper.RegionBasedPartTypes, choosableChoices[0].Type))
            {
                foreach (PartItemData pidpart in choosableChoices)
                {
                    int weight = _dataManager.RegionToColorsManager.GetWeightForRegionAndPart(_customerRegion, pidpart);
                    regionWeightedChoices.Add(pidpart, weight);
                }
                part = Talbefen.Extensions.RandomExtensions.WeightedDictionary<PartItemData>.GetWeightedValue(regionWeightedChoices);
            }
            else
            {
                part = choosableChoices[UnityEngine.Random.Range(0, choosableChoices.Count)];
            }

            // Only logs; the list and dictionary ToString calls print type names, not contents.
            if (part == null)
            {
                UnityEngine.Debug.Log("COULD NOT CHOOSE A PART");
                UnityEngine.Debug.Log(choosableChoices.ToString());
                UnityEngine.Debug.Log(availableChoices.ToString());
                UnityEngine.Debug.Log(CustomerRandomizerHelper.DoesContain(CustomerRandomizerHelper.RegionBasedPartTypes, choosableChoices[0].Type));
                UnityEngine.Debug.Log(regionWeightedChoices.ToString());
            }

            // Appends the part's own clash rules to the list for this call, filtering the part
            // types picked after it.
            foreach (var part_clash in part.ClashArrays)
            {
                clashList.Add(part_clash);
            }

            return part;
        }

        /// <summary>
        /// Frees the runtime atlas and material held by this customer's MixAndMatch.
        /// </summary>
        public void Cleanup()
        {
            _mixAndMatch.CleanUp();
        }
    }
}
