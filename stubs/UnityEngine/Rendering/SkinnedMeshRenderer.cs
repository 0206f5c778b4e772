// Stand-in for Unity's SkinnedMeshRenderer: the renderer of a skinned model; holds materials, draws nothing.
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
    }
}
