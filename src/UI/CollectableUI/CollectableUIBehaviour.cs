/*
 * An on-screen currency pickup that, once collected, flies to its counter in the status panel and
 * then credits the inventory. The Factory places it, sets the currency and wraps the amount in a
 * CollectibleInstance. Start then waits one frame, moves the pickup under the collectable canvas,
 * loads its icon and shows the amount, and begins collection at once if AutoCollect is set.
 * StartMovingToUIPosition picks the destination from the currency and starts one of two flight
 * coroutines. Each coroutine adds the amount and destroys the object on arrival.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Runaway.Extensions;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Canvases;
using CatCafe.UI.Panel;
using CatCafe.UI.UIButton;
using System.Collections;

namespace CatCafe.UI.CollectableUI
{
	public class CollectableUIBehaviour : UIBehaviour
	{
        /// <summary>
        /// This is the distance moved per frame in world units. It is not scaled by deltaTime, so
        /// flight speed depends on the frame rate.
        /// </summary>
        [SerializeField] public float MoveSpeed = 5.0f;
        private Currency _currentCurrency;
        private StatusPanel _statusPanel;

        public CollectibleInstance _collectableInstance;
        private CollectableCanvas _collectableCanvas;
        private InventoryManager _inventoryManager;
        private ResourceManager _resourceManager;

        private Text _amountText;

        public bool AutoCollect;
        /// <summary>
        /// This flag guards StartMovingToUIPosition so that a second call cannot start another
        /// flight and credit the amount twice.
        /// </summary>
        private bool _movingToUIPosition;

        [Inject]
        public void Initialise(StatusPanel statusPanel, InventoryManager inventoryManager, ResourceManager resourceManager, CollectableCanvas collectableCanvas)
        {
            _statusPanel = statusPanel;
            _inventoryManager = inventoryManager;
            _resourceManager = resourceManager;
            _collectableCanvas = collectableCanvas;
            _amountText = transform.SearchForNamedChild<Text>("RewardValue");
        }

        IEnumerator Start()
        {
            yield return null; // Wait for everything to actually instantiate
            // SetParent keeps world scale by default, so localScale is reset to one to take on the
            // canvas's own scaling.
            this.transform.SetParent(_collectableCanvas.transform);
            this.transform.localScale = Vector3.one;

            if (AutoCollect)
            {
                this.StartMovingToUIPosition();
            }

            _resourceManager.GetSpriteFromCurrencyAsync(_currentCurrency, (sprite) =>
            {
                gameObject.GetComponent<Image>().sprite = sprite;
            });

            _amountText.text = _collectableInstance.CurrencyAmount.ToString();
        }

        public void StartMovingToUIPosition()
        {
            if (!_movingToUIPosition)
            {
                var position = Vector2.zero;

                // Tokens fly to the FurnitureText counter by the flourish path, and Hearts fly
                // straight to HeartsText. Any other currency keeps position zero and flies to the
                // world origin.
                switch (_currentCurrency)
                {
                    case Currency.Tokens:
                        position = _statusPanel.FurnitureText.transform.position;
                        break;
                    case Currency.Hearts:
                        position = _statusPanel.HeartsText.transform.position;
                        StartCoroutine(this.MoveToUIHeartsCurrency(position));
                        _movingToUIPosition = true;
                        // Removing the button stops further taps on a pickup that is already in
                        // flight.
                        Destroy(gameObject.GetComponent<CustomButton>());
                        return;
                }

                StartCoroutine(this.MoveToUIPosition(position));
                _movingToUIPosition = true;
                Destroy(gameObject.GetComponent<CustomButton>());
            }
        }

        IEnumerator MoveToUIPosition(Vector2 targetPosition)
        {
            // The pickup rises 2 units, holds for a second, hides the amount, and then flies to
            // the counter. With a MoveSpeed of 5, the rise completes in a single frame.
            Vector2 flourishPosition = (Vector2)transform.position + (Vector2.up * 2.0f);

            while (Vector2.Distance(transform.position, flourishPosition) > 0.1f)
            {
                transform.position = Vector2.MoveTowards(transform.position, flourishPosition, MoveSpeed);
                yield return null;
            }

            yield return new WaitForSeconds(1f);
            _amountText.gameObject.SetActive(false);

            while (Vector2.Distance(transform.position, targetPosition) > 0.1f)
            {
                transform.position = Vector2.MoveTowards(transform.position, targetPosition, MoveSpeed);
                yield return null;
            }

            // Currency is credited only once the flight gets within 0.1 units of the target.
            _inventoryManager.ModifyCurrency(_currentCurrency, _collectableInstance.CurrencyAmount);
            Destroy(gameObject);
        }

        IEnumerator MoveToUIHeartsCurrency(Vector2 targetPosition)
        {
            while (Vector2.Distance(transform.position, targetPosition) > 0.1f)
            {
                transform.position = Vector2.MoveTowards(transform.position, targetPosition, MoveSpeed);
                yield return null;
            }

            _inventoryManager.ModifyCurrency(_currentCurrency, _collectableInstance.CurrencyAmount);
            Destroy(gameObject);
        }		

		public class Factory : Factory<CollectableUIBehaviour>
		{
			public CollectableUIBehaviour Create(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect)
			{
				var collectibleUI = Create();
				collectibleUI.transform.localPosition = spawnLocation;
				collectibleUI._currentCurrency = currency;
                // Plain pickups carry no customer or cat data, a zero interaction time, and false
                // for the last flag.
                var collectableInstance = new CollectibleInstance(currency, currencyAmount, null, null, null, TimeSpan.Zero, false);
				collectibleUI._collectableInstance = collectableInstance;
                collectibleUI.AutoCollect = autoCollect;

				return collectibleUI;
			}

			public CollectableUIBehaviour CreateDeliveryCollectable(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect, CustomerInstance customerInstance, CatInstance catInstance)
			{
				var collectibleUI = Create();
				collectibleUI.transform.localPosition = spawnLocation;
				collectibleUI._currentCurrency = currency;
				// Delivery pickups record the customer's components, first name and total
				// interaction time, plus the cat's item ID, so both instances must be non-null.
				var collectableInstance = new CollectibleInstance(currency, currencyAmount, customerInstance.RandomCustomerInstance.Components, catInstance.ItemID, customerInstance.RandomCustomerInstance.FirstName, customerInstance.TotalInteractionTime, false);
				collectibleUI._collectableInstance = collectableInstance;
				collectibleUI.AutoCollect = autoCollect;

				return collectibleUI;
			}
		}
    }
}
