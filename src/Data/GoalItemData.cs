/*
 * Serializable goal definition extending ItemData; the GoalInstance constructor copies each of its
 * fields into a live goal, and for Photo goals VarString must hold the JSON of a
 * SnapshotObjectiveInstance.
 */
using System;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using Newtonsoft.Json;
using CatCafe.Enums;

namespace CatCafe.Data
{
    [System.Serializable]
    public class GoalItemData : ItemData
    {
        public GoalType Type;
        public string CatID;
        public CatTrait Trait;
        public Currency CollectType;
        public ItemRarity BasketRarity;
        public float Amount;
        public string RewardType;
        public string Description;
        public IconSpriteType GoalIcon;
        public MinigameType Minigame;
        public TrackedEvent EventType;
        public bool SoloGoal;
        public int VarInt;
        public string VarString;
    }
}
