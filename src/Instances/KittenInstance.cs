/*
 * CatInstance with a flag that KittenInteractionInstance sets true while the kitten is with a
 * customer.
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
	public class KittenInstance : CatInstance
	{
		public bool IsInCustomerInteraction;
	}
}
