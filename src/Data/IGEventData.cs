/*
 * A serializable definition of a timed in-game event: its texts, currency names, six tier targets
 * and rewards, and theme colours. After deserialization, OnAfterDeserialize converts the proxy
 * fields into fields callers use. A Unix timestamp becomes a DateTime, and two HTML colour strings
 * become Colors. Missing colours and a missing plural currency name get fallback values.
 * TierTargets and TierRewards expose the six numbered fields as lists in tier order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CatCafe.Managers;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class IGEventData : ItemData, ISerializationCallbackReceiver
    {
		public string EventTitle;
		public string EventSubtitle;
		public string EventDescription;
		public string EventImagePath;
		public IGEventType EventType;

		/// <summary>
		/// This field is excluded from serialization and is rebuilt from EventStartTimeProxy after
		/// each deserialization.
		/// </summary>
		[NonSerialized]
		public DateTime EventStartTime;
		public long EventStartTimeProxy;
		/// <summary>
		/// Measured in seconds, because GetEventEndTime adds it with AddSeconds.
		/// </summary>
		public long EventDuration;
		public int TargetEventCurrencyQuantity;

		public string ReplacementReward;
		public string SecondaryReplacementReward;

		public string EventNameLocalizationKey;

		public string EventCurrencyName;
		public string EventCurrencyNamePlural;

		public int Tier1Target;
		public int Tier2Target;
		public int Tier3Target;
		public int Tier4Target;
		public int Tier5Target;
		public int Tier6Target;

		public string Tier1Reward;
		public string Tier2Reward;
		public string Tier3Reward;
		public string Tier4Reward;
		public string Tier5Reward;
		public string Tier6Reward;

		public float EventCurrencyEarnRateModifier;

		public Color PrimaryColour;
		public Color SecondaryColour;

		/// <summary>
		/// HTML colour strings such as "#FF8800" that are parsed into PrimaryColour and
		/// SecondaryColour after loading.
		/// </summary>
		public string PrimaryColourProxy;
		public string SecondaryColourProxy;

		private Color _defaultPrimaryColour = new Color32(125, 125, 74, 255);
		private Color _defaultSecondaryColour = new Color32(175, 175, 107, 255);

		/// <summary>
		/// A parsed colour equal to fully transparent black, including an explicit "#00000000", is
		/// replaced by the matching default colour.
		/// </summary>
		private Color _doNotAcceptColour = new Color(0f, 0f, 0f, 0f);

		/// <summary>
		/// Builds a new list on each read, with tier 1 first, so editing the list does not change
		/// the fields.
		/// </summary>
		public List<int> TierTargets
		{
			get { return new List<int> { Tier1Target, Tier2Target, Tier3Target, Tier4Target, Tier5Target, Tier6Target }; }
		}

		public List<string> TierRewards
		{
			get { return new List<string> { Tier1Reward, Tier2Reward, Tier3Reward, Tier4Reward, Tier5Reward, Tier6Reward }; }
		}

        public void OnAfterDeserialize()
        {           
            this.EventStartTime = TimeManager.GetDateTimeFromUnixTimestamp(this.EventStartTimeProxy);

			ColorUtility.TryParseHtmlString(PrimaryColourProxy, out PrimaryColour);
			// The comparison runs after parsing, so whatever the parse leaves in PrimaryColour is
			// checked against the no-colour value.
			PrimaryColour = (PrimaryColour == _doNotAcceptColour) ? _defaultPrimaryColour : PrimaryColour;

			ColorUtility.TryParseHtmlString(SecondaryColourProxy, out SecondaryColour);
			SecondaryColour = (SecondaryColour == _doNotAcceptColour) ? _defaultSecondaryColour : SecondaryColour;

			// if there is no plural version set for the event currency, use the standard version
			if (string.IsNullOrEmpty(EventCurrencyNamePlural))
            {
                EventCurrencyNamePlural = EventCurrencyName;
            }

		}

        public void OnBeforeSerialize()
        {
        }

		public DateTime GetEventEndTime()
		{
			// Example: a start of 12:00 with EventDuration 3600 gives an end of 13:00.
			return EventStartTime.AddSeconds(this.EventDuration);
		}
	}
}
