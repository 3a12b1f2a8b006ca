/*
 * Routes each tracked event to up to three consumers: analytics logging, world statistic counters
 * and goal handling. SetupEventLists fills the analytics and statistics lists from the flags in
 * TrackedEventDB. It must run before SendEvent, or neither consumer receives anything. Goal events
 * are added and removed at runtime. Each list is checked on its own, so a single event can reach
 * all three consumers.
 */
using CatCafe.Data;
using CatCafe.Enums;
using System.Collections.Generic;
using Zenject;

namespace CatCafe.Managers
{
	public class StatisticsManager
	{
		#region Fields and Properties

		private WorldManager _worldManager;
		private DataManager _dataManager;
		private AnalyticsManager _analyticsManager;
		private GoalManager _goalManager;

		/// <summary>
		/// SetupEventLists appends without clearing, so calling it twice duplicates entries.
		/// Contains still matches them.
		/// </summary>
		IList<TrackedEvent> _analyticsEvents = new List<TrackedEvent>();
		IList<TrackedEvent> _goalEvents = new List<TrackedEvent>();
		IList<TrackedEvent> _statisticsEvents = new List<TrackedEvent>();

		#endregion


		#region Initialization

		[Inject]
		void Initialize(WorldManager worldManager, DataManager dataManager, AnalyticsManager analyticsManager, GoalManager goalManager)
		{
			_worldManager = worldManager;
			_dataManager = dataManager;
			_analyticsManager = analyticsManager;
			_goalManager = goalManager;
		}

		#endregion


		#region Public Methods


		public void SetupEventLists()
		{
			foreach (TrackedEventData data in _dataManager.TrackedEventDB.Items)
			{
				if(data.Analytics)
				{
					_analyticsEvents.Add(data.TrackedEvent);
				}
				if(data.Stats)
				{
					_statisticsEvents.Add(data.TrackedEvent);
				}
			}
		}

		/// <summary>
		/// The optional data is passed to analytics and goals. The statistic counter ignores it,
		/// and null is passed through unchanged.
		/// </summary>
		public void SendEvent(TrackedEvent trackedEvent, System.Collections.Generic.Dictionary<string, string> data = null)
		{
			if (_analyticsEvents.Contains(trackedEvent))
			{
				SendAnalytic(trackedEvent, data);
			}
			if (_statisticsEvents.Contains(trackedEvent))
			{
				TrackStatistic(trackedEvent);
			}
			if(_goalEvents.Contains(trackedEvent))
			{
				ManageGoals(trackedEvent, data);
			}
		}

		public void AddTrackedEventToGoalTracking(TrackedEvent trackedEvent)
		{
			// No duplicate check is made. Remove drops only one occurrence, so an event added
			// twice stays goal-tracked after a single removal.
			_goalEvents.Add(trackedEvent);
		}

		public void RemoveTrackedEventToGoalTracking(TrackedEvent trackedEvent)
		{
			_goalEvents.Remove(trackedEvent);
		}

		#endregion


		#region Private Methods

		private void SendAnalytic(TrackedEvent trackedEvent, Dictionary<string, string> data)
		{
			_analyticsManager.LogAnalytic(trackedEvent, data);
		}

		private void TrackStatistic(TrackedEvent trackedEvent)
		{
			_worldManager.IncrementEvent(trackedEvent);
		}

		private void ManageGoals(TrackedEvent trackedEvent, Dictionary<string, string> data)
		{
			_goalManager.ManageGoals(trackedEvent, data);
		}
		#endregion
	}
}
