// Stand-in for Unity's SkinnedMeshRenderer: local bounds reset (bounds come from the mesh here).
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer
    {
        public void ResetLocalBounds() { }
    }
}
