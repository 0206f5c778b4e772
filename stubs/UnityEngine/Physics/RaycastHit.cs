// Stand-in for Unity's RaycastHit: what a physics query found.
namespace UnityEngine
{
    public partial struct RaycastHit
    {
        Collider m_Collider;
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider; this.point = point; this.normal = normal; this.distance = distance;
            barycentricCoordinate = Vector3.zero; triangleIndex = -1;
        }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; }
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider ? m_Collider.GetInstanceID() : 0;
        public Rigidbody rigidbody => m_Collider ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody ? rigidbody.transform : m_Collider ? m_Collider.transform : null;
        /// <summary>
        /// This is always zero in this stub; Unity gives the UV at the hit point on a mesh
        /// collider.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
    }
}
