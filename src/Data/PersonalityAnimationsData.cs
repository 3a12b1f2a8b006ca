/*
 * A serializable row that holds, for one CatTrait, a boolean per animation name, covering sit,
 * sleep, stretch and personality animations. Field names are the serialized keys, so each must
 * match the data's column names exactly, including their current spelling and casing.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
	[Serializable]
	public class PersonalityAnimationsData : ItemData
	{
		/// <summary>
		/// Identifies the trait that the flags below belong to.
		/// </summary>
		public CatTrait Trait;
		public bool Sit_Bottom;
        public bool Sit_Idle;
        public bool Sit_Knead;
        public bool Sit_Lazy;
        public bool Sit_Lick_Hand;
        public bool Sit_Lick_Leg;
        public bool Sit_Low;
        public bool Sit_retard_Lick;
        public bool Sit_Roast;
        public bool Sleep_A;
        public bool Sleep_B;
        public bool Sleep_Back;
        public bool Sleep_Extreme;
        public bool Sleep_Idle;
        public bool Sleep_Sexy;
        public bool Sleep_Tucked;
        public bool Stretch;
        public bool Pers_Adventurous;
        public bool Pers_Assertive;
        public bool Pers_Capricious;
        public bool Pers_Chill;
        public bool Pers_Cuddly;
        public bool Pers_Curious;
        public bool Pers_Friendly;
        public bool Pers_Gentle;
        public bool Pers_Goofy;
        public bool Pers_Playful;
        public bool Pers_Shy;
        public bool Pers_Sleepy;
		public bool Pers_Smart;

	}
}
