// The start (not part of the game): what Unity's scenes and project settings did, and no more. Scene files are not
// written headless, so each scene the game's code loads has a builder here that makes the scene's context object with
// its installer, the root behaviours whose code begins the scene and the views (src/Resources/Prefabs) the scene holds,
// and fills their serialized references as the scene file did: a field named XPrefab gets the view Prefabs/X, any other
// field of a component type gets that component of the scene. The project context comes from
// Resources/ProjectContext.json; the builders point its platform server, and the "ServerURL" binding, at the server
// given on the command line. Every scene has a camera tagged MainCamera (the main scene's with its camera controller
// and panner) and an event system, but the four UI scenes: loaded over the main scene, each holds its view
// (Prefabs/<SceneName>, its UIBehaviour first) and a context whose parent is the main scene's, as Zenject's scene
// parenting by contract names gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CatCafe;
using CatCafe.CameraControl;
using CatCafe.Data;
using CatCafe.Injection;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Managers.CatLounge;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UPlatform;
using Zenject;

namespace Host
{
    public static class Start
    {
        public const string LoginScene = "LoginScene";
        public const string MainScene = "MainScene";
        public const string CatLoungeScene = "CatLounge";
        public const string CustomerViewerScene = "CustomerViewer";

        static readonly string[] LoginSceneViews = { "LoadingScreen", "DeviceAccounts", "ModalDialogueLoginScreen", "ModalDialogueGDPR" };
        static readonly string[] MainSceneViews = { "World", "MainUI" };
        const string MainSceneContract = "MainScene";

        static string s_ServerUrl;
        static bool s_DownloadDLC;

        /// <summary>
        /// Registers the scene builders, the login scene first, so it is build index 0; developer puts the project
        /// context's settings as a developer build holds them (developer features and the dev menu on).
        /// </summary>
        public static void Register(string serverUrl, bool downloadDLC, bool developer = false)
        {
            s_ServerUrl = serverUrl;
            s_DownloadDLC = downloadDLC;
            GameObject projectContext = Resources.Load<GameObject>("ProjectContext");
            if (projectContext.GetComponent<ServerUrlInstaller>() == null)
            {
                projectContext.AddComponent<ServerUrlInstaller>();
            }
            if (developer)
            {
                GlobalSettings settings = projectContext.GetComponent<GlobalSettings>();
                settings.EnableDeveloperFeatures = true;
                typeof(GlobalSettings).GetField("_devMenuEnabled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, true);
            }
            EngineStandIn.RegisterScene(LoginScene, BuildLoginScene);
            EngineStandIn.RegisterScene(MainScene, BuildMainScene);
            EngineStandIn.RegisterScene(CatLoungeScene, BuildCatLoungeScene);
            EngineStandIn.RegisterScene(CustomerViewerScene, BuildCustomerViewerScene);
            foreach (UIScene scene in Enum.GetValues(typeof(UIScene)))
            {
                string name = scene.ToString();
                EngineStandIn.RegisterScene(name, () => BuildUIScene(name));
            }
        }

        /// <summary>The project context's last installer: GlobalInstaller's "ServerURL" is the server.</summary>
        public class ServerUrlInstaller : MonoInstaller
        {
            public override void InstallBindings()
            {
                Container.Rebind<string>("ServerURL").FromInstance(s_ServerUrl).AsSingle();
            }
        }

        /// <summary>
        /// The project context is made from Resources/ProjectContext.json when first asked for (again after the game
        /// destroys it to recover from an error); its platform server is then pointed at the server.
        /// </summary>
        static void SetUpProjectContext()
        {
            ProjectContext context = ProjectContext.Instance;
            context.Container.Resolve<PlatformServer<WorldInstance, CatCafePublicData>>().SetUrlBase(s_ServerUrl);
            if (s_DownloadDLC)
            {
                context.GetComponent<GlobalSettings>().DownloadDLC = true;
            }
        }

        static void BuildLoginScene()
        {
            SetUpProjectContext();
            BuildScene(LoginScene, LoginSceneViews,
                MainCamera(),
                Root("LoginSceneManager", typeof(LoginSceneManager), typeof(StartableManager)),
                Root("LoginController", typeof(LoginController)),
                Root("SceneContext", typeof(SceneContext), typeof(LoginInstaller)));
        }

        static void BuildMainScene()
        {
            SetUpProjectContext();
            GameObject camera = MainCamera();
            camera.AddComponent<CameraController>().transform.position = new Vector3(0f, 0f, -10f);
            GameObject panner = Root("CameraPanner", typeof(CameraPanner), typeof(EventTrigger));
            panner.transform.SetParent(camera.transform, false);
            GameObject context = Root("SceneContext", typeof(SceneContext), typeof(MainInstaller));
            context.GetComponent<SceneContext>().ContractNames = new[] { MainSceneContract };
            // LoginSceneManager reads the device's back key (the only reader) for the back button actions. The debug
            // hooks of src/Tests (DebugTests) are in a developer build only.
            bool developer = ProjectContext.Instance.GetComponent<GlobalSettings>().EnableDeveloperFeatures;
            BuildScene(MainScene, developer ? MainSceneViews.Concat(new[] { "DebugTests" }).ToArray() : MainSceneViews,
                camera,
                Root("GameManager", typeof(GameManager), typeof(StartableManager)),
                Root("ErrorHandlerManager", typeof(ErrorHandlerManager)),
                Root("SupportManager", typeof(SupportManager)),
                Root("DebugCommands", typeof(DebugCommands)),
                Root("LoginSceneManager", typeof(LoginSceneManager)),
                Root("StartOfGameContainer", typeof(StartOfGameContainer)),
                context);
        }

        /// <summary>An interface scene over the main scene: its view first, then its context, a child of the main scene's.</summary>
        static void BuildUIScene(string sceneName)
        {
            InstantiateViews(sceneName, new[] { sceneName });
            Root("SceneContext", typeof(SceneContext)).GetComponent<SceneContext>().ParentContractNames = new[] { MainSceneContract };
        }

        static void BuildCatLoungeScene()
        {
            SetUpProjectContext();
            BuildScene(CatLoungeScene, new string[0],
                MainCamera(),
                Root("CatLoungeSceneManager", typeof(CatLoungeSceneManager)),
                Root("SceneContext", typeof(SceneContext), typeof(CatLoungeInstaller)));
        }

        static void BuildCustomerViewerScene()
        {
            SetUpProjectContext();
            BuildScene(CustomerViewerScene, new[] { "CustomerViewer" }, MainCamera());
        }

        static GameObject MainCamera()
        {
            GameObject camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            return camera;
        }

        /// <summary>An event system, the scene's views and root objects, then the root objects' references.</summary>
        static void BuildScene(string sceneName, string[] views, params GameObject[] roots)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            InstantiateViews(sceneName, views);
            Component[] components = SceneManager.GetSceneByName(sceneName).GetRootGameObjects()
                .SelectMany(root => root.GetComponentsInChildren<Component>(true)).ToArray();
            // A canvas of the views in camera space renders through the scene's camera, as the scene file refers to it.
            foreach (Canvas canvas in components.OfType<Canvas>().Where(c => c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
            {
                canvas.worldCamera = Camera.main;
            }
            foreach (GameObject root in roots)
            {
                foreach (Component component in root.GetComponents<MonoBehaviour>())
                {
                    FillReferences(component, components);
                }
            }
        }

        static void InstantiateViews(string sceneName, string[] views)
        {
            foreach (string view in views)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/" + view);
                if (prefab == null)
                {
                    Console.WriteLine("[host] " + sceneName + ": no view Prefabs/" + view);
                    continue;
                }
                UnityEngine.Object.Instantiate(prefab).name = view;
            }
        }

        static GameObject Root(string name, params Type[] components)
        {
            var gameObject = new GameObject(name);
            foreach (Type type in components)
            {
                gameObject.AddComponent(type);
            }
            return gameObject;
        }

        /// <summary>
        /// Sets each public field of a component or GameObject type that is still empty: XPrefab from the view
        /// Prefabs/X (left empty when there is none), anything else from the scene (the component of exactly that
        /// type first, or the root object of the field's name).
        /// </summary>
        static void FillReferences(Component target, Component[] scene)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                bool isComponent = typeof(Component).IsAssignableFrom(type);
                if ((!isComponent && type != typeof(GameObject)) || field.GetValue(target) as UnityEngine.Object != null)
                {
                    continue;
                }
                object value;
                if (field.Name.EndsWith("Prefab"))
                {
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/" + field.Name.Substring(0, field.Name.Length - "Prefab".Length));
                    value = prefab == null ? null : isComponent ? (object)prefab.GetComponent(type) : prefab;
                }
                else if (isComponent)
                {
                    value = scene.FirstOrDefault(c => c.GetType() == type) ?? scene.FirstOrDefault(c => type.IsInstanceOfType(c));
                }
                else
                {
                    value = scene.Select(c => c.gameObject).FirstOrDefault(g => g.name == field.Name && g.transform.parent == null);
                }
                field.SetValue(target, value);
            }
        }
    }
}
