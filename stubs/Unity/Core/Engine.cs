// Stand-in engine internals (not a Unity API): object registry, activation (Awake/OnEnable/OnDisable), Start queue,
// message dispatch by reflection, end-of-frame destruction and Instantiate's deep copy with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();      // awoken, not destroyed
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        static int s_DeferDepth, s_Building;
        internal static bool s_InFrame;

        internal static SceneData DontDestroyScene => SceneManager.s_DontDestroy;

        // ---------------- registry ----------------
        internal static void Register(GameObject go)
        {
            go.m_Scene = SceneManager.SceneForNewObjects;
            s_Objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects() => s_Objects.ToArray().Where(g => !g.m_Destroyed);

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void ClearAll()
        {
            s_Objects.Clear(); s_Live.Clear(); s_StartQueue.Clear(); s_DestroyQueue.Clear(); s_TimedDestroy.Clear(); s_Deferred.Clear();
            s_DeferDepth = 0; s_Building = 0; s_InFrame = false;
        }

        // ---------------- activation ----------------
        /// <summary>While deferring, Awake/OnEnable of newly active behaviours wait (scene builders).</summary>
        internal static void BeginDefer() => s_DeferDepth++;
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            var list = s_Deferred.ToList();
            s_Deferred.Clear();
            foreach (var b in list.OrderBy(ExecutionOrder)) WakeOne(b);
        }

        internal static int ExecutionOrder(MonoBehaviour b) => ExecutionOrder(b.GetType());
        static readonly Dictionary<Type, int> s_OrderCache = new Dictionary<Type, int>();
        static int ExecutionOrder(Type t)
        {
            if (!s_OrderCache.TryGetValue(t, out var o))
                s_OrderCache[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && s_Building == 0 && !c.m_GameObject.m_IsAsset && c.m_GameObject.activeInHierarchy)
                Wake(new List<MonoBehaviour> { mb });
        }

        internal static void OnBecameActive(GameObject go)
        {
            if (s_Building > 0) return;
            var list = new List<MonoBehaviour>();
            CollectActive(go, list);
            Wake(list);
        }

        static void CollectActive(GameObject go, List<MonoBehaviour> into)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb) into.Add(mb);
            foreach (var t in go.m_Transform.m_Children.ToArray()) CollectActive(t.m_GameObject, into);
        }

        static void Wake(List<MonoBehaviour> list)
        {
            if (s_DeferDepth > 0) { s_Deferred.AddRange(list); return; }
            foreach (var b in list) WakeOne(b);
        }

        static void WakeOne(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Live.Add(b);
                Send(b, "Awake");
            }
            if (b.enabled && !b.m_OnEnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_OnEnableCalled = true;
                Send(b, "OnEnable");
                if (!b.m_Started && !b.m_StartQueued) { b.m_StartQueued = true; s_StartQueue.Add(b); }
            }
        }

        internal static void OnBecameInactive(GameObject go)
        {
            if (s_Building > 0) return;
            var list = new List<MonoBehaviour>();
            CollectAll(go, list);
            foreach (var b in list) Disable(b, true);
        }

        static void CollectAll(GameObject go, List<MonoBehaviour> into)
        {
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb) into.Add(mb);
            foreach (var t in go.m_Transform.m_Children.ToArray()) CollectAll(t.m_GameObject, into);
        }

        static void Disable(MonoBehaviour b, bool stopCoroutines)
        {
            if (stopCoroutines) Coroutines.Stop(b, c => true);
            if (!b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.m_GameObject == null || b.m_GameObject.m_IsAsset || s_Building > 0) return;
            if (b.enabled) { if (mb.m_Awoken && b.m_GameObject.activeInHierarchy) WakeOne(mb); }
            else Disable(mb, false);
        }

        // ---------------- frame phases ----------------
        internal static void RunStarts()
        {
            for (int guard = 0; s_StartQueue.Count > 0 && guard < 1000; guard++)
            {
                var batch = s_StartQueue.OrderBy(ExecutionOrder).ToList();
                s_StartQueue.Clear();
                foreach (var b in batch)
                {
                    b.m_StartQueued = false;
                    if (b.m_Destroyed || b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    if (Send(b, "Start") is IEnumerator e && b.isActiveAndEnabled) b.StartCoroutine(e);
                }
            }
        }

        /// <summary>A frame message to each started, enabled behaviour; one destroyed earlier in this frame gets no more.</summary>
        internal static void RunMessage(string message)
        {
            foreach (var b in s_Live.OrderBy(ExecutionOrder).ToArray())
                if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled && !Dying(b)) Send(b, message);
        }

        static bool Dying(MonoBehaviour b)
        {
            if (s_DestroyQueue.Count == 0) return false;
            if (s_DestroyQueue.Contains(b)) return true;
            for (var t = b.transform; t != null; t = t.parent)
                if (s_DestroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        internal static void Broadcast(string message)
        {
            foreach (var b in s_Live.ToArray())
                if (!b.m_Destroyed && b.isActiveAndEnabled) Send(b, message);
        }

        /// <summary>A message with one argument (OnApplicationPause(bool)) to every live behaviour that has it.</summary>
        internal static void Broadcast(string message, object arg)
        {
            foreach (var b in s_Live.ToArray())
                if (!b.m_Destroyed && b.isActiveAndEnabled) Send(b, message, arg);
        }

        // ---------------- messages ----------------
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static object Send(MonoBehaviour b, string message)
        {
            var m = FindMessage(b.GetType(), message, 0);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); return null; }
        }

        /// <summary>A message with one argument (OnTriggerEnter2D(Collider2D), ...).</summary>
        internal static void Send(MonoBehaviour b, string message, object arg)
        {
            var m = FindMessage(b.GetType(), message, 1);
            if (m == null) return;
            try { m.Invoke(b, new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); }
        }

        static MethodInfo FindMessage(Type type, string name, int parameters)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(AllInstance).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_Methods[(type, name)] = m;
            return m;
        }

        // ---------------- destruction ----------------
        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) { s_TimedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); return; }
            if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        internal static void QueueTimedDestroys()
        {
            foreach (var kv in s_TimedDestroy.ToArray())
                if (kv.Value <= Time.time) { s_TimedDestroy.Remove(kv); QueueDestroy(kv.Key, 0f); }
        }

        internal static void ProcessDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var list = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in list) if (!o.m_Destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var behaviours = new List<MonoBehaviour>();
                CollectAll(go, behaviours);
                foreach (var b in behaviours) Disable(b, true);
                foreach (var b in behaviours) if (b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                MarkDestroyed(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    Disable(b, true);
                    if (b.m_Awoken) Send(b, "OnDestroy");
                    s_Live.Remove(b);
                }
                c.m_GameObject?.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var t in go.m_Transform.m_Children.ToArray()) MarkDestroyed(t.m_GameObject);
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour b) s_Live.Remove(b);
            }
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        // ---------------- Instantiate ----------------
        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot == null) return CloneAsset(original);

            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            s_Building++;
            try
            {
                root = CloneTree(srcRoot, map);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component sc && !(sc is Transform)) CopySerialized(sc, kv.Value, map);
                root.name = srcRoot.name + "(Clone)";
                if (parent != null) root.m_Transform.SetParent(parent, false);
                if (worldStays) { root.m_Transform.position = srcRoot.m_Transform.position; root.m_Transform.rotation = srcRoot.m_Transform.rotation; }
            }
            finally { s_Building--; }
            if (root.activeInHierarchy) OnBecameActive(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, Object> map)
        {
            var go = src.m_Transform is RectTransform ? new GameObject(src.name, false, true) : new GameObject(src.name, false);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            CopyAllFields(src.m_Transform, go.m_Transform, typeof(RectTransform));
            go.m_Transform.m_LocalPosition = src.m_Transform.m_LocalPosition;
            go.m_Transform.m_LocalRotation = src.m_Transform.m_LocalRotation;
            go.m_Transform.m_LocalScale = src.m_Transform.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                if (c is Behaviour sb) ((Behaviour)nc).enabled = sb.enabled;
                map[c] = nc;
            }
            foreach (var ct in src.m_Transform.m_Children)
            {
                if (ct.m_Destroyed) continue;
                var child = CloneTree(ct.m_GameObject, map);
                child.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(child.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)CreateBlank(original.GetType());
            // For an asset this stub copies every instance field, serialized or not, cloning
            // arrays one level but sharing nested objects and lists; Unity copies only serialized
            // fields and deep-copies serializable classes.
            for (var t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(AllInstance)) f.SetValue(copy, f.GetValue(original) is Array data ? data.Clone() : f.GetValue(original));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyAllFields(object src, object dst, Type declaring)
        {
            if (src.GetType() != declaring || dst.GetType() != declaring) return;
            foreach (var f in declaring.GetFields(AllInstance)) f.SetValue(dst, f.GetValue(src));
        }

        /// <summary>Copies the fields Unity would serialize, from <paramref name="src"/> to <paramref name="dst"/>, remapping references into the copy.</summary>
        internal static void CopySerialized(object src, object dst, Dictionary<object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(AllInstance))
                    if (IsSerializedField(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        internal static bool IsEngineType(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || IsEngineType(f.DeclaringType))) return false;
            return IsSerializableType(f.FieldType);
        }

        static readonly Dictionary<Type, bool> s_SerializableCache = new Dictionary<Type, bool>();
        internal static bool IsSerializableType(Type t)
        {
            if (s_SerializableCache.TryGetValue(t, out var r)) return r;
            s_SerializableCache[t] = false; // guards recursion
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) r = true;
            else if (typeof(Object).IsAssignableFrom(t)) r = true;
            else if (t.IsArray) r = t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) r = IsElementType(t.GetGenericArguments()[0]);
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsGenericTypeDefinition) r = false;
            else if (t.Namespace != null && t.Namespace.StartsWith("System")) r = false;
            else if (t.IsValueType) r = IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
            else r = t.IsDefined(typeof(SerializableAttribute), false);
            s_SerializableCache[t] = r;
            return r;
        }

        static bool IsElementType(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);

        static object CopyValue(object v, Dictionary<object, Object> map, int depth)
        {
            // A null field of a serializable class stays null in the copy here, whereas Unity's
            // serializer gives the clone a new default instance.
            if (v == null) return null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (depth >= 10 || !IsSerializableType(t)) return t.IsValueType ? v : null;
            if (t.IsValueType && IsEngineType(t)) return v;
            object copy = t.IsValueType ? Activator.CreateInstance(t) : CreateBlank(t);
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(AllInstance))
                    if (IsSerializedField(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }

        /// <summary>A new instance through its parameterless constructor, or a zeroed one when it has none.</summary>
        internal static object CreateBlank(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
