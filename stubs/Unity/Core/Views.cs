// Stand-in engine part (not a Unity API): builds a prefab template from a view, src/Resources/<path>.json, which
// Resources.Load<GameObject> returns and Instantiate copies. A view node is
//   { "name": "X", "active": true, "rect": true, "tag": "T",
//     "localPosition"/"localScale"/"anchoredPosition"/"sizeDelta"/"anchorMin"/"anchorMax"/"pivot": {"x":..,"y":..},
//     "components": [ "TypeName" | { "type": "Namespace.TypeName", "enabled": true, "fields": { "field": value } } ],
//     "children": [ node, ... ] }
// A field value is plain JSON, {"ref": "child/path"} or {"ref": "child/path:TypeName"} for an object or component in the
// same tree ("" is the root), {"prefab": "Name"} for another view (Prefabs/Name), or {"asset": "path"} for Resources.Load.
// A UnityEvent field takes its saved calls: [{"target": "child/path" | "scene": "Root/path", "component": "TypeName",
// "method": "Name", "arg": bool | int | float | string | {"ref": ..}}] (no component: the GameObject itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Views
    {
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Load(string path, string file)
        {
            var node = JObject.Parse(File.ReadAllText(file));
            var fields = new List<Action>();
            var root = Build(node, null, fields, null);
            if (root.name.Length == 0) root.name = Path.GetFileName(path);
            foreach (var set in fields) set();
            return root;
        }

        static GameObject Build(JObject node, GameObject parent, List<Action> fields, GameObject root)
        {
            bool rect = (bool?)node["rect"] ?? false;
            var go = rect ? new GameObject((string)node["name"] ?? "", true, true) : new GameObject((string)node["name"] ?? "", true);
            root = root ?? go;
            go.m_ActiveSelf = (bool?)node["active"] ?? true;
            if (node["tag"] != null) go.tag = (string)node["tag"];
            if (parent != null) { go.m_Transform.m_Parent = parent.m_Transform; parent.m_Transform.m_Children.Add(go.m_Transform); }
            var t = go.m_Transform;
            if (node["localScale"] != null) t.m_LocalScale = node["localScale"].ToObject<Vector3>();
            if (t is RectTransform rt)
            {
                if (node["anchorMin"] != null) rt.anchorMin = node["anchorMin"].ToObject<Vector2>();
                if (node["anchorMax"] != null) rt.anchorMax = node["anchorMax"].ToObject<Vector2>();
                if (node["pivot"] != null) rt.pivot = node["pivot"].ToObject<Vector2>();
                if (node["sizeDelta"] != null) rt.sizeDelta = node["sizeDelta"].ToObject<Vector2>();
                if (node["anchoredPosition"] != null) rt.anchoredPosition = node["anchoredPosition"].ToObject<Vector2>();
            }
            // Set once the rect is known: a RectTransform keeps its position as the anchored position.
            if (node["localPosition"] != null) t.localPosition = node["localPosition"].ToObject<Vector3>();
            var listed = new List<Component>();
            if (node["components"] is JArray comps)
                foreach (var entry in comps)
                {
                    var typeName = entry.Type == JTokenType.String ? (string)entry : (string)entry["type"];
                    var type = FindType(typeName);
                    // An unknown component type stops the whole load with an exception, whereas
                    // Unity still loads such a prefab, keeping a missing-script entry and logging
                    // a warning.
                    if (type == null) throw new InvalidDataException("View component type not found: " + typeName);
                    // One that a RequireComponent of an earlier entry put there is this entry, as in a saved prefab.
                    var c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType() == type && !listed.Contains(x)) ?? go.AddComponent(type);
                    listed.Add(c);
                    if (entry is JObject e)
                    {
                        if (e["enabled"] != null && c is Behaviour b) b.enabled = (bool)e["enabled"];
                        if (e["fields"] is JObject fo)
                            foreach (var p in fo.Properties())
                            {
                                var prop = p; var r = root;
                                fields.Add(() => SetMember(c, prop.Name, prop.Value, r));
                            }
                    }
                }
            if (node["children"] is JArray children)
                foreach (JObject child in children) Build(child, go, fields, root);
            return go;
        }

        static void SetMember(object target, string name, JToken value, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                // Any instance field, public or private, and any writable property, searched up
                // the base-type chain, takes the saved value. Unity's serializer fills only
                // serialized fields (public or [SerializeField], not [NonSerialized]) and never
                // calls property setters.
                var f = t.GetField(name, AllInstance);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                var p = t.GetProperty(name, AllInstance);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            // A saved name that matches no member throws, whereas Unity silently drops saved data
            // for fields a script no longer has.
            throw new InvalidDataException("View field not found: " + target.GetType().Name + "." + name);
        }

        static object Convert(JToken value, Type type, GameObject root)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value is JObject o)
            {
                if (o["ref"] != null) return Ref((string)o["ref"], type, root);
                if (o["prefab"] != null)
                {
                    var go = Resources.Load<GameObject>("Prefabs/" + (string)o["prefab"]);
                    if (go == null) throw new InvalidDataException("View prefab not found: " + (string)o["prefab"]);
                    return type == typeof(GameObject) || type == typeof(Object) ? go : (object)go.GetComponent(type);
                }
                if (o["asset"] != null) return Resources.Load((string)o["asset"], type);
                if (!type.IsPrimitive && type != typeof(string) && !Engine.IsEngineType(type) && Engine.IsSerializableType(type))
                {
                    var obj = Activator.CreateInstance(type, true);
                    foreach (var p in o.Properties()) SetMember(obj, p.Name, p.Value, root);
                    return obj;
                }
            }
            if (value is JArray calls && typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                var e = (Events.UnityEventBase)Activator.CreateInstance(type, true);
                foreach (JObject call in calls) e.m_PersistentCalls.Add(SavedCall(call, root));
                return e;
            }
            if (value is JArray a)
            {
                var elem = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (elem != null)
                {
                    var items = a.Select(x => Convert(x, elem, root)).ToList();
                    if (type.IsArray)
                    {
                        var arr = Array.CreateInstance(elem, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        return arr;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var i in items) list.Add(i);
                    return list;
                }
            }
            return value.ToObject(type, JsonUtility.Serializer);
        }

        /// <summary>A saved call: {"target": "path" | "scene": "Root/path", "component": "Type", "method": "Name", "arg": value}.</summary>
        static Events.PersistentCall SavedCall(JObject o, GameObject root)
        {
            var call = new Events.PersistentCall { m_Method = (string)o["method"], m_Component = (string)o["component"] };
            if (o["scene"] != null) call.m_ScenePath = (string)o["scene"];
            else call.m_Target = (Object)Ref((string)o["target"] ?? "", typeof(GameObject), root, call.m_Component);
            var arg = o["arg"];
            if (arg == null) return call;
            switch (arg.Type)
            {
                case JTokenType.Boolean: call.m_Argument = Events.PersistentCall.Argument.Bool; call.m_Bool = (bool)arg; break;
                case JTokenType.Integer: call.m_Argument = Events.PersistentCall.Argument.Int; call.m_Int = (int)arg; break;
                case JTokenType.Float: call.m_Argument = Events.PersistentCall.Argument.Float; call.m_Float = (float)arg; break;
                case JTokenType.String: call.m_Argument = Events.PersistentCall.Argument.String; call.m_String = (string)arg; break;
                default: call.m_Argument = Events.PersistentCall.Argument.Object; call.m_Object = (Object)Convert(arg, typeof(Object), root); break;
            }
            return call;
        }

        static object Ref(string spec, Type type, GameObject root, string typeName = null)
        {
            string path = spec;
            int colon = spec.LastIndexOf(':');
            if (colon >= 0) { path = spec.Substring(0, colon); typeName = spec.Substring(colon + 1); }
            var t = path.Length == 0 || path == "." ? root.m_Transform : root.m_Transform.Find(path);
            // A path or component that cannot be found throws here, whereas Unity loads a broken
            // saved reference as a missing (null) reference.
            if (t == null) throw new InvalidDataException("View ref not found: " + spec + " in " + root.name);
            var want = typeName != null ? FindType(typeName) : type;
            if (want == null) throw new InvalidDataException("View ref type not found: " + typeName);
            if (want == typeof(GameObject) || want == typeof(Object)) return t.m_GameObject;
            var c = t.m_GameObject.GetComponent(want);
            if (c == null) throw new InvalidDataException("View ref " + spec + " has no " + want.Name + " in " + root.name);
            return c;
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var t)) return t;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).ToList();
            t = all.FirstOrDefault(x => x.FullName == name)
                ?? all.Where(x => x.Name == name).OrderBy(x => typeof(Component).IsAssignableFrom(x) ? 0 : 1).FirstOrDefault();
            if (t != null) s_Types[name] = t;
            return t;
        }

        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }
    }
}
