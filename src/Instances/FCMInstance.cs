/*
 * Serializable state with an active flag, a renewal day count and three timestamps. Unity's
 * serializer does not store DateTime, so each DateTime field is marked NonSerialized and mirrored
 * in a long proxy: OnBeforeSerialize packs each one with ToBinary and OnAfterDeserialize restores
 * it with FromBinary, keeping its DateTimeKind. Code should read and write the DateTime fields,
 * because the proxies are only current right after one of these callbacks.
 */
using System;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;

namespace CatCafe.Instances
{
    [System.Serializable]
    public class FCMInstance: ISerializationCallbackReceiver
    {
        public bool FCMActive;
        public long DaysRenewedFor;
        [System.NonSerialized]
        public DateTime LastRenewalDate;
        [SerializeField]
        public long LastRenewalDateProxy;
        [System.NonSerialized]
        public DateTime LastBonusCurrencyClaimedDate;
        [SerializeField]
        public long LastBonusCurrencyClaimedDateProxy;
        [System.NonSerialized]
        public DateTime RenewalCountdownStartTime;
        [SerializeField]
        public long RenewalCountdownStartTimeProxy;

        public void OnAfterDeserialize()
        {
            // A proxy left at 0 restores as DateTime.MinValue.
            this.LastRenewalDate = DateTime.FromBinary(LastRenewalDateProxy);
            this.LastBonusCurrencyClaimedDate = DateTime.FromBinary(LastBonusCurrencyClaimedDateProxy);
            this.RenewalCountdownStartTime = DateTime.FromBinary(RenewalCountdownStartTimeProxy);
        }

        public void OnBeforeSerialize()
        {
            this.LastRenewalDateProxy = LastRenewalDate.ToBinary();
            this.LastBonusCurrencyClaimedDateProxy = LastBonusCurrencyClaimedDate.ToBinary();
            this.RenewalCountdownStartTimeProxy = RenewalCountdownStartTime.ToBinary();
        }
    }
}
