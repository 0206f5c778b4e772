// Stand-in for Unity's MeshFilter: holds the mesh; `mesh` gives this filter its own copy, as Unity does.
namespace UnityEngine
{
    public sealed partial class MeshFilter : Component
    {
        private Mesh ownMesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (ownMesh == null || sharedMesh != ownMesh)
                {
                    ownMesh = sharedMesh == null ? new Mesh() : Object.Instantiate(sharedMesh);
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
            set => sharedMesh = ownMesh = value;
        }
    }
}
