/*
 * Serializable record of the floor and wall item IDs in use; a new instance starts with fixed
 * default furniture IDs.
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
	public class EnvironmentCustomisationInstance
	{
		public string FloorID;
		public string WallID;

		public EnvironmentCustomisationInstance()
		{
			FloorID = "FURN_018";
			WallID = "FURN_023";
		}
	}
}
