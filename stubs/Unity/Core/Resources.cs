// Stand-in for UnityEngine.Resources and TextAsset: reads the Resources/ folder beside the program. Text files come back
// as TextAssets, a GameObject path is read as a view (JSON tree, see Views.cs), a texture or sprite with a .png file
// there is read from it (its size and pixels, a sprite over the whole texture), other art types come back as blank
// placeholders, and a missing text or view path gives null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache() => s_Cache.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            var type = systemTypeInstance ?? typeof(Object);
            if (s_Cache.TryGetValue((path, type), out var cached) && cached != null) return cached;
            var result = LoadUncached(path, type);
            if (result != null) s_Cache[(path, type)] = result;
            return result;
        }

        static Object LoadUncached(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                var file = FindTextFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
                return Load(path, typeof(GameObject));
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file)) return null;
                var go = (GameObject)(type == typeof(GameObject) ? Views.Load(path, file) : Load(path, typeof(GameObject)));
                return type == typeof(GameObject) ? go : go?.GetComponent(type);
            }
            var png = Path.Combine(Root, path + ".png");
            if ((type == typeof(Texture2D) || type == typeof(Sprite)) && File.Exists(png))
            {
                var texture = new Texture2D(1, 1);
                texture.LoadImage(File.ReadAllBytes(png), false);
                texture.name = Path.GetFileName(path);
                if (type == typeof(Texture2D)) return texture;
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = texture.name;
                return sprite;
            }
            // Other art (Font, AudioClip, Material, ...): nothing to draw headless, so a blank placeholder.
            var art = (Object)Engine.CreateBlank(type);
            art.name = Path.GetFileName(path);
            return art;
        }

        static string FindTextFile(string path)
        {
            foreach (var ext in TextExtensions)
            {
                var f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        /// <summary>Unity's built-in resources (the Arial font): a blank placeholder of the type asked for.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var key = ("builtin:" + path, typeof(T));
            if (!s_Cache.TryGetValue(key, out var o)) { o = (T)Engine.CreateBlank(typeof(T)); o.name = Path.GetFileNameWithoutExtension(path); s_Cache[key] = o; }
            return (T)o;
        }

        /// <summary>Nothing is held that could be freed; completes at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
