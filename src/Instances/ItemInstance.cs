/*
 * Holds the saved state of one placed item: its IDs, a 2D position and an in-world flag. It also
 * holds two runtime-only links, the behaviour and the item data, which the serializer skips.
 * SetBehaviour links the instance and behaviour in both directions. Before each serialization the
 * position is copied from the behaviour's transform.
 */
using UnityEngine;
using CatCafe.Behaviours;
using System;

namespace CatCafe.Instances {

[Serializable]
public class ItemInstance : ISerializationCallbackReceiver, IEquatable<ItemInstance> {
        public string InstanceID;
        public string ItemID;
        public float PositionX;
        public float PositionY;
        public bool IsInWorld;

        /// <summary>
        /// Runtime-only, so it is empty after loading until SetBehaviour is called again.
        /// </summary>
        [NonSerialized]
        public BehaviourBase Behaviour;

        [NonSerialized]
        public Data.ItemData Data;

        protected ItemInstance() {}

        protected ItemInstance(Data.ItemData itemData) {
                Data = itemData;
                ItemID = itemData.ID;
        }

        /// <summary>
        /// Passing true for forceNewInstaceID replaces an existing ID, which gives the instance a
        /// new identity.
        /// </summary>
        public void SetBehaviour(BehaviourBase behaviour, bool forceNewInstaceID = false) {
                Behaviour = behaviour;
                behaviour.ItemInstance = this;

                if (forceNewInstaceID || InstanceID == null || InstanceID == "") {
                        InstanceID = System.Guid.NewGuid().ToString();
                }
        }

        public virtual void OnAfterDeserialize() {}

        /// <summary>
        /// The position is only refreshed while a behaviour is attached; otherwise the last stored
        /// values are kept.
        /// </summary>
        public virtual void OnBeforeSerialize() {
                if (Behaviour != null) {
                        PositionX = Behaviour.transform.position.x;
                        PositionY = Behaviour.transform.position.y;
                }
        }

        /// <summary>
        /// Two instances match only when both the instance ID and the item ID are equal.
        /// </summary>
        public bool Equals(ItemInstance other) {
                return InstanceID == other.InstanceID &&
                       ItemID == other.ItemID;
        }
}

}
