// Stand-in for Unity's MeshCollider (the mesh side): holds its mesh; its world bounds are the mesh's bounds through the transform.
namespace UnityEngine
{
    public partial class MeshCollider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds => sharedMesh == null ? base.bounds : WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }
}
