/*
 * Drives the membership shop area, which has two layouts: a member layout with up to three daily
 * currency rewards and a claim button, and a non-member layout with a prize cat portrait and a
 * promotional label. Zenject calls Initialize, which stores the managers, subscribes to three
 * FCMManager events and caches child UI references by path. Start and every event handler funnel
 * into Refresh, which reads membership state, days remaining and reward status from FCMManager and
 * restyles both layouts. Claiming spawns one collectible per unclaimed reward at its slot, then
 * asks FCMManager to record the claim date.
 */
using System.Collections.Generic;
using DG.Tweening;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UIControllers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Localization;
using CatCafe.UI.UIButton;
using CatCafe.Data;

namespace CatCafe.UI
{
	public class FCMShopArea : MonoBehaviour
	{
		/// <summary>
		/// Roots of the two alternative layouts; Refresh activates exactly one of them based on
		/// IsPlayerFCM.
		/// </summary>
		Transform _memberYESRoot;
		Transform _memberNOPERoot;

		/// <summary>
		/// The claim button's image also gives the fallback spawn position for collectibles of
		/// rewards beyond the third slot.
		/// </summary>
		Image _claimButton;
		Image _claimButtonCover;

		Image _reward1Image;
		Text _reward1Text;
		Image _reward2Image;
		Text _reward2Text;
		Image _reward3Image;
		Text _reward3Text;

		Text _daysLeftText;
		LocalizedText _localizedDaysLeftText;

		/// <summary>
		/// Built in GetReferences in slot order, so reward index i always maps to slot i+1 in the
		/// hierarchy.
		/// </summary>
		List<Image> _rewardImages;
		List<Text> _rewardTexts;

		Text _dailyRewardStatus;
		LocalizedText _dailyRewardStatusLocalized;

		CustomButton _nopeBacking;

		Image _rewardCatPortrait;

		Text _exclusiveText;
		LocalizedText _localizedExclusiveText;

		RectTransform _nopeCurrenciesRoot;

		private FCMManager _fcmManager;
		private ResourceManager _resourceManager;
		private ObdevikClubMemberController _fcmController;
		private LocalizationManager _localizationManager;
		private WorldManager _worldManager;
		private DataManager _dataManager;
		private DeviceManager _deviceManager;
		private CollectibleManager _collectibleManager;

		/// <summary>
		/// Added to a reward image's world position when spawning a claim collectible, lifting it
		/// 0.2 units above the slot.
		/// </summary>
		private Vector2 _claimCollectibleOffset = new Vector2(0f, 0.2f);

		private int _fcmDaysLeft;

		/// <summary>
		/// References are cached here, so Start's first Refresh can already use the manager and the
		/// cached children.
		/// </summary>
		[Inject]
		void Initialize(
			FCMManager fcmManager, 
			ResourceManager resourceManager,
            ObdevikClubMemberController fcmController,
			LocalizationManager localizationManager,
			WorldManager worldManager,
			DataManager dataManager,
			DeviceManager deviceManager,
			CollectibleManager collectibleManager)
		{
			_fcmManager = fcmManager;
			_resourceManager = resourceManager;
            _fcmController = fcmController;
			_localizationManager = localizationManager;
			_worldManager = worldManager;
			_dataManager = dataManager;
			_deviceManager = deviceManager;
			_collectibleManager = collectibleManager;

			// The panel refreshes whenever the reward status, the day or the membership status
			// changes; these handlers are unsubscribed in OnDestroy.
			_fcmManager.OnCurrencyRewardStatusUpdated += HandleCurrencyRewardStatusUpdated;
			_fcmManager.OnFCMDayTickOver += HandleFCMDayTickOver;
			_fcmManager.OnFCMStatusChanged += HandleFCMStatusChanged;

			// Must run after the roots exist in the hierarchy; all later lookups hang off
			// _memberYESRoot or _memberNOPERoot.
			GetReferences();
		}

		/// <summary>
		/// Child paths are slash-separated and relative to the two layout roots, so they must match
		/// the prefab hierarchy exactly.
		/// </summary>
		private void GetReferences () 
		{
			_memberYESRoot = gameObject.transform.SearchForNamedChild ("MemberYES");
			_memberNOPERoot = gameObject.transform.SearchForNamedChild ("MemberNOPE");

			var claimButtonTransform = _memberYESRoot.SearchForNamedChild ("ClaimButton");
			_claimButton = claimButtonTransform.SearchForNamedChild<Image> ("Image");
			_claimButtonCover = claimButtonTransform.SearchForNamedChild<Image>("Cover");

			var rewardsRoot = _memberYESRoot.SearchForNamedChild ("ClaimArea/Rewards");

			_reward1Image = rewardsRoot.SearchForNamedChild<Image> ("Reward1/Image");
			_reward1Text = rewardsRoot.SearchForNamedChild<Text> ("Reward1/Quantity");

			_reward2Image = rewardsRoot.SearchForNamedChild<Image> ("Reward2/Image");
			_reward2Text = rewardsRoot.SearchForNamedChild<Text> ("Reward2/Quantity");

			_reward3Image = rewardsRoot.SearchForNamedChild<Image> ("Reward3/Image");
			_reward3Text = rewardsRoot.SearchForNamedChild<Text> ("Reward3/Quantity");

			_daysLeftText = _memberYESRoot.SearchForNamedChild<Text> ("DaysLeft/Text");

			// The LocalizedText components sit on the same objects as the Text fields found just
			// above.
			_localizedDaysLeftText = _daysLeftText.GetComponent<LocalizedText>();

            _rewardImages = new List<Image> { _reward1Image, _reward2Image, _reward3Image };
			_rewardTexts = new List<Text> { _reward1Text, _reward2Text, _reward3Text };

			_nopeBacking = _memberNOPERoot.SearchForNamedChild<CustomButton> ("Backing");

			_dailyRewardStatus = _memberYESRoot.SearchForNamedChild<Text> ("DailyRewardStatus");

			_dailyRewardStatusLocalized = _dailyRewardStatus.GetComponent<LocalizedText>();

			_rewardCatPortrait = _memberNOPERoot.SearchForNamedChild<Image>("ImagesRoot/CatPortrait");
            _exclusiveText = _memberNOPERoot.SearchForNamedChild<Text>("FCMLabel/LabelText");
            _localizedExclusiveText = _exclusiveText.GetComponent<LocalizedText>();
            _nopeCurrenciesRoot = _memberNOPERoot.SearchForNamedChild<RectTransform>("ImagesRoot/CurrencyRoot");
		}
		
		void Start () 
		{
			// The first draw uses the manager's current unclaimed list; later draws come from the
			// event handlers.
			Refresh(_fcmManager.GetUnclaimedCurrencyRewards());
		}

		void OnDestroy ()
		{
			// If injection never ran there are no subscriptions to remove, and the manager
			// reference would be null.
			if (_fcmManager == null)
			{
				return;
			}

			_fcmManager.OnCurrencyRewardStatusUpdated -= HandleCurrencyRewardStatusUpdated;
			_fcmManager.OnFCMDayTickOver -= HandleFCMDayTickOver;
			_fcmManager.OnFCMStatusChanged -= HandleFCMStatusChanged;
		}

	    /// <summary>
	    /// When currencyRewards is null or has no positive quantity, atLeastOneReward stays false,
	    /// so the slots are faded and the claim cover is shown.
	    /// </summary>
	    public void Refresh(List<ItemInfoInstance> currencyRewards = null)
		{
			//Switch between YES and NOPE member versions of layout
            FCMState fcmState = _fcmManager.GetCurrentFCMState();
		    bool isFCM = _fcmManager.IsPlayerFCM();
            _memberYESRoot.gameObject.SetActive(isFCM);
            _memberNOPERoot.gameObject.SetActive(!isFCM);

			// The status text depends only on the count of unclaimed bonus days, not on the
			// currencyRewards list passed in.
			if (_fcmManager.GetNumDaysBonusCurrencyLeftUnclaimed() > 0)
			{
				_dailyRewardStatusLocalized.SetKeyAndUpdate("FCM_CURRENCY_READY");
			}
			else
			{
				_dailyRewardStatusLocalized.SetKeyAndUpdate("FCM_CURRENCY_UNAVAILABLE");
			}

			//Update time left text
			var daysLeft = _fcmManager.GetPortionalDaysOfMembershipRemaining();
			_fcmDaysLeft = daysLeft;
			// The localized format string receives the day count as {0}; for example, 5 days fills
			// it with "5".
			var daysLeftString = string.Format(_localizationManager.GetString ("DAYS_LEFT_FORMATTABLE"), daysLeft.ToString ());

			_daysLeftText.text = daysLeftString;

			//Check if Cat Prize has been claimed and show if not
			_rewardCatPortrait.gameObject.SetActive(false);
            switch (fcmState)
            {
                // The Active case leaves the label with whatever key it last had.
                case FCMState.Active:
					//Active not exclusive
                    break;
                case FCMState.NonMember:
                    _localizedExclusiveText.SetKeyAndUpdate("EXCLUSIVE");
                    break;
                case FCMState.AwaitingRenewal:
                    _localizedExclusiveText.SetKeyAndUpdate("SPECIAL_DEAL");
                    break;
            }

            // A locked reward cat moves the currency row to local x 22.25 to make room for the
            // portrait; otherwise the row returns to 0. Both moves use zero-duration tweens.
            if (!_worldManager.HasPlayerUnlockedCat(_fcmManager.RewardCatID))
            {
				_rewardCatPortrait.gameObject.SetActive (true);

                SetCatPrize(_fcmManager.RewardCatID);
                _nopeCurrenciesRoot.DOLocalMoveX(22.25f, 0);
            }
            else
			{
                _nopeCurrenciesRoot.DOLocalMoveX(0, 0);
            }
            

			//Set reward amounts and claim button enabled status
			foreach (var image in _rewardImages)
			{
				image.DOFade(1, 0f);
			}

			for (int i = 0; i < _rewardTexts.Count; i++)
			{
				_rewardTexts[i].DOFade(1, 0f);
			}

			bool atLeastOneReward = false;

			if (currencyRewards != null)
			{
				for (int i = 0; i < currencyRewards.Count; i++)
				{
					if (currencyRewards[i].Quantity > 0)
					{
						atLeastOneReward = true;
					}

					// Rewards beyond the three slots still count toward atLeastOneReward but are
					// not drawn; with four rewards, index 3 only affects that flag.
					if (i < _rewardTexts.Count)
					{
						// "n0" adds group separators and no decimals, so 1500 shows as "1,500"
						// under an English culture.
						_rewardTexts[i].text = currencyRewards[i].Quantity.ToString ("n0");
					}

					if (i < _rewardImages.Count)
					{
                        _resourceManager.GetCurrencySpriteIntoImage(currencyRewards[i].Currency, _rewardImages[i]);
					}
				}
			}

			//Grey out rewards if already claimed
			if(!atLeastOneReward)
			{
				foreach (var image in _rewardImages)
				{
					image.DOFade(0.5f, 0f);
				}

				for (int i = 0; i < _rewardTexts.Count; i++)
				{
					_rewardTexts[i].DOFade(0.5f, 0f);
					_rewardTexts[i].text = _fcmManager.DailyRewards[i].Quantity.ToString();
				}
			}

			// The cover is shown exactly when nothing is claimable.
			_claimButtonCover.gameObject.SetActive(!atLeastOneReward);
		}

		public void HandleClaimCurrencyButtonPressed()
		{
			// Collectibles are built from the unclaimed list before the claim date is recorded.
			ClaimBonusCurrency();
			_fcmManager.UpdateCurrencyClaimedDate();
		}

		/// <summary>
		/// Clicking the non-member backing opens the membership menu through the controller.
		/// </summary>
		public void HandleNopeBackingClicked()
		{
		    _fcmController.ShowMenu();
		}

        public void HandleCurrencyRewardStatusUpdated(List<ItemInfoInstance> currencyRewards)
        {
            // Uses the list delivered with the event instead of querying the manager again.
            Refresh(currencyRewards);
        }

		public void HandleFCMDayTickOver(int daysRemaining)
		{
			Refresh(_fcmManager.GetUnclaimedCurrencyRewards());
		}

	    public void HandleFCMStatusChanged(FCMState newState)
	    {
		    Refresh(_fcmManager.GetUnclaimedCurrencyRewards());
	    }
		  
		/// <summary>
		/// Resolves the cat's data by ID, then loads its portrait sprite through the ResourceTag.
		/// </summary>
		public void SetCatPrize(string catID)
		{
			CatItemData catItemData = _dataManager.CatsDB.GetByID(catID);
			
			_resourceManager.GetCatPortraitIntoImage(catItemData.ResourceTag, _rewardCatPortrait);
		}

		/// <summary>
		/// Spawns one collectible per unclaimed reward. Reward i spawns at slot i's image position
		/// plus the 0.2 vertical offset, and rewards past the third slot spawn at the claim button.
		/// Amount text is hidden on each collectible.
		/// </summary>
		public void ClaimBonusCurrency()
		{
			//Give reward info collectibles
			var currencyRewards = _fcmManager.GetUnclaimedCurrencyRewards();

			for (int i = 0; i < currencyRewards.Count; i++)
			{
				var claimCollectiblesCanvasPosition = _claimButton.transform.position;

				if (i < _rewardImages.Count)
				{
					claimCollectiblesCanvasPosition = _rewardImages[i].transform.position  + (Vector3)_claimCollectibleOffset;
				}
				
				var collectibleToCreate = currencyRewards[i];
				var currency = collectibleToCreate.Currency;
				var amount = collectibleToCreate.Quantity;

				var instance = _collectibleManager.CreateCollectible(currency, amount, claimCollectiblesCanvasPosition);
				instance.ShouldShowAmountText = false;
			}
		}
	}
}
