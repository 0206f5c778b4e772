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
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var key = Key(path);
            return EngineHost.s_Resources.Where(p => key.Length == 0 || p.Key == key || p.Key.StartsWith(key + "/"))
                .Select(p => Match(p.Value, systemTypeInstance)).Where(a => a != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
