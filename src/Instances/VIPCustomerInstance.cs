/*
 * Serializable state for a VIP customer, extending the customer instance with counts of unlocked
 * paragraphs and revealed fields, the unlocked traits and a first-session flag.
 */
using System;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using Spine.Unity;
using UnityEngine;
using Zenject;

namespace CatCafe.Instances
{
    [Serializable]
    public class VIPCustomerInstance : CustomerInstance
    {
        public int NoParagraphsUnlocked;
        public int NoFieldsRevealed;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public CatTrait[] UnlockedTraits = new CatTrait[0];

        public bool HasDoneFirstSession;

        public VIPCustomerInstance()
        {
            DesiredLevel = 1;
        }

        /// <summary>
        /// Chains to the parameterless constructor, takes the ID from the data, sets a 30-minute
        /// maximum wait and marks the random instance as generated.
        /// </summary>
        public VIPCustomerInstance(VIPCustomerData data) : this()
        {
            ItemID = data.ID;
            DesiredLevel = 1;
            NoParagraphsUnlocked = 0;

            MaxWaitTime = TimeSpan.FromMinutes(30);
            HasRandomInstanceGenerated = true;
        }
    }
}
