/*
 * A serializable row naming a tracked event, with Stats and Analytics flags.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class TrackedEventData : ItemData
	{
		public TrackedEvent TrackedEvent;
		public string      EventName;
		public bool        Stats;
		public bool        Analytics;
	}
}
