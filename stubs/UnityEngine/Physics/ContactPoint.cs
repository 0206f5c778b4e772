// Stand-in for Unity's ContactPoint: one contact of a Collision, constructible by the run that plays the physics engine.
namespace UnityEngine
{
    public partial struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation = 0f, Vector3 impulse = default)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider; this.separation = separation; this.impulse = impulse;
        }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Vector3 impulse { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
        public float separation { get; }
    }
}
