/*
 * Describes one thing in a snapshot as an item ID, an object type and an interaction state, and is
 * used both as a requirement and as an observation. For a requirement, "-" for the ID, Free for
 * the type and None for the state each act as wildcards. IsSatisfiedBy compares only the fields
 * the requirement pins down. The ItemInstance constructor builds an observation, reading a cat's
 * interaction state from its AI.
 */
using System;
using CatCafe.Behaviours;
using CatCafe.Enums;
using JetBrains.Annotations;

namespace CatCafe.Instances
{
    [Serializable]
    public class SnapshotContentInstance
    {
        public string ItemID;
        public SnapshotObjectiveType SnapshotObjectiveType;
        public SnapshotInteractionState InteractionState;

        public SnapshotContentInstance()
        {
            // The default constructor gives a requirement that any content satisfies.
            ItemID = "-";
            SnapshotObjectiveType = SnapshotObjectiveType.Free;
            InteractionState = SnapshotInteractionState.None;
        }
        
        public SnapshotContentInstance(string itemID, SnapshotObjectiveType snapshotObjectiveType, SnapshotInteractionState interactionState)
        {
            ItemID = itemID;
            SnapshotObjectiveType = snapshotObjectiveType;
            InteractionState = interactionState;
        }

        public SnapshotContentInstance(ItemInstance itemInstance)
        {
            ItemID = itemInstance.ItemID;
            
            if (itemInstance is CatInstance catInstance)
            {
                SnapshotObjectiveType = SnapshotObjectiveType.Cat;
                CatBehaviour catBehaviour = (CatBehaviour) catInstance.Behaviour;
                // A cat counts as in an interaction whenever its AI holds a non-null
                // InteractionInstance.
                InteractionState = (catBehaviour.AI as AI.CatAI).InteractionInstance != null ? SnapshotInteractionState.InInteraction : SnapshotInteractionState.NotInInteraction;
            }
            else if (itemInstance is CustomerInstance customerInstance)
            {
                // Customers get only their type; the interaction state keeps its default value.
                SnapshotObjectiveType = SnapshotObjectiveType.Customer;
            }
        }

        /// <summary>
        /// Example: a requirement of ("-", Cat, InInteraction) accepts any cat that is interacting,
        /// whatever its ID, and rejects a customer at the type check.
        /// </summary>
        public bool IsSatisfiedBy(SnapshotContentInstance other)
        {
            if (ItemID != "-")
            {
                if (ItemID != other.ItemID) return false;
            }

            if (SnapshotObjectiveType != SnapshotObjectiveType.Free)
            {
                if(SnapshotObjectiveType != other.SnapshotObjectiveType) return false;
            }
            
            if (InteractionState != SnapshotInteractionState.None)
            {
                if(InteractionState != other.InteractionState) return false;
            }
            
            return true;
        }
        
        public override string ToString()
        {
            return $"ItemID: {ItemID}, Type: {SnapshotObjectiveType.ToString()}, Interaction: {InteractionState.ToString()}";
        }
    }
}
