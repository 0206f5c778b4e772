using UnityEngine.SceneManagement;

namespace Torviza.Utilities
{
    public static class SceneHelper
    {
        /// <summary>
        /// The build index of the scene with this name, or -1 when it is not in the build list.
        /// </summary>
        public static int BuildIndexFromName(string sceneName)
        {
            for (int sceneIndex = 0, countScenesInBuild = SceneManager.sceneCountInBuildSettings; sceneIndex < countScenesInBuild; sceneIndex++)
            {
                var scenePath = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
                if (System.IO.Path.GetFileNameWithoutExtension(scenePath) == sceneName)
                {
                    return sceneIndex;
                }
            }
            return -1;
        }
    }
}
