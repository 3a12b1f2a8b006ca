/*
 * Concrete serializable ItemInstanceProvider holding FurnitureInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class FurnitureProvider : ItemInstanceProvider<FurnitureInstance> { }
}
