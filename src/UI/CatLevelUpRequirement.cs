/*
 * Shows one requirement row as an icon, an amount and a fill bar, coloured by whether it is met.
 * Awake looks up every child element by name and hides the shop icon. Either setter stores current
 * and target amounts and calls UpdateUI, which colours everything and may reveal the shop button.
 * SetDetailView and SetInventoryView then switch the text and layout, and the factory parents each
 * row at a given sibling index.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.ToolTip;
using UnityEngine.SceneManagement;
using CatCafe.Instances;
using Runaway.Extensions;

namespace CatCafe.UI 
{
	public class CatLevelUpRequirement : MonoBehaviour
    {
		// UI ELEMENTS ---------------------------
		Image _reqItemBorder;
		Image _reqItemImage;
		Text _reqItemAmountText;
		Image _reqAmountImage;
		GameObject _reqAmountImageHolder;
        Transform _barRoot;
		Image _barFill;
		Image _barBorder;
		Image _barGlow;

		TooltipTarget _tooltipTarget;

		/// <summary>
		/// Stays null when no child named ShopIcon exists; every use checks for that.
		/// </summary>
		public GameObject _shopButton;

		// ---------------------------------------
		ShopManager _shopManager;
		WorldManager _worldManager;

		public string ItemID;
		
		bool _isHeart;
		long _currentAmount;
		long _targetAmount;
		/// <summary>
		/// Set true by both setters, so SetDetailView shows current/target after either.
		/// </summary>
		bool _shouldDisplayTotal;

		ResourceManager _resourceManager;

		[Inject]
        void Initialize(ResourceManager resourceManager, ShopManager shopManager, WorldManager worldManager)
        {
            _resourceManager = resourceManager;
			
			_shopManager = shopManager;
			_worldManager = worldManager;
        }

		void Awake()
		{
			_reqItemBorder = transform.SearchForNamedChild<Image>("ItemBorder");
			_reqItemImage = transform.SearchForNamedChild<Image>("ItemBorder/ItemImage");
			_reqItemAmountText = transform.SearchForNamedChild<Text>("Quantity");
			_reqAmountImageHolder = transform.SearchForNamedChild("QuantityImageHolder").gameObject;
			_reqAmountImage = transform.SearchForNamedChild<Image>("QuantityImageHolder/QuantityImage");

            _barRoot = transform.SearchForNamedChild("Bar");
			_barFill = _barRoot.SearchForNamedChild<Image>("Image");
            _barBorder = _barRoot.SearchForNamedChild<Image>("Border");
            _barGlow = _barRoot.SearchForNamedChild<Image>("BarGlow");

			_tooltipTarget = transform.SearchForNamedChild<TooltipTarget>("ItemBorder/TooltipTarget");

			if(transform.SearchForNamedChild("ShopIcon") != null)
			{
				_shopButton = transform.SearchForNamedChild("ShopIcon").gameObject;
			}
			
			if(_shopButton != null)
			{
				_shopButton.SetActive(false);
			}
		}

		public void SetItemRequirement(string itemID, long currentItemAmount, long targetItemAmount)
		{
			ItemID = itemID;

			_currentAmount = currentItemAmount;
			_targetAmount = targetItemAmount;

			_resourceManager.GetSpriteFromUpgradeItemIntoImage(itemID, _reqItemImage);
			// Long amounts are converted to float for the fraction: 3 of 4 gives 0.75; a target of
			// 0 gives Infinity or NaN instead of an exception.
			_barFill.fillAmount = (float)_currentAmount / (float)_targetAmount;
			_reqItemImage.transform.localScale = new Vector3(1.4f, 1.4f, 1f);

			_shouldDisplayTotal = true;

			UpdateUI();
		}

		/// <summary>
		/// Leaves ItemID untouched, so UpdateUI's shop check only passes if an ID was set before.
		/// </summary>
		public void SetCurrencyRequirement(long currentCurrencyAmount, long targetCurrencyAmount, IconSpriteType currencySprite)
		{
			_currentAmount = currentCurrencyAmount;
			_targetAmount = targetCurrencyAmount;

			_reqItemImage.sprite = _resourceManager.GetSpriteFromEnum(currencySprite);

			// Only the HeartHUD icon sets the heart flag, which turns a met requirement's amount
			// icon pink instead of the complete-bar colour.
			if(currencySprite == IconSpriteType.HeartHUD)
			{
				_isHeart = true;
			}
			
			_shouldDisplayTotal = true;

			UpdateUI();
		}

		public void SetDetailView()
		{
			if(_shouldDisplayTotal)
			{
				_reqAmountImage.fillAmount = (float)((float)_currentAmount / (float)_targetAmount);
				// The n0 format adds group separators and no decimals, so 1200 of 5000 shows as
				// 1,200/5,000 in a culture using commas.
				_reqItemAmountText.text = _currentAmount.ToString("n0") + "/" + _targetAmount.ToString("n0");
			}
			else
			{
				_reqAmountImage.fillAmount = (float)((float)_currentAmount / (float)_targetAmount);
				_reqItemAmountText.text = _currentAmount.ToString("n0");
			}
		}

		/// <summary>
		/// Turns the row into a compact inventory layout: bar hidden, border shrunk to half scale
		/// and left-anchored with its image disabled, amount text hidden and the quantity image
		/// holder shown instead, icon shifted 45 units right.
		/// </summary>
		public void SetInventoryView()
		{
			_barRoot.gameObject.SetActive(false);
			
			_reqItemBorder.rectTransform.sizeDelta = new Vector2(75,75);
			_reqItemBorder.rectTransform.localScale = new Vector3(0.5f, 0.5f, 1f);
			_reqItemBorder.rectTransform.pivot = new Vector2(0, 0.5f);
            _reqItemBorder.rectTransform.anchorMin = new Vector2(0, 0.5f);
            _reqItemBorder.rectTransform.anchorMax = new Vector2(0, 0.5f);
			
			_reqItemImage.rectTransform.sizeDelta = new Vector2(30,30);
			_reqItemImage.rectTransform.localScale = new Vector3(1.4f, 1.4f, 1f);

			_reqItemBorder.rectTransform.anchoredPosition = new Vector2(0, 0);
			_reqItemBorder.enabled = false;

			_reqItemAmountText.rectTransform.pivot = new Vector2(0, 0.5f);
            _reqItemAmountText.rectTransform.anchorMin = new Vector2(0, 0.5f);
            _reqItemAmountText.rectTransform.anchorMax = new Vector2(0, 0.5f);
			_reqItemAmountText.rectTransform.anchoredPosition = new Vector2(36, 0);
			_reqItemAmountText.rectTransform.sizeDelta = new Vector2(23, 40);
			_reqItemAmountText.font = Resources.Load<Font>("Fonts/BebasKai-Regular");
			
			_reqAmountImageHolder.SetActive(true);
			
			_reqItemAmountText.gameObject.SetActive(false);
			_reqItemImage.transform.localPosition = new Vector2(45f, 0);
		}

		void UpdateUI()
		{
			_reqItemAmountText.text = _currentAmount.ToString("n0");
			_reqAmountImage.fillAmount = (float)((float)_currentAmount / (float)_targetAmount);

			// A requirement counts as met once current reaches target, for example 5 of 5; met
			// rows get the glow, unmet rows the border.
			if(_currentAmount >= _targetAmount)
			{
				_reqItemAmountText.color = Color.white;
				
				if(_isHeart)
				{
					_reqAmountImage.color = ColourReference.GetColour(ColourEnum.HeartPink);
				}
				else
				{
					_reqAmountImage.color = ColourReference.GetColour(ColourEnum.CompleteBar);
				}
				
				_barFill.color = ColourReference.GetColour(ColourEnum.CompleteBar);
				_barGlow.enabled = true;
				_barBorder.enabled = false;
			} 
			else 
			{
				// The shop button appears only for item requirements when inventory level is at
				// least 3 and the shop stocks the item; nothing here hides it again.
				if(!string.IsNullOrEmpty(ItemID) && _worldManager.GetInventory().Level >= 3 && _shopManager.CheckShopContainsItem(ItemID) && _shopButton != null)
				{
					_shopButton.SetActive(true);
				}
			
				_reqAmountImage.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
				_reqItemAmountText.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
				_barFill.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
				_barGlow.enabled = false;
				_barBorder.enabled = true;
			}
		}

		public void SetTooltip(Tooltip tooltip, UpgradeItemProxy item)
		{
			_tooltipTarget.TargetTooltip = tooltip;
			_tooltipTarget.ReferenceData = item;
			_tooltipTarget.UsingReferenceItem = true;
		}

		public class Factory : Factory<CatLevelUpRequirement>
        {
			public CatLevelUpRequirement Create(Transform parentTransform, int siblingIndex)
            {
                var go = base.Create();

				// Passing false for worldPositionStays keeps the prefab's local layout under the
				// new parent, and the sibling index fixes its order.
				go.transform.SetParent(parentTransform, false);
				go.transform.SetSiblingIndex(siblingIndex);

                return go;
            }
        }
	}
}
