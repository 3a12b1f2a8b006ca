/*
 * Schedules VIP customers. After game start, the next arrival is set to the last recorded VIP
 * arrival plus eight hours. Each tick raises NextCustomerShouldBeVIP once that time has passed.
 * QueueVIPArrival raises the flag immediately with a specific customer. VIPCustomerHasArrived
 * clears the flag and the pending customer, records the current time and moves the schedule
 * forward. The accessor methods read single fields from VIPCustomerDB by ID.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using System;
using Zenject;

namespace CatCafe.Managers
{
	public class VIPManager : ITickable, IGameStartable
	{
		#region Fields and Properties

		// Turn this off if there is a bug in the VIP system and we want to pull
		// it from the game without doing too much surgery
		public const Boolean VIPsEnabled = true;
		public Boolean NextCustomerShouldBeVIP = false;
		public VIPCustomerData PendingVIP;

		WorldManager _worldManager;
		TimeManager _timeManager;
		StartableManager _startableManager;
		DataManager _dataManager;
		/// <summary>
		/// Holds default(DateTime) until GameStarted computes it, so any tick before then finds the
		/// arrival time already passed.
		/// </summary>
		DateTime NextVIPArrivalTime;

		const Int32 HOURS_BETWEEN_VIPS = 8;

		#endregion

		public void Tick()
		{
			// Example: last arrival at 09:00 gives a next arrival of 17:00. At 17:00 the
			// difference is zero, and the flag is raised.
			if (NextVIPArrivalTime - _timeManager.GetTime() <= TimeSpan.Zero)
			{
				// Once raised, the flag stays true on every tick until VIPCustomerHasArrived
				// clears it.
				if (!NextCustomerShouldBeVIP)
				{
					NextCustomerShouldBeVIP = true;
				}
			}
		}

		#region Initialization

		[Inject]
		private void Initialize(WorldManager worldManager, TimeManager timeManager, StartableManager startableManager, DataManager dataManager)
		{
			_worldManager = worldManager;
			_timeManager = timeManager;
			_startableManager = startableManager;
			_dataManager = dataManager;

			// The arrival time is first computed in GameStarted, not here.
			_startableManager.RegisterForStartup(this);
		}

		#endregion

		public void VIPCustomerHasArrived()
		{
			NextCustomerShouldBeVIP = false;
			PendingVIP = null;
			// The time must be stored first, because CalculateNextVIPArrivalTime reads it back
			// from the world manager.
			_worldManager.SetLastVIPArrivalTime(_timeManager.GetTime());
			CalculateNextVIPArrivalTime();
		}

		public void QueueVIPArrival(VIPCustomerData vipCustomerInstance)
		{
			// Raises the flag regardless of the timer. The schedule is only reset when the VIP
			// arrives.
			NextCustomerShouldBeVIP = true;
			PendingVIP = vipCustomerInstance;
		}

		private void CalculateNextVIPArrivalTime()
		{
			NextVIPArrivalTime = _worldManager.GetLastVIPArrivalTime() + TimeSpan.FromHours(HOURS_BETWEEN_VIPS);
		}

		#region IGameStartable implementation

		public void GameStarted()
		{
			CalculateNextVIPArrivalTime();
		}

		#endregion


		#region Accessors for VIP Data classes

		public String[] GetParagraphsForVIPCustomer(String customerID)
		{
			VIPCustomerData customerData = _dataManager.VIPCustomerDB.GetByID(customerID);
			// Always returns four entries in slot order, including slots that are empty in the
			// data.
			return new String[] { customerData.Description1, customerData.Description2, customerData.Description3, customerData.Description4};
		}

		public System.Collections.Generic.List<CustomerComponentInstance> GetPartsForVIPCustomer(String customerID)
		{
			return _dataManager.VIPCustomerDB.GetByID(customerID).Parts;
		}

		public string GetNameForVIPCustomer(String customerID)
		{
			return _dataManager.VIPCustomerDB.GetByID(customerID).Name;
		}

		public int GetAgeForVIPCustomer(String customerID)
		{
			return _dataManager.VIPCustomerDB.GetByID(customerID).Age;
		}

		public CatTrait[] GetDesiredTraitsForVIPCustomer(String customerID)
		{
			VIPCustomerData customerData = _dataManager.VIPCustomerDB.GetByID(customerID);
			// Four traits are returned in slot order, like the description paragraphs.
			return new CatTrait[] { customerData.DesiredTrait1, customerData.DesiredTrait2, customerData.DesiredTrait3, customerData.DesiredTrait4};
		}

		public Boolean GetIsMaleForVIPCustomer(String customerID)
		{
			return _dataManager.VIPCustomerDB.GetByID(customerID).IsMale;
		}

		public string GetOccupationForVIPCustomer(String customerID)
		{
			// Returns the stored occupation ID field as it is.
			return _dataManager.VIPCustomerDB.GetByID(customerID).OccupationID;
		}

		#endregion
	}
}
