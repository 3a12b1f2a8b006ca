/*
 * A serializable row of assorted game tuning values. Time settings are stored as whole seconds.
 * TimeSpan properties convert them on each read; for example, a TieredIAPGapTime of 3600 gives a
 * one-hour TieredIAPTimeSpan.
 */
using System;

namespace CatCafe.Data
{
	[Serializable]
	public class MiscConfigData : ItemData
    {
		/// <summary>
		/// Field names act as the serialized keys, so renaming a field, including fixing this
		/// spelling, stops it from matching the data.
		/// </summary>
		public int InitalHeartsForDelivery;

		public int HeartRequirementIncrementRate;
		public int HeartRequirementMaxCap;

		public int KittenModeTarget;

		public int KittenCurrencyRewardBasic;
		public int KittenCurrencyRewardMinigame;
		public int KittenModeEnabled;

		public int HurryValueInMinsOf1HC;

		public int DeliveryVersionNumber;
		public int ShopListingVersionNumber;

		public int TieredIAPGapTime;
		public int TieredIAPRushTime;

		/// <summary>
		/// Computed from TieredIAPGapTime on every read; no TimeSpan value is stored in the data.
		/// </summary>
		public TimeSpan TieredIAPTimeSpan { get { return TimeSpan.FromSeconds(TieredIAPGapTime); } }

		public int IncentivisedShareIntervalSeconds;
		public int IncentivisedShareReward;

		public TimeSpan IncentivisedShareInterval { get { return TimeSpan.FromSeconds(IncentivisedShareIntervalSeconds); } }

		public int PickyCustomersEnabled;
		
		public int TraitRequirementLevel;
		public int SpecificCatRequirementLevel;
		public float TraitRequirementChance;
		public float SpecificCatRequirementChance;
		/// <summary>
		/// The rush-time counterpart, converted from the seconds in TieredIAPRushTime.
		/// </summary>
		public TimeSpan TieredIAPRushTimeSpan { get { return TimeSpan.FromSeconds(TieredIAPRushTime); } }
		
		public float EventBoosterBoost;
		public float EventBoosterPackTimePercent;
		
		public int VideoBasketLevelRequirement;
		public int ClearFurnitureButtonLevelRequirement;
		public int First20MinBasketNumber;
	}
}
