/*
 * Concrete serializable ItemInstanceProvider holding GoalInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class GoalProvider : ItemInstanceProvider<GoalInstance> { }
}
