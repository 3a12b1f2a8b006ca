/*
 * Builds the shelf of item tiles and controls which ones are visible and tagged. In Start, it
 * picks one random unvisited, active, non-social item as the incentivised game. It then creates a
 * tile through the factory for each active game and each active, unvisited social network, and
 * hides all social-network tiles except one random unvisited one. Visited state comes from
 * InventoryManager. When the info panel raises OnShelfItemVisited for a social network, a
 * different one is shown. SetReferences subscribes to the panel and OnDestroy unsubscribes, so
 * SetReferences must have run before destruction.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using Runaway.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace CatCafe.UI.Shelf
{
	public class RunawayGameShelf : UIBehaviour
	{
		public float OffScreenScale;
		/// <summary>
		/// Local Y coordinates the shelf slides between; the off-screen value defaults to -300.
		/// </summary>
		public float OffScreenPosition = -300f;
		public float OnScreenScale = 1f;
		public float OnScreenPosition;

		/// <summary>
		/// Holds only tiles created in Start, so later visits change their visibility but never add
		/// or remove entries.
		/// </summary>
		private Dictionary<ShelfItemType, ShelfGame> _shelfGames = new Dictionary<ShelfItemType, ShelfGame>();
		private Transform _content;

		/// <summary>
		/// _incentivisedGame is only meaningful while _incentivisedGameExists is true; otherwise it
		/// holds the enum's default value.
		/// </summary>
		private ShelfItemType _incentivisedGame;
		private bool _incentivisedGameExists;

		// Dependencies
		private ShelfGame.Factory _shelfGameFactory;
		private InventoryManager _inventoryManager;
		private RunawayGameInfoUIBehaviour _runawayGameInfoPanel;
		private DataManager _dataManager;

		[Inject]
		private void Initialize(ShelfGame.Factory shelfGameFactory, InventoryManager inventoryManager, DataManager dataManager)
		{
			_shelfGameFactory = shelfGameFactory;
			_inventoryManager = inventoryManager;
			_dataManager = dataManager;
		}

		private void Awake()
		{
			_content = this.transform.SearchForNamedChild("Content", false);
		}

		void Start()
		{
			IList<ShelfItemType> unvisitedShelfGames = GetUnvisitedShelfGames();
			if (unvisitedShelfGames.Any())
			{
				_incentivisedGameExists = true;
				// The Any check keeps RandomItem from being called on an empty list.
				_incentivisedGame = unvisitedShelfGames.RandomItem();
			}

			foreach (ShelfItemType shelfItemType in GetAvailableGamesAndUnvisitedSocialNetworks())
			{
				// The flag is true for the incentivised tile alone, so at most one tile is tagged.
				ShelfGame shelfGame = _shelfGameFactory.Create(shelfItemType, _incentivisedGameExists && shelfItemType == _incentivisedGame);

				// Passing false keeps the tile's local layout values under Content instead of
				// preserving its world position.
				shelfGame.transform.SetParent(_content, false);
				// Add throws on a duplicate key, so the data must not list the same active type
				// twice.
				_shelfGames.Add(shelfItemType, shelfGame);
			}
			ShowRandomAvailableUnvisitedSocialNetwork();
		}

		void OnDestroy()
		{
			// Dereferences the panel set in SetReferences.
			_runawayGameInfoPanel.OnShelfItemVisited -= _gamePortal_OnBeforeGameVisited;
		}

		private void _gamePortal_OnBeforeGameVisited(object sender, EventArgs e)
		{
			// PlayGame stores the visit before raising this event, so the re-pick excludes the
			// network just visited and its tile gets hidden.
			if (GetAvailableSocialNetworks().Contains(_runawayGameInfoPanel.ShelfItemType))
			{
				// Show a different social network on close
				ShowRandomAvailableUnvisitedSocialNetwork();
			}
		}

		public void SetReferences(RunawayGameInfoUIBehaviour runawayGameInfoPanel)
		{
			_runawayGameInfoPanel = runawayGameInfoPanel;
			_runawayGameInfoPanel.OnShelfItemVisited += _gamePortal_OnBeforeGameVisited;
		}

		public void DeselectAllGames()
		{
			foreach (ShelfGame shelfGame in _shelfGames.Values)
			{
				shelfGame.SetOutlineActive(false);
			}
		}

		/// <summary>
		/// Called from HideGame on every panel close. Once the incentivised game is visited, its
		/// tag is removed and the flag cleared, so later calls do nothing.
		/// </summary>
		public void ResetIncentivisedGamefVisited()
		{
			if (_incentivisedGameExists && _inventoryManager.GetVisitedShelfItems().Contains(_incentivisedGame))
			{
				_shelfGames[_incentivisedGame].SetTagActive(false);
				_incentivisedGameExists = false;
			}
		}

		private void ShowRandomAvailableUnvisitedSocialNetwork()
		{
			IEnumerable<ShelfItemType> availableSocialNetworks = GetAvailableSocialNetworks();

			// Hide all the social networks
			foreach (ShelfItemType type in _shelfGames.Keys.Where(k => availableSocialNetworks.Contains(k)))
			{
				_shelfGames[type].gameObject.SetActive(false);
			}

			IList<ShelfItemType> availableUnvisitedSocialNetworks = GetAvailableUnvisitedSocialNetworks();

			// When every social network is visited, no social tile remains shown.
			if (availableUnvisitedSocialNetworks.Any())
			{
				ShelfItemType socialNetworkType = availableUnvisitedSocialNetworks.RandomItem();
				_shelfGames[socialNetworkType].gameObject.SetActive(true);
			}
		}

		private IList<ShelfItemType> GetAvailableUnvisitedSocialNetworks()
		{
			IList<ShelfItemType> visitedSocialNetworks = _inventoryManager.GetVisitedShelfItems();
			return GetAvailableSocialNetworks().Where((s) => { return !visitedSocialNetworks.Contains(s); }).ToList();
		}

		private IList<ShelfItemType> GetUnvisitedShelfGames()
		{
			IList<ShelfItemType> visitedShelfItems = _inventoryManager.GetVisitedShelfItems();
			return GetAvailableShelfGames().Where((s) => { return !visitedShelfItems.Contains(s); }).ToList();
		}

		private IEnumerable<ShelfItemType> GetAvailableSocialNetworks()
		{
			return _dataManager.ShelfItemDataDB.Items.Where((i) => { return i.IsSocialNetwork && i.Active; }).Select(i => i.ShelfItemType);
		}

		private IEnumerable<ShelfItemType> GetAvailableShelfGames()
		{
			return _dataManager.ShelfItemDataDB.Items.Where((i) => { return !i.IsSocialNetwork && i.Active; }).Select(i => i.ShelfItemType);
		}

		private IEnumerable<ShelfItemType> GetAvailableShelfItems()
		{
			return _dataManager.ShelfItemDataDB.Items.Where((i) => { return i.Active; }).Select(i => i.ShelfItemType);
		}

		private IEnumerable<ShelfItemType> GetAvailableGamesAndUnvisitedSocialNetworks()
		{
			IList<ShelfItemType> visitedSocialNetworks = _inventoryManager.GetVisitedShelfItems();
			return _dataManager.ShelfItemDataDB.Items.Where((i) =>
			{
				// Keeps active items that are either not social networks, or social networks not
				// yet visited.
				return i.Active && (!i.IsSocialNetwork || (i.IsSocialNetwork && !visitedSocialNetworks.Contains(i.ShelfItemType)));
			}).Select(i => i.ShelfItemType);
		}

		public override void ShowMenu()
		{
			base.ShowMenu();

			StopAllCoroutines();

			StartCoroutine(AnimateIn());
		}

		public override void HideMenu()
		{
			// The selection outline is cleared before the slide-out starts.
			DeselectAllGames();

			StopAllCoroutines();
			if (gameObject.activeSelf)
			{
				StartCoroutine(AnimateOut());
			}
		}

		public IEnumerator AnimateIn()
		{
			transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);
			// Slides in over 0.5 s with OutCirc, mirrored by InCirc in AnimateOut.
			yield return transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), 0.5f).SetEase(Ease.OutCirc); ;
		}

		public IEnumerator AnimateOut()
		{
			float transition = 0.5f;
			transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), transition).SetEase(Ease.InCirc);
			// base.HideMenu runs only after the 0.5 s slide; a ShowMenu during that time stops
			// this coroutine.
			yield return new WaitForSeconds(transition);
			base.HideMenu();
		}
	}
}
