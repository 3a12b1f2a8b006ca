/*
 * Opens a detail view for a tapped shop card. The original card is hidden, and a duplicate is
 * created under this object at the same position and scale. The duplicate inflates to the
 * information card's layout while an input blocker, whose callback is Hide, covers the HUD and
 * world. Hide runs from that blocker, the back button or the shop opening; it deflates the
 * duplicate, and when the deflate finishes the blocker is removed, the duplicate destroyed and the
 * original shown again. While an animation runs, Show and Hide ignore calls.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.InputBlocking;
using CatCafe.UIControllers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI {
	public class ShopCardInformationUI : MonoBehaviour {
		[Tooltip("The card that displays information about the selected shop card")]
		public ShopCardInformationCard ShopCardInformationCard;

		private ShopCard _staticCard;
		/// <summary>
		/// Copy that plays the inflate and deflate animation. Unity reports a destroyed object as
		/// null, so after CardReturnedToNormalPosition destroys it, Hide does nothing.
		/// </summary>
		private ShopCard _animatingDuplicateCard;
		/// <summary>
		/// True from the start of an inflate or deflate until its completion callback runs; while
		/// it is true, Show and Hide return without acting.
		/// </summary>
		private bool _animating;
		/// <summary>
		/// True while the view is open; the back-button handler reads it.
		/// </summary>
		private bool _isShown;

		// Dependencies
		private InputBlockerManager _inputBlockerManager;
		private ShopCard.Factory _shopCardFactory;
		private ShopController _shopController;
		private BackButtonManager _backButtonManager;

		// Properties
		public ShopCard StaticCard { get { return _staticCard; } }
		public ShopCard AnimatingCard { get { return _animatingDuplicateCard; } }

		[Inject]
		private void Initialize(InputBlockerManager inputBlockerManager, ShopCard.Factory shopCardFactory, BackButtonManager backButtonManager, ShopController shopController) {
			_inputBlockerManager = inputBlockerManager;
			_shopCardFactory = shopCardFactory;
			InitialiseBackButton(backButtonManager, "FurnitureScroller");
			_shopController = shopController;
			_shopController.OnShopOpened += Hide;
		}
		
		protected void InitialiseBackButton(BackButtonManager backButtonManager, string menuName, int priority = 200) {
			_backButtonManager = backButtonManager;
			_backButtonManager.AddBackButtonAction(menuName, HandleOnBackButton, priority);
		}
		
		/// <summary>
		/// Returns true only when an open view is being closed, which marks the back press as
		/// handled; otherwise it returns false.
		/// </summary>
		protected bool HandleOnBackButton() {
			bool inputHandled = false;
			
			if (_isShown) {
				Hide();
				inputHandled = true;
			}
			
			return inputHandled;
		}

		/// <summary>
		/// Shows card information.
		/// </summary>
		/// <param name="card">Card.</param>
		public void Show(ShopCard card) {
			if (!_animating) {
				gameObject.SetActive(true);

				_isShown = true;

				_staticCard = card;

				// Disable and hide actual card
				RectTransform rectTransform = _staticCard.transform as RectTransform;
				_staticCard.HideCard();

				// Create blocker.
				_inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, Hide);

				// Create copy of said card
				if (card.ShopItemInstance != null) {
					// A card backed by a ShopItemInstance is duplicated from that instance; any
					// other card is duplicated from its pack ID.
					_animatingDuplicateCard = _shopCardFactory.Create(card.ShopItemInstance, false);
                } else {
					_animatingDuplicateCard = _shopCardFactory.Create(card.ShopPackID, false);
                }

				Transform cardTransform = _animatingDuplicateCard.transform;

				cardTransform.SetParent(transform, false);
				// Matching the world position and the original's canvas-independent lossy scale
				// places the copy exactly over the hidden original before it grows.
				cardTransform.position = card.Card.transform.position;
				cardTransform.localScale = rectTransform.CanvaslessLossyScale();

				_animating = true;

				// Animate and inflate card to final position/state.
				_animatingDuplicateCard.Inflate(ShopCardInformationCard.transform.position, ShopCardInformationCard.SizeDelta, ShopCardInformationCard.Scale, ShopCardInformationCard.ImageAnchoredPosition, ShopCardInformationCard.ImageSizeDelta, () => {
					// The flag clears only when the inflate finishes, so a Hide call made
					// mid-inflate is ignored.
					_animating = false;
				});

				ShopCardInformationCard.ShopPackInstance = card.ShopItemInstance;
				ShopCardInformationCard.ShopPackID = card.ShopPackID;
				ShopCardInformationCard.Show();
			}
		}

		public void Hide() {
			if (_animatingDuplicateCard != null && !_animating) {
				_isShown = false;

				// _animating is set here and cleared by CardReturnedToNormalPosition once the
				// deflate completes.
				_animatingDuplicateCard.Deflate(CardReturnedToNormalPosition);
				ShopCardInformationCard.Hide();
				_animating = true;
			}
		}

		/// <summary>
		/// Runs when the deflate finishes. It removes the blocker with a 0.2 argument, destroys the
		/// copy and shows the original. It also clears StaticCard, so SuccessfulPurchaseUI no
		/// longer matches this card.
		/// </summary>
		private void CardReturnedToNormalPosition() {
			_animating = false;

			_inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
			Destroy(_animatingDuplicateCard.gameObject);
			_staticCard.ShowCard();
			_staticCard = null;
		}
	}
}
