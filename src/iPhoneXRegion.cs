/*
 * Deactivates its GameObject in Start unless the injected DeviceManager reports IsiPhoneX, so the
 * region shows only on those devices.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

[DisallowMultipleComponent]
public class iPhoneXRegion : MonoBehaviour
{
	#region Fields

	private DeviceManager _deviceManager;

	#endregion

	#region Unity Lifecycle Methods

	[Inject]
	void Initialize(DeviceManager deviceManager)
	{
		_deviceManager = deviceManager;
	}

	void Start()
	{
		if(!_deviceManager.IsiPhoneX)
		{
			gameObject.SetActive(false);
		}
	}
	#endregion
}
