/*
 * Builds the scrolling news list and tracks which story sits nearest a fixed point. Awake finds
 * the content root and story tracker by child path and records a center point offset from this
 * object's position. It then creates one NewsItem for each active story that has text in the
 * current language, newest first. Start sizes the tracker to that count. UpdateStoryTracker marks
 * the item nearest the center point. Switching the view on starts loading any item images not yet
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Zenject;
using Runaway.Extensions;

namespace CatCafe.Hub
{	public class NewsView : MonoBehaviour
	{
		Canvas          _resizableCanvas;
		RectTransform   _rootRect;
		List<NewsItem>  _newsItems      = new List<NewsItem>();
		Vector2         _centerPoint;
		public Vector2  CenterPointOffset = new Vector2(0, 2.5f);
		Transform       _contentRoot;
		StoryTracker    _storyTracker;
		DataManager     _dataManager;
		ResourceManager _resourceManager;
		LocalizationManager _localizationManager;
		NewsItem.Factory _newsItemFactory;
		
		[Inject]
		void Initialize(DataManager dataManager, ResourceManager resourceManager, LocalizationManager localizationManager, NewsItem.Factory newsItemFactory) {
			_dataManager = dataManager;
			_resourceManager = resourceManager;
			_localizationManager = localizationManager;
			_newsItemFactory = newsItemFactory;
		}

		void Awake()
		{	Transform viewport          = this.transform.SearchForNamedChild("NewsViewport");
			Transform scrollableContent = this.transform.SearchForNamedChild("NewsViewport/ScrollableContent");

			_contentRoot             = scrollableContent.SearchForNamedChild("Content");
			_resizableCanvas          = GetComponentInParent<Canvas>();
			_rootRect                 = GetComponent<RectTransform>();
			// The center point is fixed here from the world position at Awake; later moves of the
			// root don't change it. Example: a root at (0, 0) with the default offset gives (0,
			// 2.5).
			_centerPoint             = _rootRect.position + (Vector3)CenterPointOffset;

			_storyTracker = viewport.SearchForNamedChild<StoryTracker>("StoryTracker");

			// Uses _dataManager and _localizationManager, so injection must have run before Awake.
			GetNewsItems();
		}

		void Start()
		{
			// Start follows Awake, so this count is the number of items GetNewsItems read back.
			_storyTracker.SetLength(_newsItems.Count);
			_storyTracker.SetActiveStory(0);
		}

		public void SetNewsViewActive(bool active)
		{	gameObject.SetActive(active);
			if (active)
			{	CheckNewsImagesLoaded();
			}
		}

		public void UpdateStoryTracker()
		{	if (!_newsItems.Any())
			{
				return;
			} 
			// Keeps whichever item is nearest _centerPoint; only a strictly shorter distance
			// replaces the candidate, so ties go to the earlier item. Example: distances 3, 1, 1
			// give index 1.
			NewsItem bestCandidate = _newsItems[0];
			foreach (NewsItem newsItem in _newsItems)
			{	Vector2 distance = (Vector2)bestCandidate.transform.position - _centerPoint;
				Vector2 newDistance = (Vector2)newsItem.transform.position - _centerPoint;
				bestCandidate = (newDistance.magnitude < distance.magnitude) ? newsItem : bestCandidate;
			}
			var index = _newsItems.IndexOf(bestCandidate);
			_storyTracker.SetActiveStory(index);
		}

		public void GetNewsItems()
		{	IEnumerable<NewsData> newsDataSorted = Enumerable.OrderBy(_dataManager.NewsDB.Items.ToList(), i => i.Date).Reverse();
			var newsDataAsList = newsDataSorted.ToList();

			foreach (var item in newsDataAsList)
			{
				// Stories that are inactive or have no fields for the current language are skipped
				// and get no item.
				if (item.IsActive && item.HasFieldsForLanguage(_localizationManager.Language))
				{	var fields = item.GetNewsFields(_localizationManager.Language);
					
					_newsItemFactory.Create(fields.Title, item.Date, item.Image, fields.Body, fields.ButtonText, item.ButtonURL, item.ButtonActive, _contentRoot);
				}
			}
			// The list is read back from the children of Content rather than from the created
			// items. That means any NewsItem already there is included, only active ones are
			// found, and the order follows the hierarchy.
			_newsItems = new List<NewsItem>(_contentRoot.GetComponentsInChildren<NewsItem>());
		}

		public void CheckNewsImagesLoaded()
		{	foreach (NewsItem newsItem in _newsItems)
			{
				// Items whose image has already loaded are skipped, so calling this again only
				// restarts pending loads.
				if (!newsItem.LoadedNewsImage)
				{
					newsItem.StartLoadingStoryImage(newsItem.ImageURL);
				}
			}
			
		}
	}
}
