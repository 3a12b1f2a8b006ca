// Replacement for UnityEngine.JsonUtility on Newtonsoft.Json with Unity's field rules: public fields and
// [SerializeField] private fields of serializable types, no properties, [NonSerialized] skipped; lists are replaced on
// overwrite; ISerializationCallbackReceiver is called around (de)serialization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Serializes with Newtonsoft.Json through a resolver that takes public or SerializeField
    /// instance fields along the base-type chain. It skips readonly, NonSerialized and
    /// UnityEngine.Object-typed fields, and runs the serialization callback interface around each
    /// object.
    /// </summary>
    public static class JsonUtility
    {
        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                            && !typeof(Object).IsAssignableFrom(f.FieldType) && Engine.IsSerializableType(f.FieldType))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                var receiver = objectType.GetInterfaces().FirstOrDefault(i => i.FullName == "UnityEngine.ISerializationCallbackReceiver");
                if (receiver != null)
                {
                    var before = receiver.GetMethod("OnBeforeSerialize");
                    var after = receiver.GetMethod("OnAfterDeserialize");
                    c.OnSerializingCallbacks.Add((o, ctx) => before.Invoke(o, null));
                    c.OnDeserializedCallbacks.Add((o, ctx) => after.Invoke(o, null));
                }
                return c;
            }
        }

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // A top-level array is written out as a JSON array here, unlike Unity, which gives
            // "{}" for it.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A top-level JSON array is read into the requested array type here, unlike Unity,
            // which throws because the JSON does not represent an object.
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }
    }
}
