// Replacement for Zenject's DiContainer (not the Zenject library): a small reflection container.
// Bindings are kept per (contract type, id); a child container falls back to its parent. Objects
// are built by their constructor (an [Inject] one, else the one with most parameters) and then get
// their [Inject] fields and properties, then [Inject] methods, base class first. Extra arguments
// (from factories) are matched by type before the container is asked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    internal enum BindSource { New, Instance, ComponentInNewPrefab, NewComponentOnNewGameObject }

    internal enum BindScope { Transient, Cached }

    internal class TypeValuePair
    {
        public Type Type;
        public object Value;

        public TypeValuePair(Type type, object value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>One bind statement: its contracts share the one provider (and so one single instance).</summary>
    internal class BindInfo
    {
        public DiContainer Container;
        public List<Type> Contracts = new List<Type>();
        public object Id;
        public Type ConcreteType;
        public BindSource Source = BindSource.New;
        public object Instance;
        public bool InstanceNeedsInject;
        public UnityEngine.Object Prefab;
        public string GameObjectName;
        public BindScope Scope = BindScope.Transient;
        public bool NonLazy;
        public BindInfo FactoryValue;
        public object Cached;
        public bool HasCached;
    }

    public class DiContainer
    {
        private struct BindingKey : IEquatable<BindingKey>
        {
            public Type Type;
            public object Id;

            public bool Equals(BindingKey other)
            {
                return Type == other.Type && Equals(Id, other.Id);
            }

            public override bool Equals(object obj)
            {
                return obj is BindingKey && Equals((BindingKey)obj);
            }

            public override int GetHashCode()
            {
                return Type.GetHashCode() ^ (Id == null ? 0 : Id.GetHashCode());
            }
        }

        private class InjectMember
        {
            public FieldInfo Field;
            public PropertyInfo Property;
            public InjectAttribute Attribute;
            public Type Type { get { return Field != null ? Field.FieldType : Property.PropertyType; } }
        }

        private class InjectTypeInfo
        {
            public ConstructorInfo Constructor;
            public List<InjectMember> Members = new List<InjectMember>();
            public List<MethodInfo> Methods = new List<MethodInfo>();
        }

        private static readonly Dictionary<Type, InjectTypeInfo> TypeInfos = new Dictionary<Type, InjectTypeInfo>();

        private readonly DiContainer _parent;
        private readonly Dictionary<BindingKey, List<BindInfo>> _bindings = new Dictionary<BindingKey, List<BindInfo>>();
        private readonly List<BindInfo> _allBindings = new List<BindInfo>();
        private readonly List<BindInfo> _pending = new List<BindInfo>();

        public DiContainer(DiContainer parent = null)
        {
            _parent = parent;
        }

        /// <summary>Where new game objects go (the project context keeps its own under itself).</summary>
        internal Transform DefaultParent { get; set; }

        // ---- binding ----

        private BindInfo AddBinding(Type concreteType, IEnumerable<Type> contracts)
        {
            var info = new BindInfo { Container = this, ConcreteType = concreteType };
            info.Contracts.AddRange(contracts);
            _pending.Add(info);
            _allBindings.Add(info);
            return info;
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            return new ConcreteIdBinderGeneric<TContract>(AddBinding(typeof(TContract), new[] { typeof(TContract) }));
        }

        /// <summary>Drops the bindings of the contract with this id made so far in this container and binds it anew.</summary>
        public ConcreteIdBinderGeneric<TContract> Rebind<TContract>(object identifier)
        {
            Flush();
            List<BindInfo> list;
            if (_bindings.TryGetValue(new BindingKey { Type = typeof(TContract), Id = identifier }, out list))
            {
                _bindings.Remove(new BindingKey { Type = typeof(TContract), Id = identifier });
                _allBindings.RemoveAll(list.Contains);
            }
            return Bind<TContract>().WithId(identifier);
        }

        public ConcreteIdBinderGeneric<TContract> BindInterfacesAndSelfTo<TContract>()
        {
            return new ConcreteIdBinderGeneric<TContract>(
                AddBinding(typeof(TContract), typeof(TContract).GetInterfaces().Concat(new[] { typeof(TContract) })));
        }

        public ConcreteIdBinderGeneric<TContract> BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public FactoryToChoiceIdBinder<TValue> BindFactory<TValue, TFactory>()
            where TFactory : PlaceholderFactory<TValue>
        {
            return BindFactoryInternal<TValue>(typeof(TFactory));
        }

        public FactoryToChoiceIdBinder<TValue> BindFactory<TParam1, TParam2, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TValue>
        {
            return BindFactoryInternal<TValue>(typeof(TFactory));
        }

        private FactoryToChoiceIdBinder<TValue> BindFactoryInternal<TValue>(Type factoryType)
        {
            BindInfo factory = AddBinding(factoryType, new[] { factoryType });
            factory.Scope = BindScope.Cached;
            // The made objects are not bound under any contract; only the factory reaches them.
            factory.FactoryValue = new BindInfo { Container = this, ConcreteType = typeof(TValue) };
            return new FactoryToChoiceIdBinder<TValue>(factory, factory.FactoryValue);
        }

        private void Flush()
        {
            foreach (BindInfo info in _pending)
            {
                foreach (Type contract in info.Contracts)
                {
                    var key = new BindingKey { Type = contract, Id = info.Id };
                    List<BindInfo> list;
                    if (!_bindings.TryGetValue(key, out list))
                    {
                        _bindings[key] = list = new List<BindInfo>();
                    }
                    list.Add(info);
                }
            }
            _pending.Clear();
        }

        // ---- resolving ----

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract), null, false);
        }

        public TContract ResolveId<TContract>(object id)
        {
            return (TContract)Resolve(typeof(TContract), id, false);
        }

        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)Resolve(typeof(TContract), null, true);
        }

        internal object Resolve(Type type, object id, bool optional)
        {
            if (type == typeof(DiContainer) && id == null)
            {
                return this;
            }
            var key = new BindingKey { Type = type, Id = id };
            for (DiContainer container = this; container != null; container = container._parent)
            {
                container.Flush();
                List<BindInfo> list;
                if (container._bindings.TryGetValue(key, out list))
                {
                    if (list.Count > 1)
                    {
                        throw new ZenjectException(string.Format("Found multiple matches for type '{0}'{1}", type, IdText(id)));
                    }
                    return container.Provide(list[0], null);
                }
            }
            if (optional)
            {
                return null;
            }
            throw new ZenjectException(string.Format("Unable to resolve type '{0}'{1}", type, IdText(id)));
        }

        private static string IdText(object id)
        {
            return id == null ? "" : string.Format(" with ID '{0}'", id);
        }

        /// <summary>Every binding of the contract made in this container itself (not the parent).</summary>
        internal List<TContract> ResolveAllLocal<TContract>()
        {
            Flush();
            var result = new List<TContract>();
            List<BindInfo> list;
            if (_bindings.TryGetValue(new BindingKey { Type = typeof(TContract) }, out list))
            {
                foreach (BindInfo info in list.ToArray())
                {
                    result.Add((TContract)Provide(info, null));
                }
            }
            return result;
        }

        /// <summary>Injects the bound instances and creates the NonLazy bindings.</summary>
        internal void ResolveRoots()
        {
            Flush();
            foreach (BindInfo info in _allBindings.ToArray())
            {
                if (info.InstanceNeedsInject || info.NonLazy)
                {
                    Provide(info, null);
                }
            }
        }

        internal object Provide(BindInfo info, List<TypeValuePair> args)
        {
            if (info.Container != this)
            {
                return info.Container.Provide(info, args);
            }
            if (info.Source == BindSource.Instance)
            {
                if (info.InstanceNeedsInject)
                {
                    info.InstanceNeedsInject = false;
                    Inject(info.Instance);
                }
                return info.Instance;
            }
            if (info.HasCached)
            {
                return info.Cached;
            }
            args = args == null ? new List<TypeValuePair>() : new List<TypeValuePair>(args);

            object created;
            GameObject newObject = null;
            bool activate = false;
            switch (info.Source)
            {
                case BindSource.ComponentInNewPrefab:
                    newObject = CopyPrefabInactive(info.Prefab, info.GameObjectName, out activate);
                    created = newObject.GetComponentsInChildren<MonoBehaviour>(true)
                        .FirstOrDefault(b => info.ConcreteType.IsInstanceOfType(b));
                    if (created == null)
                    {
                        throw new ZenjectException(string.Format("Prefab '{0}' has no component {1}", info.Prefab.name, info.ConcreteType));
                    }
                    break;
                case BindSource.NewComponentOnNewGameObject:
                    newObject = new GameObject(info.GameObjectName ?? info.ConcreteType.Name);
                    newObject.SetActive(false);
                    if (DefaultParent != null)
                    {
                        newObject.transform.SetParent(DefaultParent, false);
                    }
                    activate = true;
                    created = newObject.AddComponent(info.ConcreteType);
                    break;
                default:
                    created = Construct(info.ConcreteType, args);
                    break;
            }
            if (info.Scope == BindScope.Cached)
            {
                info.Cached = created;
                info.HasCached = true;
            }
            if (info.FactoryValue != null)
            {
                ((IFactorySetup)created).Setup(info.FactoryValue);
            }
            if (newObject != null)
            {
                InjectGameObject(newObject, created, args, activate);
            }
            else
            {
                InjectExplicit(created, args);
            }
            return created;
        }

        // ---- building and injecting ----

        private object Construct(Type type, List<TypeValuePair> args)
        {
            if (type.IsAbstract || type.IsInterface || typeof(Component).IsAssignableFrom(type))
            {
                throw new ZenjectException(string.Format("Cannot build '{0}' with new", type));
            }
            ConstructorInfo constructor = GetTypeInfo(type).Constructor;
            if (constructor == null)
            {
                return Activator.CreateInstance(type, true);
            }
            // No guard against circular dependencies: a constructor whose parameters lead back to
            // its own type recurses until the stack overflows, since Cached is only set after
            // Construct returns. Zenject instead detects the loop and throws a ZenjectException.
            object[] values = constructor.GetParameters().Select(p => ResolveParameter(p, args)).ToArray();
            return constructor.Invoke(values);
        }

        public void Inject(object injectable)
        {
            InjectExplicit(injectable, new List<TypeValuePair>());
        }

        private void InjectExplicit(object injectable, List<TypeValuePair> args)
        {
            InjectTypeInfo typeInfo = GetTypeInfo(injectable.GetType());
            foreach (InjectMember member in typeInfo.Members)
            {
                object value;
                if (!TryResolveValue(member.Type, member.Attribute, args, out value))
                {
                    continue;
                }
                if (member.Field != null)
                {
                    member.Field.SetValue(injectable, value);
                }
                else
                {
                    member.Property.SetValue(injectable, value);
                }
            }
            foreach (MethodInfo method in typeInfo.Methods)
            {
                object[] values = method.GetParameters().Select(p => ResolveParameter(p, args)).ToArray();
                try
                {
                    method.Invoke(injectable, values);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private object ResolveParameter(ParameterInfo parameter, List<TypeValuePair> args)
        {
            object value;
            InjectAttribute attribute = parameter.GetCustomAttribute<InjectAttribute>(false) ?? new InjectAttribute();
            if (TryResolveValue(parameter.ParameterType, attribute, args, out value))
            {
                return value;
            }
            return parameter.HasDefaultValue ? parameter.DefaultValue : null;
        }

        private bool TryResolveValue(Type type, InjectAttribute attribute, List<TypeValuePair> args, out object value)
        {
            if (attribute.Id == null)
            {
                TypeValuePair arg = args.FirstOrDefault(a => type.IsAssignableFrom(a.Type));
                if (arg != null)
                {
                    args.Remove(arg);
                    value = arg.Value;
                    return true;
                }
            }
            value = Resolve(type, attribute.Id, attribute.Optional);
            return value != null || !attribute.Optional;
        }

        private static InjectTypeInfo GetTypeInfo(Type type)
        {
            lock (TypeInfos)
            {
                InjectTypeInfo info;
                if (TypeInfos.TryGetValue(type, out info))
                {
                    return info;
                }
                info = new InjectTypeInfo();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

                ConstructorInfo[] constructors = type.GetConstructors(flags);
                info.Constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                    ?? (constructors.Any(c => c.IsPublic) ? constructors.Where(c => c.IsPublic) : constructors)
                        .OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();

                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        InjectAttribute attribute = field.GetCustomAttribute<InjectAttribute>(false);
                        if (attribute != null)
                        {
                            info.Members.Add(new InjectMember { Field = field, Attribute = attribute });
                        }
                    }
                    foreach (PropertyInfo property in t.GetProperties(flags))
                    {
                        InjectAttribute attribute = property.GetCustomAttribute<InjectAttribute>(false);
                        if (attribute != null)
                        {
                            info.Members.Add(new InjectMember { Property = property, Attribute = attribute });
                        }
                    }
                }
                foreach (Type t in chain)
                {
                    info.Methods.AddRange(t.GetMethods(flags).Where(m => m.IsDefined(typeof(InjectAttribute), false)));
                }
                TypeInfos[type] = info;
                return info;
            }
        }

        public T Instantiate<T>()
        {
            var args = new List<TypeValuePair>();
            object created = Construct(typeof(T), args);
            InjectExplicit(created, args);
            return (T)created;
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.AddComponent<T>();
            Inject(component);
            return component;
        }

        public GameObject InstantiatePrefab(UnityEngine.Object prefab)
        {
            bool activate;
            GameObject copy = CopyPrefabInactive(prefab, null, out activate);
            InjectGameObject(copy, null, null, activate);
            return copy;
        }

        public T InstantiatePrefabForComponent<T>(UnityEngine.Object prefab)
        {
            bool activate;
            GameObject copy = CopyPrefabInactive(prefab, null, out activate);
            T component = copy.GetComponentsInChildren<MonoBehaviour>(true).OfType<T>().FirstOrDefault();
            InjectGameObject(copy, null, null, activate);
            return component;
        }

        /// <summary>
        /// Copies the prefab while it is switched off, so no Awake runs before the copy is injected.
        /// </summary>
        private GameObject CopyPrefabInactive(UnityEngine.Object prefab, string name, out bool activate)
        {
            GameObject template = prefab as GameObject;
            if (ReferenceEquals(template, null) && prefab is Component)
            {
                template = ((Component)prefab).gameObject;
            }
            if (ReferenceEquals(template, null))
            {
                throw new ZenjectException("No prefab given to instantiate");
            }
            activate = template.activeSelf;
            GameObject copy;
            try
            {
                if (activate)
                {
                    template.SetActive(false);
                }
                copy = (GameObject)(DefaultParent != null
                    ? UnityEngine.Object.Instantiate((UnityEngine.Object)template, DefaultParent)
                    : UnityEngine.Object.Instantiate((UnityEngine.Object)template));
            }
            finally
            {
                if (activate)
                {
                    template.SetActive(true);
                }
            }
            if (name != null)
            {
                copy.name = name;
            }
            return copy;
        }

        private void InjectGameObject(GameObject gameObject, object main, List<TypeValuePair> args, bool activate)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                InjectExplicit(behaviour, ReferenceEquals(behaviour, main) ? args : new List<TypeValuePair>());
            }
            if (activate)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
