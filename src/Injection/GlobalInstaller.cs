/*
 * Registers the game's shared services with the Zenject container, so each bound type resolves to
 * one instance for the whole container. GlobalSettings is read from this same GameObject first,
 * because its UseStagingServer flag picks the server URL. That URL goes both to the PlatformServer
 * instance and to the "ServerURL" string binding. The other managers are constructed when first
 * requested, except RemoteErrorHandler, which is created eagerly.
 */
using UnityEngine;
using Zenject;
using CatCafe.Managers;
using CatCafe.Managers.CatLounge;
using UPlatform;
using CatCafe.Instances;
using CatCafe.Data;

namespace CatCafe.Injection
{
    public class GlobalInstaller : MonoInstaller<GlobalInstaller>
    {
        private const string PRODUCTION_SERVER_URL = "https://platform.game-studio.example";
        private const string STAGING_SERVER_URL = "https://platform-staging.game-studio.example";
        private const string MAD_HACK_TO_ACCESS_STAGING_SERVER_WITHOUT_CLOUDFLARE = "http://203.0.113.10";
        private const string TEMP_STAGING_SERVER_FOR_TESTING_RETURN_OF_SERVER_VERSION = "http://203.0.113.11";
        public override void InstallBindings()
        {
            GlobalSettings globalSettings = GetComponent<GlobalSettings>();
            // Bound as the existing component, so every consumer shares this object's settings
            // rather than getting a new copy.
            Container.BindInstance(globalSettings).AsSingle();
            string serverURL = globalSettings.UseStagingServer ? STAGING_SERVER_URL : PRODUCTION_SERVER_URL;

            Container.Bind<AnalyticsManager>().FromNew().AsSingle();
            Container.Bind<CustomerNameManager>().FromNew().AsSingle();
            Container.Bind<CustomerRegionToColorsManager>().FromNew().AsSingle();
            Container.Bind<DataManager>().FromNew().AsSingle();
            Container.Bind<DeviceManager>().FromNew().AsSingle();
            Container.Bind<WorldManager>().FromNew().AsSingle();
            Container.Bind<InventoryManager>().FromNew().AsSingle();
            Container.Bind<PlayerAccountManager>().FromNew().AsSingle();
            Container.Bind<FacebookManager>().FromNew().AsSingle();
            Container.Bind<LocalizationManager>().FromNew().AsSingle();
            Container.Bind<PersistenceManager>().FromNew().AsSingle();
            Container.Bind<LoginManager>().FromNew().AsSingle();
            // Constructed here rather than by the container so the URL chosen above can be passed
            // to its constructor.
            Container.BindInstance(new PlatformServer<WorldInstance, CatCafePublicData>(serverURL)).AsSingle();
            Container.Bind<GameLoadManager>().FromNew().AsSingle();
            Container.Bind<DLCManager>().FromNew().AsSingle();
            // Zenject adds the component to a freshly created GameObject, since a MonoBehaviour
            // cannot be made with new.
            Container.Bind<CoroutineContainer>().FromNewComponentOnNewGameObject().AsSingle();
            // NonLazy makes the container create this handler at startup even if nothing injects
            // it.
            Container.Bind<RemoteErrorHandler>().FromNew().AsSingle().NonLazy();
            Container.Bind<EncryptionManager>().FromNew().AsSingle();
            Container.Bind<UIManager>().FromNew().AsSingle();
            Container.Bind<BackButtonManager>().FromNew().AsSingle();
            Container.Bind<PlatformSettingsManager>().FromNew().AsSingle();
            Container.Bind<PermissionManager>().FromNew().AsSingle();

            Container.Bind<CatLoungeManager>().FromNew().AsSingle();

            // A string injected with id "ServerURL" is the same staging or production URL given to
            // PlatformServer.
            Container.Bind<string>().WithId("ServerURL").FromInstance(serverURL).AsSingle();
        }
    }
}
