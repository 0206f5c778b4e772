// Stand-in for Unity's Scene: a handle onto a scene the host loop has loaded.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.Record R => SceneManager.Get(m_Handle);

        public int handle => m_Handle;
        public string name => R?.name;
        public string path => R?.path;
        public int buildIndex => R?.buildIndex ?? -1;
        public bool isLoaded => R?.loaded ?? false;
        public bool IsValid() => R != null;
        /// <summary>
        /// A scene that is invalid or no longer loaded gives an empty result here, unlike Unity,
        /// which throws an ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Roots().ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Roots()); }
        IEnumerable<GameObject> Roots()
        {
            int h = m_Handle;
            return EngineHost.LiveGameObjects().Where(g => g.m_Scene == h && g.transform.m_Parent == null);
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }
}
