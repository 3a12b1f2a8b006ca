/*
 * Live goal built from a GoalItemData: the constructor copies the definition's fields and stamps
 * the creation day, and leaves progress and reward flags at their defaults. DayCreated crosses
 * Unity serialization as a long proxy. Photo goals keep their objective as JSON in VarString,
 * which is parsed into a cached SnapshotObjectiveInstance and written back before each save so
 * edits persist. SnapshotObjectiveInstance counts the snapshot contents that meet its rule and
 * picks a localisation key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;
using Newtonsoft.Json;

namespace CatCafe.Instances
{
    [System.Serializable]
    public class GoalInstance : ItemInstance
    {
        public bool IsBurntIn;
        public float currentAmount;
        public bool RewardGiven;
        public bool SoloGoal;
        public bool RewardDoubleCheck;

        [System.NonSerialized]
        public DateTime DayCreated;
        [SerializeField]
        public long DayCreatedProxy;

        public GoalType Type;
        public string CatID;
        public CatTrait Trait;
        public Currency CollectType;
        public ItemRarity BasketRarity;
        public float Amount;
        public string RewardType;
        public bool RewardShown;
        public string Description;
        public IconSpriteType GoalIcon;
        public MinigameType Minigame;
        public TrackedEvent EventType;
        public int VarInt;
        public string VarString;
        /// <summary>
        /// Initialised inline, so a new goal starts with an empty list rather than null.
        /// </summary>
        public List<string> customerBioNamesUsed = new List<string>();

        /// <summary>
        /// Private and without SerializeField, so Unity does not save it; VarString is its saved
        /// form.
        /// </summary>
        private SnapshotObjectiveInstance _snapshotObjectiveInstance;

        public SnapshotObjectiveInstance SnapshotObjectiveInstance
        {
            // Returns null for any non-Photo goal. Otherwise it parses VarString once and caches
            // the result; if parsing gives null, the parse is tried again on the next access.
            get
            {
                if (Type != GoalType.Photo)
                {
                    return null;
                }

                if (_snapshotObjectiveInstance == null)
                {                                        
                    _snapshotObjectiveInstance = JsonConvert.DeserializeObject<SnapshotObjectiveInstance>(VarString);
                    
                    return _snapshotObjectiveInstance;
                }

                return _snapshotObjectiveInstance;
            }
        }

        public GoalInstance() { }

        public GoalInstance(GoalItemData goalItemData, DateTime day) : base(goalItemData)
        {
            this.SoloGoal = goalItemData.SoloGoal;
            this.Type = goalItemData.Type;
            this.CatID = goalItemData.CatID;
            this.Trait = goalItemData.Trait;
            this.CollectType = goalItemData.CollectType;
            this.BasketRarity = goalItemData.BasketRarity;
            this.Amount = goalItemData.Amount;
            this.RewardType = goalItemData.RewardType;
            this.Description = goalItemData.Description;
            this.GoalIcon = goalItemData.GoalIcon;
            this.Minigame = goalItemData.Minigame;
            this.EventType = goalItemData.EventType;
            this.VarInt = goalItemData.VarInt;
            this.VarString = goalItemData.VarString;
            DayCreated = day;

            // Parsed here so the cache is set before the first save, because OnBeforeSerialize
            // would otherwise write an unset cache over VarString.
            if (Type == GoalType.Photo)
            {
                _snapshotObjectiveInstance = JsonConvert.DeserializeObject<SnapshotObjectiveInstance>(VarString);
            }
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            DayCreatedProxy = DayCreated.ToBinary();

            // Photo only: refreshes VarString from the cached object, so changes made to it, such
            // as RequiredCount, survive saving.
            if (Type == GoalType.Photo)
            {
                VarString = JsonConvert.SerializeObject(_snapshotObjectiveInstance);
            }
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            DayCreated = DateTime.FromBinary(DayCreatedProxy);

            if (Type == GoalType.Photo)
            {
                // Rebuilds the cache, which Unity does not restore, from the freshly loaded
                // VarString.
                _snapshotObjectiveInstance = JsonConvert.DeserializeObject<SnapshotObjectiveInstance>(VarString);
            }
        }
    }

    [Serializable]
    public class SnapshotObjectiveInstance
    {
        public SnapshotContentInstance SnapshotContentInstance;
        public int RequiredCount;

        /// <summary>
        /// Reads the nested content, so it throws if SnapshotContentInstance is null.
        /// </summary>
        public bool RequiresFullCafe => SnapshotContentInstance.SnapshotObjectiveType == SnapshotObjectiveType.FullCafe;

        public SnapshotObjectiveInstance(int requiredCount, string itemID, SnapshotObjectiveType snapshotObjectiveType, SnapshotInteractionState snapshotInteractionState)
        {
            SnapshotContentInstance = new SnapshotContentInstance(itemID, snapshotObjectiveType, snapshotInteractionState);
            RequiredCount = requiredCount;
        }

        // Returns TRUE if at least RequiredCount of the provided contents satisfy this objective
        public bool AttemptContentMatch(List<SnapshotContentInstance> snapshotContentInstances)
        {
            // Every content is checked, with no early exit. For example, RequiredCount 2 and three
            // contents of which two match gives true; an empty list gives true only when
            // RequiredCount is 0 or less; a null list throws.
            int numMatchingContent = 0;

            foreach (SnapshotContentInstance snapshotContent in snapshotContentInstances)
            {
                if (SnapshotContentInstance.IsSatisfiedBy(snapshotContent))
                {
                    numMatchingContent++;
                }
            }

            if (numMatchingContent >= RequiredCount)
            {
                return true;
            }

            return false;
        }

        public string GetLocalisationKeyForObjective()
        {            
            if (SnapshotContentInstance.SnapshotObjectiveType == SnapshotObjectiveType.FullCafe)
            {
                return "SNAPSHOT_GOAL_FULL_CAFE";
            }
            else if (SnapshotContentInstance.SnapshotObjectiveType == SnapshotObjectiveType.Cat)
            {
                // Cat trace: count 1 with an ItemID other than "-" gives the specific-subject key;
                // count 1 with ItemID "-" and Interacting gives the interaction key; anything
                // else, such as count 3, falls through to the relaxing-cats key.
                if (RequiredCount == 1)
                {
                    if (SnapshotContentInstance.ItemID != "-")
                    {
                        return "SNAPSHOT_GOAL_SPECIFIC_SUBJECT";
                    }
                    else if (SnapshotContentInstance.InteractionState == SnapshotInteractionState.Interacting)
                    {
                        return "SNAPSHOT_GOAL_INTERACTION";
                    }
                }
            
                return "SNAPSHOT_GOAL_RELAXING_CATS";
            }
            else if (SnapshotContentInstance.SnapshotObjectiveType == SnapshotObjectiveType.Customer)
            {
                // Customer objectives use the specific-subject key regardless of count.
                return "SNAPSHOT_GOAL_SPECIFIC_SUBJECT";
            }
        
            // Any other objective type returns this literal text, not a localisation key.
            return "error creating objective string";
        }

        public override string ToString()
        {
            // For example, RequiredCount 2 on a FullCafe objective gives "2x <content text>, Key:
            // SNAPSHOT_GOAL_FULL_CAFE".
            return string.Format("{0}x {1}, Key: {2}", RequiredCount, SnapshotContentInstance, GetLocalisationKeyForObjective());
        }
    }
}
