/*
 * Serializable config row for a snapshot goal: required count range, objective type, interaction
 * state and whether a specific target is generated.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
    [Serializable]
    public class SnapshotGoalData : ItemData
    {
        public int RequiredCountMin;
        public int RequiredCountMax;
        public SnapshotObjectiveType SnapshotObjectiveType;
        public SnapshotInteractionState SnapshotInteractionState;
        public bool GenerateSpecificTarget;
    }
}
