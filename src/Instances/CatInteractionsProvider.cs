/*
 * Concrete serializable ItemInstanceProvider holding CatInteractionInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class CatInteractionsProvider : ItemInstanceProvider<CatInteractionInstance> { }
}
