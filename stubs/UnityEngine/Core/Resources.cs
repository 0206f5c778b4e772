// Stand-in for Unity's Resources: loads the assets that the host registered (EngineHost.RegisterResource).
using System;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static Object Match(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
        static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) =>
            EngineHost.s_Resources.TryGetValue(Key(path), out var a) ? Match(a, systemTypeInstance) : null;
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var key = Key(path);
            return EngineHost.s_Resources.Where(p => key.Length == 0 || p.Key == key || p.Key.StartsWith(key + "/"))
                .Select(p => Match(p.Value, systemTypeInstance)).Where(a => a != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        /// <summary>
        /// Unloads nothing and returns an operation that is already complete, unlike Unity, which
        /// frees unused assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
