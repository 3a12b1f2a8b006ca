/*
 * Shows a fixed "Analytics: Off" label only when the analytics manager says analytics shouldn't be
 * sent. Start hides the panel. GameStarted, reached through the StartableManager registration made
 * at injection, then shows the panel and writes the text if sending is off.
 */
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using Zenject;
using CatCafe.Injection;
using CatCafe.Interfaces;
using Runaway.Extensions;

namespace CatCafe.UI
{
	public class AnalyticInfo : UIBehaviour, IGameStartable
	{
		AnalyticsManager _analyticsManager;
		StartableManager _startableManager;

		Text _analyticText;

		[Inject]
		void Initialise(AnalyticsManager analyticsManager, StartableManager startableManager)
		{
			_analyticsManager = analyticsManager;
			_startableManager = startableManager;

			_startableManager.RegisterForStartup(this);
		}

		void Awake()
		{
			_analyticText = transform.SearchForNamedChild<Text>("Text");
		}

		void Start()
		{
			HideMenu();
		}

		private void RefreshInfoText()
		{
			_analyticText.text = GetInfoTextToDisplay();
		}

		private string GetInfoTextToDisplay()
		{
			return "Analytics: Off";
		}

		public void GameStarted()
		{
			if(!_analyticsManager.ShouldSendAnalytics())
			{
				ShowMenu();
				RefreshInfoText();
			}
		}
	}
}
