// Replacement for Zenject's fluent binders (not the Zenject library): the chain after Bind and
// BindFactory that picks how and how often the container makes the object.
using UnityEngine;

namespace Zenject
{
    public abstract class BinderBase<TSelf> where TSelf : BinderBase<TSelf>
    {
        // Info is the binding that is registered; Target is what From/As/WithGameObjectName set
        // (for a factory binding, the objects that the factory makes).
        internal readonly BindInfo Info;
        internal readonly BindInfo Target;

        internal BinderBase(BindInfo info, BindInfo target)
        {
            Info = info;
            Target = target;
        }

        private TSelf Self { get { return (TSelf)this; } }

        public TSelf WithId(object id)
        {
            Info.Id = id;
            return Self;
        }

        public TSelf FromNew()
        {
            Target.Source = BindSource.New;
            return Self;
        }

        public TSelf FromComponentInNewPrefab(Object prefab)
        {
            Target.Source = BindSource.ComponentInNewPrefab;
            Target.Prefab = prefab;
            return Self;
        }

        public TSelf FromNewComponentOnNewGameObject()
        {
            Target.Source = BindSource.NewComponentOnNewGameObject;
            return Self;
        }

        public TSelf WithGameObjectName(string gameObjectName)
        {
            Target.GameObjectName = gameObjectName;
            return Self;
        }

        public TSelf AsSingle()
        {
            Target.Scope = BindScope.Cached;
            return Self;
        }

        public TSelf AsCached()
        {
            Target.Scope = BindScope.Cached;
            return Self;
        }

        public TSelf AsTransient()
        {
            Target.Scope = BindScope.Transient;
            return Self;
        }

        public TSelf NonLazy()
        {
            Info.NonLazy = true;
            return Self;
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : BinderBase<ConcreteIdBinderGeneric<TContract>>
    {
        internal ConcreteIdBinderGeneric(BindInfo info) : base(info, info)
        {
        }

        public ConcreteIdBinderGeneric<TContract> To<TConcrete>() where TConcrete : TContract
        {
            Info.ConcreteType = typeof(TConcrete);
            return this;
        }

        public ConcreteIdBinderGeneric<TContract> FromInstance(TContract instance)
        {
            Info.Source = BindSource.Instance;
            Info.Instance = instance;
            // Scene objects are injected by their context; plain objects once, when first needed.
            Info.InstanceNeedsInject = instance != null && !(instance is Object);
            return this;
        }
    }

    public class FactoryToChoiceIdBinder<TValue> : BinderBase<FactoryToChoiceIdBinder<TValue>>
    {
        internal FactoryToChoiceIdBinder(BindInfo factory, BindInfo value) : base(factory, value)
        {
        }
    }
}
