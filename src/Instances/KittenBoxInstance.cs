/*
 * Serializable item instance for a box of kittens, holding its KittenBoxState and kitten count,
 * built from CatItemData through the base constructor.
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
	public class KittenBoxInstance : ItemInstance
	{
		public KittenBoxState KittenBoxState;
		public int NumberOfKittens;

        public KittenBoxInstance() {}

        // Using constructed data
        public KittenBoxInstance(CatItemData catItemData) : base(catItemData) { }
	}
}
