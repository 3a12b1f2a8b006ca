// Replacement for Zenject's Factory<...> and PlaceholderFactory<...> (not the Zenject library): a
// factory bound with BindFactory makes each object through its container as the binding says
// (new, or a prefab copy with all its MonoBehaviours injected); Create's arguments are handed by
// type to the made object's constructor and [Inject] members.
using System.Collections.Generic;

namespace Zenject
{
    internal interface IFactorySetup
    {
        void Setup(BindInfo valueBinding);
    }

    public abstract class PlaceholderFactoryBase<TValue> : IFactorySetup
    {
        private BindInfo _valueBinding;

        void IFactorySetup.Setup(BindInfo valueBinding)
        {
            _valueBinding = valueBinding;
        }

        internal TValue CreateInternal(List<TypeValuePair> args)
        {
            if (_valueBinding == null)
            {
                throw new ZenjectException(string.Format("{0} was not made by a container's BindFactory", GetType()));
            }
            return (TValue)_valueBinding.Container.Provide(_valueBinding, args);
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create()
        {
            return CreateInternal(new List<TypeValuePair>());
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2)
        {
            return CreateInternal(new List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), param1),
                new TypeValuePair(typeof(TParam2), param2),
            });
        }
    }

    public class Factory<TValue> : PlaceholderFactory<TValue>
    {
    }

    public class Factory<TParam1, TParam2, TValue> : PlaceholderFactory<TParam1, TParam2, TValue>
    {
    }
}
