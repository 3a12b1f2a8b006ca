/*
 * Concrete serializable ItemInstanceProvider holding ExpansionAreaInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class ExpansionAreaInstanceProvider : ItemInstanceProvider<ExpansionAreaInstance> { }
}
