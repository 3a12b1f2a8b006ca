/*
 * Keeps the time of the last news story. DateTime is not a field Unity serializes, so it travels
 * as a long: it is packed with ToBinary before serialization and restored with FromBinary
 * afterwards, alongside the base item's own hooks.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class NewsTrackerInstance : ItemInstance, ISerializationCallbackReceiver
    {
        [NonSerialized]
        public DateTime LastNewsStoryDateTime;
        public long LastNewsStoryDateTimeProxy;
        
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            LastNewsStoryDateTime = DateTime.FromBinary(LastNewsStoryDateTimeProxy);
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            LastNewsStoryDateTimeProxy = LastNewsStoryDateTime.ToBinary();
        }
    }
}
