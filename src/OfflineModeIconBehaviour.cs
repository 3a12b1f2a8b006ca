/*
 * Shows its Image as an offline indicator while the platform server reports offline, and hides it
 * while online. It registers with the server at injection and unregisters on destroy; Awake reads
 * _platformServer, so it relies on injection having run first.
 */
using UnityEngine;
using Zenject;
using UPlatform;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Data;
using CatCafe.Localization;
using UnityEngine.UI;
using System;
using Runaway.Extensions;
using CatCafe.Enums;

public class OfflineModeIconBehaviour : MonoBehaviour, IOfflineSubscribable
{
	private Image _offlineModeIcon;

	private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;

	[Inject]
	private void Initialize(PlatformServer<WorldInstance, CatCafePublicData> platformServer)
	{
		_platformServer = platformServer;

		_platformServer.Subscribe(this);
	}

	private void Awake()
	{
		_offlineModeIcon = GetComponent<Image>();
	
		if(_platformServer.IsOnline())
			GoOnline();
		else
			GoOffline();
	}

	private void OnDestroy()
	{
		_platformServer.Unsubscribe(this);
	}
		
	public void GoOnline()
	{
		_offlineModeIcon.enabled = false;
	}
	
	public void GoOffline()
	{
		_offlineModeIcon.enabled = true;
	}
}
