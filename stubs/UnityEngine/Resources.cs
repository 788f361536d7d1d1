// Stand-in for the Unity engine's Resources, assets and asynchronous operations. Assets are files
// under Resources.Root (Assets/Resources beside the program, or the UNITY_RESOURCES environment
// variable): *.prefab is a view in the stand-in's plain text form (see Prefab), *.png a blank
// sprite placeholder, *.mat a material placeholder, any other file a TextAsset. A missing asset
// gives null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        /// <summary>Completes on the next frame, after running the work the operation stands for.</summary>
        internal AsyncOperation Schedule(Action work = null)
        {
            Engine.frameActions.Add(() =>
            {
                work?.Invoke();
                Complete();
            });
            return this;
        }

        internal void Complete()
        {
            isDone = true;
            m_Completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string root;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The Resources folder; by default Assets/Resources beside the program.</summary>
        public static string Root
        {
            get
            {
                return root ?? (root = Environment.GetEnvironmentVariable("UNITY_RESOURCES")
                                       ?? Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"));
            }
            set
            {
                root = value;
                cache.Clear();
            }
        }

        static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }

        static bool Fits(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab") return type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type) || type.IsInterface;
            if (ext == ".png") return type.IsAssignableFrom(typeof(Sprite));
            if (ext == ".mat") return type.IsAssignableFrom(typeof(Material));
            return type.IsAssignableFrom(typeof(TextAsset));
        }

        static IEnumerable<string> Candidates(string path)
        {
            path = Normalize(path);
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            var name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        static Object LoadFile(string file, Type type)
        {
            var key = file + "|" + (typeof(Component).IsAssignableFrom(type) || type.IsInterface ? "GameObject" : type.Name);
            if (!cache.TryGetValue(key, out var asset))
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                var name = Path.GetFileNameWithoutExtension(file);
                if (ext == ".prefab") asset = Prefab.LoadAsset(File.ReadAllText(file), name);
                else if (ext == ".mat") asset = new Material();
                else if (ext == ".png") asset = new Sprite();
                else asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = name;
                cache[key] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = Candidates(path).FirstOrDefault(f => Fits(f, systemTypeInstance));
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            request.Schedule(() => request.m_Asset = Load(path, type));
            return request;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Root, Normalize(path));
            var files = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList()
                : Candidates(path).ToList();
            return files.Where(f => Fits(f, type)).Select(f => LoadFile(f, type)).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// This stub frees nothing and leaves Resources' cache as it is, so a later Load returns
        /// the same object again, whereas Unity unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation().Schedule(); }
    }
}
