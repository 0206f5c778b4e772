// Stand-in for Unity's CombineInstance: a mesh part to combine (only declared by the callers).
namespace UnityEngine
{
    public partial struct CombineInstance
    {
    }
}
