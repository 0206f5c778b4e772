// Stand-in for Unity's MeshCollider: tested by the bounds of its mesh.
namespace UnityEngine
{

    public partial class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }
}
