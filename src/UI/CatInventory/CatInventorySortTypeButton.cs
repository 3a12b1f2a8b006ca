/*
 * Cycles the cat inventory sort order on each tap, re-sorts the injected container and relabels
 * the button. The order runs Number, Level, Discovered, Trait and back to Number, and any other
 * value restarts at Number.
 */
using UnityEngine;
using Zenject;
using Runaway.Extensions;

using CatCafe.Enums;

namespace CatCafe.UI.CatInventory
{
	public class CatInventorySortTypeButton : MonoBehaviour
	{
		UnityEngine.UI.Text _sortTypeText;
		/// <summary>
		/// Starts at the enum's default value, so the first tap advances from that member.
		/// </summary>
		CatInventorySortType _sortType;

		CatInventoryContainer _catInventoryContainer;

		[Inject]
		public void Initialise(CatInventoryContainer catInventoryContainer)
		{
			_catInventoryContainer = catInventoryContainer;
			_sortTypeText = transform.SearchForNamedChild<UnityEngine.UI.Text>("Text");
		}

		public void ChangeCatSortType()
		{
			switch (_sortType)
			{
			case CatInventorySortType.Number:
				_sortType = CatInventorySortType.Level;
				_catInventoryContainer.SortCats(_sortType);
				break;
			case CatInventorySortType.Level:
				_sortType = CatInventorySortType.Discovered;
				_catInventoryContainer.SortCats(_sortType);
				break;
            case CatInventorySortType.Discovered:
                _sortType = CatInventorySortType.Trait;
                _catInventoryContainer.SortCats(_sortType);
                break;
			case CatInventorySortType.Trait:
				_sortType = CatInventorySortType.Number;
				_catInventoryContainer.SortCats(_sortType);
				break;
			default:
				_sortType = CatInventorySortType.Number;
				_catInventoryContainer.SortCats(_sortType);
				break;
			}
			// The label shows the enum member name as written, not a localized string.
			_sortTypeText.text = _sortType.ToString();
		}
	}
}
