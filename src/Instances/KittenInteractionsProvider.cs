/*
 * Concrete serializable ItemInstanceProvider holding KittenInteractionInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class KittenInteractionsProvider : ItemInstanceProvider<KittenInteractionInstance> { }
}
