/*
 * Sets up Zenject bindings for the login scene. The LoginSceneManager and the StartableManager
 * beside it become single injectable instances, and factories create input blockers and device
 * account cards from prefabs.
 */
using UnityEngine;
using CatCafe.Data;
using Zenject;
using CatCafe.Managers;
using CatCafe.UI.InputBlocking;
using CatCafe.UI;

public class LoginInstaller : MonoInstaller<LoginInstaller>
{
    public DeviceAccountCard DeviceAccountCardPrefab;

    public LoginSceneManager LoginSceneManager;

    public InputBlocker InputBlockerPanelPrefab;

    public override void InstallBindings()
    {
        Container.BindInstance(LoginSceneManager).AsSingle();

        // GetComponent finds the manager only if it sits on the LoginSceneManager's own
        // GameObject.
        Container.BindInstance(LoginSceneManager.GetComponent<StartableManager>()).AsSingle();

        Container.BindFactory<InputBlocker, InputBlocker.Factory>().FromComponentInNewPrefab(InputBlockerPanelPrefab)
            .WithGameObjectName("InputBlockerPanel");

        Container.BindFactory<DeviceAccountCard, DeviceAccountCard.Factory>().FromComponentInNewPrefab(DeviceAccountCardPrefab)
            .WithGameObjectName("DeviceAccountCard");
    }
}
