/*
 * Records one signed currency change with its time, which is carried through serialization as a
 * long built by ToBinary.
 */
using System;
using CatCafe.Data;
using CatCafe.Enums;
using Runaway.Extensions;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class TransactionInstance : ISerializationCallbackReceiver
    {
        [NonSerialized]
        public DateTime TransactionTime;

        public long TransactionTimeProxy;
        public int TransactionID;
        public Currency Currency;
        public long Delta;
        public bool IsFakeTransaction;
        public string Description;
        
        public TransactionInstance(Currency currency, long delta, DateTime time)
        {
            TransactionTime = time;
            // The ID is the time's hash, so two transactions made at the same instant share an ID.
            TransactionID = TransactionTime.GetHashCode();
            Currency = currency;
            Delta = delta;
        }

        public TransactionInstance GetRollbackTransaction()
        {
            // Negates the delta, so +50 becomes -50, and stamps the time one tick later so the
            // rollback has a distinct time.
            return new TransactionInstance(Currency, -Delta, TransactionTime + TimeSpan.FromTicks(1));
        }
        
        public void OnAfterDeserialize()
        {
            TransactionTime = DateTime.FromBinary(TransactionTimeProxy);
        }

        public void OnBeforeSerialize()
        {
            TransactionTimeProxy = TransactionTime.ToBinary();
        }
        
        public override string ToString()
        {
            // Negative deltas print their own minus sign; zero and positive deltas get a plus, as
            // in +0.
            string value = Delta < 0 ? "" : "+";
            return $"{TransactionID} [{TransactionTime.ToLongTimeString()}]: {value}{Delta} {Currency.ToString()}";
        }
    }
    
}
