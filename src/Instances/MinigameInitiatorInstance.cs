/*
 * Serializable item instance that adds a single MinigameType field; both of its serialisation
 * callback overrides are empty.
 */
using CatCafe.Enums;
using System;

namespace CatCafe.Instances
{
    [Serializable]
    public class MinigameInitiatorInstance : ItemInstance
    {
        public MinigameType MinigameType;

        #region Serialisation

        public override void OnBeforeSerialize()
        {
        }

        public override void OnAfterDeserialize()
        {
        }

        #endregion
    }
}
