/*
 * Concrete serializable ItemInstanceProvider holding KittenInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class KittenProvider : ItemInstanceProvider<KittenInstance> { }
}
