/*
 * Keeps the screen origin for transaction feedback. Unity does not serialize the Vector2 here, so
 * its components are copied into PositionX and PositionY before serialization and rebuilt from
 * them afterwards.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class TransactionFeedbackInstance : ISerializationCallbackReceiver
    {
        [NonSerialized]
        public Vector2 Origin;
  
        public float PositionX;

        public float PositionY;

        public bool WaitForFeedback;

        /// <summary>
        /// This constructor leaves Origin at zero.
        /// </summary>
        public TransactionFeedbackInstance(bool showFeedback)
        {
            WaitForFeedback = showFeedback;
        }

        /// <summary>
        /// This constructor leaves WaitForFeedback false.
        /// </summary>
        public TransactionFeedbackInstance(Vector2 origin)
        {
            Origin = origin;
        }

        public void OnAfterDeserialize()
        {
            Origin = new Vector2(PositionX, PositionY);
        }

        public void OnBeforeSerialize()
        {
            PositionX = Origin.x;
            PositionY = Origin.y;
        }
    }
}
