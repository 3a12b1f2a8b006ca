/*
 * Records the date of the newest news story when the game starts. Once registered with the
 * startable manager, GameStarted checks every story against the last date stored in the world
 * manager. If any story is later, it raises OnNewNewsStoryFound with the latest of them. The
 * handler subscribed in Initialize then stores that date, so the same stories are not counted as
 * new on the next check.
 */
using System;
using CatCafe.Data;
using CatCafe.Interfaces;
using UnityEngine;
using Zenject;
using Runaway.Extensions;

namespace CatCafe.Managers {
	public class NewsManager : IGameStartable {
		public delegate void NewNewsStoryFoundHandler(DateTime dateTime);

		public event NewNewsStoryFoundHandler OnNewNewsStoryFound;

		private StartableManager _startableManager;
		private DataManager _dataManager;
		private WorldManager _worldManager;

		[Inject]
		private void Initialize (StartableManager startableManager, DataManager dataManager, WorldManager worldManager) {
			_startableManager = startableManager;
			_dataManager = dataManager;
			_worldManager = worldManager;

			OnNewNewsStoryFound += HandleNewNewsStoryFound;
			_startableManager.RegisterForStartup(this);
		}

		public void GameStarted () {
			CheckForNewNews();
		}

		public void CheckForNewNews () {
			bool newNewsFound = false;
			DateTime latestDateTime = _worldManager.GetLastRegisteredNewsStoryDate();
			
			foreach (NewsData item in _dataManager.NewsDB.Items) {
				// Only strictly later dates count, so a story dated exactly at the stored date is
				// not new.
				if (item.Date > latestDateTime) {
					latestDateTime = item.Date;
					newNewsFound = true;
				}
			}
			
			if (newNewsFound) {
				OnNewNewsStoryFound.Invoke(latestDateTime);
			}
		}

		public void HandleNewNewsStoryFound (DateTime newStoryDateTime) {
			Debug.LogFormat("FOUND LATEST NEWS STORY: {0}", newStoryDateTime);
			
			_worldManager.SetLastRegisteredNewsStoryDate(newStoryDateTime);
		}
	}
}
