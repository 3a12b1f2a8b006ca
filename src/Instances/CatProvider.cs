/*
 * Concrete serializable ItemInstanceProvider holding CatInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class CatProvider : ItemInstanceProvider<CatInstance> { }
}
