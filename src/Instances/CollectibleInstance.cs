/*
 * Serializable records for a collectible reward tied to a customer, and for the parts that make up
 * a customer's look. CollectibleInstance keeps its TimeSpan duration through a double count of
 * seconds, copied in OnBeforeSerialize and read back in OnAfterDeserialize. Customer components
 * hold a part ID plus sprite mixes, which are not serialized.
 */
using CatCafe.Data;
using CatCafe.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class CollectibleInstance : ItemInstance
	{
		public CatCafe.Enums.Currency Currency;
		public long CurrencyAmount;
		public long BonusAmount;
		public List<CustomerComponentInstance> CustomerComponents;
		public string CatID;
		public string CustomerName;
		/// <summary>
		/// Empty by default; the reward constructor sets it, while the currency constructor sets
		/// Currency instead.
		/// </summary>
		public string Reward = "";
		public bool FreshThisSession = true;
		public bool ShouldDisplayBonusRibbon = false;
		[NonSerialized]
		public TimeSpan _timeTaken;
		/// <summary>
		/// Only this proxy survives serialization: a 90-second TimeSpan is saved as 90.0 and
		/// rebuilt from it.
		/// </summary>
		public double _timeTakenProxy;
		public string TableToSitOnID;
		public string SortingLayer;
		public int SortingOrder;
		public float offsetOnTableX;
		public float offsetOnTableY;
		public bool NoTable;

		public bool IsFake;

		public CollectibleInstance() : base() { }

		/// <summary>
		/// Sets ItemID to "-" and BonusAmount to 0; Currency and Reward are left to the chaining
		/// constructors.
		/// </summary>
		public CollectibleInstance(long currencyAmount, List<CustomerComponentInstance> customerComponents, string catID, string customerName, TimeSpan timeTaken, bool displayBonusRibbon = false)
		{
			CurrencyAmount = currencyAmount;
			CustomerComponents = customerComponents;
			CatID = catID;
			CustomerName = customerName;
			BonusAmount = 0;
			ItemID = "-";
			_timeTaken = timeTaken;
			ShouldDisplayBonusRibbon = displayBonusRibbon;
		}

		/// <summary>
		/// Both overloads below share the constructor above; the first argument, a reward string or
		/// a Currency, picks which field is filled.
		/// </summary>
		public CollectibleInstance(string reward, long currencyAmount, List<CustomerComponentInstance> customerComponents = null, string catID = null, string customerName = null, TimeSpan timeTaken = default(TimeSpan), bool displayBonusRibbon = false)
			: this(currencyAmount, customerComponents, catID, customerName, timeTaken, displayBonusRibbon)
		{
			Reward = reward;
		}

		public CollectibleInstance(CatCafe.Enums.Currency currency, long currencyAmount, List<CustomerComponentInstance> customerComponents = null, string catID = null, string customerName = null, TimeSpan timeTaken = default(TimeSpan), bool displayBonusRibbon = false)
			: this(currencyAmount, customerComponents, catID, customerName, timeTaken, displayBonusRibbon)
		{
			Currency = currency;
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			_timeTaken = TimeSpan.FromSeconds(_timeTakenProxy);
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
			_timeTakenProxy = _timeTaken.TotalSeconds;    // TimeSpan can not serialize and de-serialize.
		}
	}

	[Serializable]
	public class CustomerComponentInstance
	{
		public string PartID;
		/// <summary>
		/// Kept out of serialization and the inspector; both constructors start it as an empty
		/// list.
		/// </summary>
		[NonSerialized]
		[HideInInspector]
		public List<CustomerPartMixInstance> Mixes;

		public CustomerComponentInstance()
		{
			Mixes = new List<CustomerPartMixInstance>();
		}

		public CustomerComponentInstance(string partID)
		{
			PartID = partID;
			Mixes = new List<CustomerPartMixInstance>();
		}
	}

	[Serializable]
	public class CustomerPartMixInstance
	{
		public Sprite sprite;

		/// <summary>
		/// Spine attributes let the inspector offer slot and attachment names from a skeleton.
		/// </summary>
		[Spine.Unity.SpineSlot()]
		public string slot;

		[Spine.Unity.SpineAttachment()]
		public string key;

		/// <summary>
		/// The sprite starts null and can be supplied later through SetSprite.
		/// </summary>
		public CustomerPartMixInstance(string slot, string key) 
		{
			this.slot = slot;
			this.key = key;
			this.sprite = null;
		}

		public CustomerPartMixInstance(string slot, string key, Sprite sprite)
		{
			this.slot = slot;
			this.key = key;
			this.sprite = sprite;
		}

		public void SetSprite(Sprite sp) { this.sprite = sp; }
	}

	[Serializable]
	public class RandomCustomerInstance
	{
		public bool IsMale;
		public string FirstName;
		public string LastName;
		public int Age;
		public string OccupationID;
		public Enums.Region Region;
		public Enums.PersonalityType PersonalityType;
		public Enums.StarSign StarSign;
		public List<CustomerComponentInstance> Components;
		public bool IsUniqueCustomer;

		/// <summary>
		/// The component list is stored by reference, not copied.
		/// </summary>
		public RandomCustomerInstance(bool isMale, string firstName, int age, string occupationID, Enums.Region region, Enums.PersonalityType personalityType, Enums.StarSign starSign, List<CustomerComponentInstance> components, bool isUniqueCustomer = false)
		{
			IsMale = isMale;
			FirstName = firstName;
			Age = age;
			OccupationID = occupationID;
			Region = region;
			PersonalityType = personalityType;
			StarSign = starSign;
			Components = components;
			IsUniqueCustomer = isUniqueCustomer;
		}
	}
}
