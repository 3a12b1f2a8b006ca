/*
 * Serializable record of a shop pack ID, how many were bought and the day it was created.
 * DayCreated is a property, which Unity does not serialize, so the public long field carries it,
 * written with ToBinary before saving and read with FromBinary after loading.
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
	public class TimedShopPackInstance : ItemInstance
	{
		public string ShopPackID;
		public int AmountPurchased;

		public DateTime DayCreated
		{
			get;
			private set;
		}
		public long _dayCreatedProxy;

		public TimedShopPackInstance() { }

		// Called whenever a new shop item is created
		public TimedShopPackInstance(string shopPackID, DateTime dayCreated)
		{
			ShopPackID = shopPackID;
			DayCreated = dayCreated;
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
			_dayCreatedProxy = DayCreated.ToBinary();
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			DayCreated = DateTime.FromBinary(_dayCreatedProxy);
		}
	}
}
