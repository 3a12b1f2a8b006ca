/*
 * Shows "Development Version: " plus the device manager's version string only when
 * GlobalSettings.ShowBuildInformation is set; otherwise Start leaves the panel hidden. Both
 * managers arrive by field injection, which Start relies on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using Zenject;
using CatCafe.Injection;
using Runaway.Extensions;

namespace CatCafe.UI
{
	public class BuildInfo : UIBehaviour
	{
		[Inject]
		GlobalSettings _globalSettings;

		[Inject]
		DeviceManager _deviceManager;

		Text _buildText;

		void Awake()
		{
			_buildText = transform.SearchForNamedChild<Text>("Text");
		}

		void Start()
		{
			HideMenu();

			if(_globalSettings.ShowBuildInformation)
			{
				ShowMenu();
				RefreshInfoText();
			}
		}

		private void RefreshInfoText()
		{
			_buildText.text = GetInfoTextToDisplay();
		}

		private string GetInfoTextToDisplay()
		{
			return "Development Version: " + _deviceManager.GetVersion();
		}
	}
}
