/*
 * Acts as one furniture category tab: tapping it asks the injected scroll container to jump to its
 * FurnitureTypes, and swapping which of two child icons is active shows whether it is selected.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
	public class ScrollRectTab : MonoBehaviour
	{
		private Image _inactiveSprite;

		private Image _activeSprite;

		[Inject]
		private FurnitureScrollContainer _scrollRectContainer;

		public List<FurnitureType> FurnitureTypes;

		private void Awake()
		{
			// Both icons are found by child name, so the prefab needs children called "Icon" and
			// "SelectedIcon".
			this._inactiveSprite = base.transform.SearchForNamedChild<Image>("Icon", false);
			this._activeSprite = base.transform.SearchForNamedChild<Image>("SelectedIcon", false);
		}

		public void SelectTab()
		{
			this._scrollRectContainer.NavigateToCategory(this.FurnitureTypes);
		}

		public void SetSelected(bool selected)
		{
			this._inactiveSprite.gameObject.SetActive(!selected);
			this._activeSprite.gameObject.SetActive(selected);
		}

		public bool GetSelected()
		{
			// Reads the selected icon's own active flag, so it reflects the last SetSelected call
			// even while the tab itself is hidden.
			return this._activeSprite.gameObject.activeSelf;
		}

		public void SetTabEnabled(bool enabled)
		{
			base.gameObject.SetActive(enabled);
		}
	}
}
