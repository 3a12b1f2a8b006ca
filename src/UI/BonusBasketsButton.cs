/*
 * Drives the bonus-basket button in the shop: up to three basket slots, ready baskets, empty
 * placeholders, and either a tap-to-collect label or a countdown to the next free delivery. While
 * the shop is open, a coroutine polls the DeliveryManager every frame and picks one of three
 * views: available; unavailable with a countdown; or ineligible, with the foreground hidden.
 * Tapping asks the DeliveryManager to claim the next free delivery. FCM status changes redraw the
 * available view directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using Zenject;
using Runaway.Extensions;
using Facebook.Unity;
using CatCafe.Enums;
using CatCafe.Instances;

namespace CatCafe.UI
{
	public class BonusBasketsButton : MonoBehaviour
	{
		Transform _foreground;
		Text _tapToCollectText;
		Text _basketReadyLabel;
		Text _countdownText;
		GameObject _countdownString;
		Image _basket1Foreground;
		Image _basket2Foreground;
		Image _basket3Foreground;
		Image _basket1BG;
		Image _basket2BG;
		Image _basket3BG;
		Image _basketPlaceholder1;
		Image _basketPlaceholder2;
		Image _basketPlaceholder3;
		List<Image> _readyBasketImages = new List<Image>();
		List<Image> _basketBackgrounds = new List<Image>();
		List<Image> _placeholderList = new List<Image>();

		DeliveryManager _deliveryManager;
		ShopUI _shopUI;
		FCMManager _fcmManager;

		[Inject]
		void Initialize(DeliveryManager deliveryManager, ShopUI shopUI, FCMManager fcmManager)
		{
			_fcmManager = fcmManager;
			_deliveryManager = deliveryManager;
			_shopUI = shopUI;
		}

		/// <summary>
		/// Awake reads the injected _shopUI and _fcmManager, so injection must have run before it.
		/// </summary>
		void Awake()
		{
			_foreground = transform.SearchForNamedChild("Foreground");
			var basketImageHolder = _foreground.SearchForNamedChild("BasketImageHolder");
			var basketImageBGHolder = _foreground.SearchForNamedChild("BasketImageBGHolder");

			_tapToCollectText = _foreground.SearchForNamedChild<Text>("TapToCollectText");
			_basketReadyLabel = _foreground.SearchForNamedChild<Text>("BasketReadyLabel");
			_countdownString = _foreground.SearchForNamedChild("CountdownString").gameObject;
			_countdownText = _countdownString.transform.SearchForNamedChild<Text>("CountdownText");
			_basket1Foreground = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrived1");
			_basket2Foreground = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrived2");
			_basket3Foreground = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrived3");
			_basket1BG = basketImageHolder.SearchForNamedChild<Image>("BasketArrived1BG");
			_basket2BG = basketImageHolder.SearchForNamedChild<Image>("BasketArrived2BG");
			_basket3BG = basketImageHolder.SearchForNamedChild<Image>("BasketArrived3BG");
			_basketPlaceholder1 = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrivedEmptyPlaceHolder1");
			_basketPlaceholder2 = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrivedEmptyPlaceHolder2");
			_basketPlaceholder3 = basketImageBGHolder.SearchForNamedChild<Image>("BasketArrivedEmptyPlaceHolder3");

			// The three lists are built in matching slot order, because ShowDeliveryAvailable and
			// SetNumBaskets index them with the same i.
			_readyBasketImages = new List<Image>(){_basket1Foreground,_basket2Foreground,_basket3Foreground};
			_basketBackgrounds = new List<Image>(){_basket1BG,_basket2BG,_basket3BG};
			_placeholderList = new List<Image>(){_basketPlaceholder1,_basketPlaceholder2, _basketPlaceholder3};

			_shopUI.OnOpening += _shopUI_OnOpening;
			_shopUI.OnClosing += _shopUI_OnClosing;
			_fcmManager.OnFCMStatusChanged += HandleFCMStatusChanged;
			// The third slot's background starts out following the FCM status, but SetNumBaskets
			// overrides it whenever the available view is drawn.
			_basket3BG.gameObject.SetActive(_fcmManager.IsPlayerFCM());
		}

		void OnDestroy()
		{
			_shopUI.OnOpening -= _shopUI_OnOpening;
			_shopUI.OnClosing -= _shopUI_OnClosing;
			_fcmManager.OnFCMStatusChanged -= HandleFCMStatusChanged;
		}

		void Start()
		{
			SetupColours();
        }

        void SetupColours()
        {
            Color colour = ColourReference.GetColour(ColourEnum.SecondLightColourText);
            _tapToCollectText.color = colour;
        }
		
		public void OnTap()
		{
			_deliveryManager.AttemptToClaimNextFreeDelivery();
		}

		/// <summary>
		/// Passing true shows the tap and ready labels and hides the countdown; passing false does
		/// the reverse.
		/// </summary>
		void SetTapToCollect(bool collect)
		{
			_tapToCollectText.gameObject.SetActive(collect);
			_basketReadyLabel.gameObject.SetActive(collect);
			_countdownString.SetActive(!collect);
		}

		/// <summary>
		/// maxDeliveriesToHave is never below the number of owned deliveries, so every owned basket
		/// gets a background slot. Example: current max 2, one owned, earned max 2 gives
		/// backgrounds 0 and 1 shown, ready image 0 shown, placeholder 1 shown, and slot 2 fully
		/// hidden.
		/// </summary>
		void ShowDeliveryAvailable()
		{
			int numOwnedDeliveries = _deliveryManager.FreeDeliveries.Count;
			int maxDeliveriesToHave = Mathf.Max(_deliveryManager.CURRENT_MAX_NUM_FREE_DELIVERIES,_deliveryManager.FreeDeliveries.Count);
			_foreground.gameObject.SetActive(true);
			SetTapToCollect(true);
			SetNumBaskets(maxDeliveriesToHave);

			// The loop runs to MAX_POSSIBLE_FREE_DELIVERIES, but the inner check keeps i inside
			// the three ready images. A slot at or past CURRENT_MAX_NUM_EARNED_DELIVERIES stays
			// hidden even when a delivery is owned for it.
			for (int i = 0; i < _deliveryManager.MAX_POSSIBLE_FREE_DELIVERIES; i++)
			{
				if(i < _readyBasketImages.Count)
				{
					_readyBasketImages[i].gameObject.SetActive(i < _deliveryManager.FreeDeliveries.Count);
					if (i >= _deliveryManager.CURRENT_MAX_NUM_EARNED_DELIVERIES)
					{
						_readyBasketImages[i].gameObject.SetActive(false);
					}
				}
			}

			// A placeholder fills each visible slot whose ready image is hidden, so a visible slot
			// shows either a basket or a placeholder.
			for (int i = 0; i < _readyBasketImages.Count; i++)
			{
				bool shouldPlaceholderShow = i < maxDeliveriesToHave && !_readyBasketImages[i].gameObject.activeSelf;
				_placeholderList[i].gameObject.SetActive(shouldPlaceholderShow);
			}
		}

		/// <summary>
		/// Shows the first num backgrounds. A num of 0 hides all of them, and 3 or more shows all
		/// three.
		/// </summary>
		void SetNumBaskets(int num)
		{
			for (int i = 0; i < _readyBasketImages.Count; i++)
			{
				_basketBackgrounds[i].gameObject.SetActive(i < num);
			}
		}

		/// <summary>
		/// Hides every ready image, while the backgrounds and placeholders keep whatever the last
		/// available view set.
		/// </summary>
		void ShowDeliveryUnavailable()
		{
			_foreground.gameObject.SetActive(true);
			SetTapToCollect(false);
			foreach (var img in _readyBasketImages)
			{
				img.gameObject.SetActive(false);
			}
		}

		void ShowDeliveryIneligible()
		{
			_foreground.gameObject.SetActive(false);
		}

		/// <summary>
		/// Stopping first keeps a repeated opening from running two polling loops at once.
		/// </summary>
		void _shopUI_OnOpening(object sender, EventArgs e)
		{
			StopAllCoroutines();
			StartCoroutine(DoUpdate());
		}

		/// <summary>
		/// With the loop stopped, the button isn't refreshed again until the shop opens.
		/// </summary>
		void _shopUI_OnClosing(object sender, EventArgs e)
		{
			StopAllCoroutines();
		}
		/// <summary>
		/// Redraws the available view straight away, without the eligibility check that DoUpdate
		/// makes.
		/// </summary>
		public void HandleFCMStatusChanged(FCMState fcmState)
		{
			ShowDeliveryAvailable();
		}

		/// <summary>
		/// Runs once per frame until stopped. The countdown text is written in both the unavailable
		/// and the ineligible branches, though the ineligible view hides the foreground.
		/// </summary>
		IEnumerator DoUpdate()
		{
			while(true)
			{
				if(_deliveryManager.IsPlayerEligibleForFreeDeliveries)
				{
					if(_deliveryManager.FreeDeliveries.Any())
					{
						ShowDeliveryAvailable();
					}
					else
					{
						_countdownText.text = _deliveryManager.GetReadableTimeUntilNextFreeDelivery();
						ShowDeliveryUnavailable();
					}
				}
				else
				{
					_countdownText.text = _deliveryManager.GetReadableTimeUntilNextFreeDelivery();
					ShowDeliveryIneligible();
				}
				yield return null;
			}
		}
	}
}
