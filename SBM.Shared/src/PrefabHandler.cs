using UnityEngine;

namespace SBM.Shared
{
    /// <summary>
    /// Gives a new instance of a prefab, named by its Resources path or handed in directly.
    /// </summary>
    public static class PrefabHandler
    {
        public static GameObject GetPrefab(string path) => GetPrefab(Load(path));

        public static GameObject GetPrefab(string path, Vector3 position, Quaternion rotation) =>
            Object.Instantiate(Load(path), position, rotation);

        public static GameObject GetPrefab(GameObject prefab)
        {
            var instance = Object.Instantiate(prefab);
            instance.name = prefab.name;
            return instance;
        }

        private static GameObject Load(string path)
        {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null) throw new System.ArgumentException($"PrefabHandler: no prefab at Resources path \"{path}\"");
            return prefab;
        }
    }
}
