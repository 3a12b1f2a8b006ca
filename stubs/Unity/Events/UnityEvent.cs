// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): a replacement that keeps
// its listeners and really invokes them, in the order they were added (RemoveListener removes every
// registration of that method, as Unity's does). Like Unity's, an event also holds the calls saved
// with a view (PersistentCall: target, method, at most one argument) and invokes them first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call saved with a view: a target in the view (remapped by Instantiate) or a scene path, a method
    /// and at most one argument (bool, int, float, string or object). No argument on an event with a value, for a
    /// method taking one parameter, passes the event's value (Unity's dynamic call).</summary>
    [Serializable]
    internal class PersistentCall
    {
        internal enum Argument { None, Bool, Int, Float, String, Object }

        internal Object m_Target;
        internal string m_ScenePath;
        internal string m_Component;
        internal string m_Method;
        internal Argument m_Argument;
        internal bool m_Bool;
        internal int m_Int;
        internal float m_Float;
        internal string m_String;
        internal Object m_Object;

        object ArgumentValue()
        {
            switch (m_Argument)
            {
                case Argument.Bool: return m_Bool;
                case Argument.Int: return m_Int;
                case Argument.Float: return m_Float;
                case Argument.String: return m_String;
                default: return m_Object;
            }
        }

        object Target()
        {
            if (m_ScenePath == null) return m_Target;
            var go = GameObject.Find(m_ScenePath);
            if (go == null) return null;
            return m_Component == null ? (object)go : go.GetComponent(Views.FindType(m_Component));
        }

        internal void Invoke(bool hasValue, object value, Type valueType)
        {
            var target = Target();
            if (target == null || (target is Object o && o == null))
            {
                Debug.LogWarning("Saved call " + m_Method + ": its target is missing");
                return;
            }
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == m_Method).ToArray();
            if (m_Argument != Argument.None)
            {
                var arg = ArgumentValue();
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == 1
                    && (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
                if (method == null) throw new MissingMethodException(target.GetType().Name, m_Method);
                Call(method, target, arg);
                return;
            }
            var dynamic = hasValue ? methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType)) : null;
            if (dynamic != null) { Call(dynamic, target, value); return; }
            var plain = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (plain == null) throw new MissingMethodException(target.GetType().Name, m_Method);
            Call(plain, target);
        }

        static void Call(MethodInfo method, object target, params object[] args)
        {
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(bool hasValue, object value, Type valueType)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(hasValue, value, valueType);
        }

        /// <summary>Gives every null serialized UnityEvent field of a new component an empty event, as Unity's serializer does.</summary>
        internal static void CreateEmptyEvents(Component component)
        {
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(component) == null && Engine.IsSerializedField(f))
                        f.SetValue(component, Activator.CreateInstance(f.FieldType, true));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.RemoveAll(l => l == call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent(false, null, null);
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(true, arg0, typeof(T0));
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}
