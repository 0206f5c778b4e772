// Stand-in for Unity's SkinnedMeshRenderer: its mesh, and a bake that copies it as it stands (no bones are simulated).
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer
    {
        public Mesh sharedMesh { get; set; }

        public void BakeMesh(Mesh mesh)
        {
            mesh.vertices = sharedMesh != null ? sharedMesh.vertices : new Vector3[0];
        }
    }
}
