// Stand-in for Unity's LoadSceneMode: replace the loaded scenes or add to them.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}
