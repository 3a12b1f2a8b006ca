/*
 * Concrete serializable ItemInstanceProvider holding TimedEventInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class TimedEventInstanceProvider : ItemInstanceProvider<TimedEventInstance> { }
}
