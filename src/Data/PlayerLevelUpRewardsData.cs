/*
 * A serializable row of up to three reward strings for a level, whose Level field is stored as
 * text.
 */
using System.Collections.Generic;

namespace CatCafe.Data
{
	[System.Serializable]
	public class PlayerLevelUpRewardsData : ItemData
	{
		public string Level;
		public string Reward1;
		public string Reward2;
		public string Reward3;

		/// <summary>
		/// Returns a new list in order, with any unset rewards included as they are.
		/// </summary>
		public List<string> Rewards
		{
			get { return new List<string>{Reward1, Reward2, Reward3}; }
		}
	}
}
