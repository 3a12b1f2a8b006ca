// Replacement for Zenject's ProjectContext and SceneContext (not the Zenject library). The project
// context lives for the whole app (DontDestroyOnLoad) and installs the MonoInstallers on its own
// object once; each scene's context is a child container of it (or, as Zenject's scene parenting, of the loaded
// scene context whose ContractNames meet its ParentContractNames) that installs the MonoInstallers
// on its object and injects every MonoBehaviour of its scene before their Awake and Start (both
// contexts wake first). Each context ticks its ITickables once a frame and disposes its
// IDisposables when destroyed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    internal static class ContextSetup
    {
        public static ContextKernel Install(DiContainer container, MonoInstaller[] installers, List<MonoBehaviour> behaviours)
        {
            var kernel = new ContextKernel(container);
            foreach (MonoInstaller installer in installers)
            {
                installer.InstallInto(container);
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!(behaviour is MonoInstaller) && !(behaviour is ProjectContext) && !(behaviour is SceneContext))
                {
                    container.Inject(behaviour);
                }
            }
            kernel.Start();
            return kernel;
        }
    }

    [DefaultExecutionOrder(-9999)]
    public class ProjectContext : MonoBehaviour
    {
        private static ProjectContext _instance;

        private DiContainer _container;
        private ContextKernel _kernel;

        /// <summary>
        /// The live project context; when there is none, one is made from the Resources prefab
        /// "ProjectContext" if there is one, else on an empty object.
        /// </summary>
        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("ProjectContext");
                    GameObject gameObject = prefab != null
                        ? (GameObject)Object.Instantiate((Object)prefab)
                        : new GameObject("ProjectContext");
                    ProjectContext context = gameObject.GetComponent<ProjectContext>();
                    if (context == null)
                    {
                        context = gameObject.AddComponent<ProjectContext>();
                    }
                    context.Initialize();
                }
                return _instance;
            }
        }

        public DiContainer Container
        {
            get
            {
                Initialize();
                return _container;
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_container != null)
            {
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
            _container = new DiContainer();
            _container.DefaultParent = transform;
            var behaviours = new List<MonoBehaviour>(GetComponentsInChildren<MonoBehaviour>(true));
            _kernel = ContextSetup.Install(_container, GetComponents<MonoInstaller>(), behaviours);
        }

        private void Update()
        {
            if (_kernel != null)
            {
                _kernel.Tick();
            }
        }

        private void OnDestroy()
        {
            if (_kernel != null)
            {
                _kernel.Dispose();
            }
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }
    }

    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        private ContextKernel _kernel;
        private List<string> _contractNames = new List<string>();
        private List<string> _parentContractNames = new List<string>();

        public DiContainer Container { get; private set; }

        public IEnumerable<string> ContractNames { get { return _contractNames; } set { _contractNames = value.ToList(); } }

        public IEnumerable<string> ParentContractNames { get { return _parentContractNames; } set { _parentContractNames = value.ToList(); } }

        private void Awake()
        {
            Container = new DiContainer(ParentContainer());
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
            {
                behaviours.AddRange(root.GetComponentsInChildren<MonoBehaviour>(true));
            }
            _kernel = ContextSetup.Install(Container, GetComponents<MonoInstaller>(), behaviours);
        }

        private DiContainer ParentContainer()
        {
            if (_parentContractNames.Count == 0)
            {
                return ProjectContext.Instance.Container;
            }
            SceneContext parent = FindObjectsOfType<SceneContext>()
                .FirstOrDefault(c => c != this && c.Container != null && c._contractNames.Intersect(_parentContractNames).Any());
            if (parent == null)
            {
                throw new ZenjectException(string.Format("SceneContext on object {0} could not find any parent contexts that match {1}",
                    name, string.Join(", ", _parentContractNames)));
            }
            return parent.Container;
        }

        private void Update()
        {
            if (_kernel != null)
            {
                _kernel.Tick();
            }
        }

        private void OnDestroy()
        {
            if (_kernel != null)
            {
                _kernel.Dispose();
            }
        }
    }
}
