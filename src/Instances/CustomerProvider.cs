/*
 * Concrete serializable ItemInstanceProvider for CustomerInstance items; it adds nothing to the
 * generic base class.
 */
using System;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;

namespace CatCafe.Instances
{
	[Serializable]
	public class CustomerProvider : ItemInstanceProvider<CustomerInstance> { }
}
