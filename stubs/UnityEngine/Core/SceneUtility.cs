// Stand-in for Unity's SceneUtility: scene paths from the build list that the host sets (Assets/Scenes/<name>.unity).
using System.IO;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneUtility
    {
        /// <summary>
        /// Every path is built as Assets/Scenes/&lt;name&gt;.unity, whereas Unity returns each
        /// scene's real path from the build settings.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.s_BuildScenes.Count ? "Assets/Scenes/" + SceneManager.s_BuildScenes[buildIndex] + ".unity" : "";
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            var name = Path.GetFileNameWithoutExtension(scenePath ?? "");
            for (int i = 0; i < SceneManager.s_BuildScenes.Count; i++)
                if (SceneManager.s_BuildScenes[i] == name && (scenePath == name || scenePath == GetScenePathByBuildIndex(i))) return i;
            return -1;
        }
    }
}
