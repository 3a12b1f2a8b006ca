/*
 * Concrete serializable ItemInstanceProvider holding CollectibleInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class CollectibleProvider : ItemInstanceProvider<CollectibleInstance> { }
}
