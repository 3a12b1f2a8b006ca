/*
 * Serializable timed event of a given type with an active flag, a start time and a duration. Both
 * time values cross Unity serialization as proxies: the start as a ToBinary long and the duration
 * as total seconds.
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
	public class TimedEventInstance : ItemInstance
	{
		public TimedEventType EventType;

		public bool IsEventActive = false;

		[NonSerialized]
		public DateTime EventStartTime;
		
		[SerializeField]
		public long EventStartTimeProxy;

		[NonSerialized]
		public TimeSpan EventDuration;
		
		[SerializeField]
		public double EventDurationProxy;

		public TimedEventInstance(TimedEventType eventType)
		{
			EventType = eventType;
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			
			EventStartTime = DateTime.FromBinary(EventStartTimeProxy);
			EventDuration = TimeSpan.FromSeconds(EventDurationProxy);
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
			
			EventStartTimeProxy = EventStartTime.ToBinary();
			// For example, 90 minutes is saved as 5400.0 and restored with
			// TimeSpan.FromSeconds(5400).
			EventDurationProxy = EventDuration.TotalSeconds;
		}
	}
}
