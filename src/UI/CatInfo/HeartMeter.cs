/*
 * Draws a cat's heart progress toward its next level as a fill bar and a count label. The injected
 * CatManager supplies the hearts needed for the cat's rarity and level. The child bar images and
 * value text are found by path once, at injection, so SetupHeartMeterWithCatInstance relies on
 * Initialize having run.
 */
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using Zenject;
using Runaway.Extensions;

using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Data;

namespace CatCafe.UI.CatInfo
{
	public class HeartMeter : MonoBehaviour
	{
		long _currentHearts;
		long _heartsRequiredToNextLevel;

		Image _barFill;
		Image _barBorder;
        Image _barGlow;
		Text _heartValue;

		CatManager _catManager;

		[Inject]
		void Initialize( CatManager catManager)
		{
			_catManager = catManager;

			GetReferences ();
		}

		private void GetReferences()
		{
			_barFill = transform.SearchForNamedChild<Image>("Bar/Image");
			_barBorder = transform.SearchForNamedChild<Image>("Bar/Border");
            _barGlow = transform.SearchForNamedChild<Image>("Bar/BarGlow");
			_heartValue = transform.SearchForNamedChild<Text>("HeartValue");
		}

		private void Start()
		{
		}

		public void SetupHeartMeterWithCatInstance(CatInstance cat)
		{
			CatItemData catData = cat.Data as CatItemData;

			_currentHearts = cat.HeartsForLevel;

			_heartsRequiredToNextLevel = _catManager.GetHeartRequirementsToUpgradeForRarityAndLevel (catData.Rarity, cat.Level);

			// Fill fraction: 3 of 10 hearts gives 0.3.
			float percentageOfActiveHearts = (float)_currentHearts / (float)_heartsRequiredToNextLevel;

			_barFill.fillAmount = percentageOfActiveHearts;

			// Once the requirement is met or exceeded, the bar switches to the complete look: pink
			// fill, white label, glow on and border off.
			if (_currentHearts >= _heartsRequiredToNextLevel)
			{
				_heartValue.color = Color.white;
				_barFill.color = ColourReference.GetColour(ColourEnum.HeartPink);
				_barBorder.enabled = false;
                _barGlow.enabled = true;
			}
			else
			{
				_heartValue.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
				_barFill.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
				_barBorder.enabled = true;
                _barGlow.enabled = false;
			}
			
			// The shown count is capped at the requirement, so 12 hearts of 10 reads 10/10.
			_heartValue.text = System.Math.Min(_currentHearts, _heartsRequiredToNextLevel).ToString() + "/" + _heartsRequiredToNextLevel.ToString();
		}
	}
}
