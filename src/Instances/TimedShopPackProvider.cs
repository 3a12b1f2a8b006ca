/*
 * Concrete serializable ItemInstanceProvider holding TimedShopPackInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class TimedShopPackProvider : ItemInstanceProvider<TimedShopPackInstance> { }
}
