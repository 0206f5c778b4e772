// Stand-in for Unity's ModifiableContactPair: contacts that the run hands to Physics.ContactModifyEvent
// (EngineHost.ModifyContacts); the handlers' settings write through to the run's ModifiableContact objects.
namespace UnityEngine
{
    public sealed partial class ModifiableContact
    {
        public Vector3 point, normal, targetVelocity;
        /// <summary>
        /// Each contact starts at 0.6 friction and no bounce whatever the colliders' materials,
        /// while Unity fills these from the pair's combined materials.
        /// </summary>
        public float separation, dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness, maxImpulse = float.PositiveInfinity;
        public ModifiableContact(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
    }

    public partial struct ModifiableContactPair
    {
        readonly ModifiableContact[] m_Contacts;
        public ModifiableContactPair(Collider collider, Collider otherCollider, params ModifiableContact[] contacts)
        {
            this.collider = collider; this.otherCollider = otherCollider; m_Contacts = contacts ?? new ModifiableContact[0];
        }
        public Collider collider { get; }
        public Collider otherCollider { get; }
        public int colliderInstanceID => collider ? collider.GetInstanceID() : 0;
        public int otherColliderInstanceID => otherCollider ? otherCollider.GetInstanceID() : 0;
        public int bodyInstanceID => collider && collider.attachedRigidbody ? collider.attachedRigidbody.GetInstanceID() : 0;
        public int otherBodyInstanceID => otherCollider && otherCollider.attachedRigidbody ? otherCollider.attachedRigidbody.GetInstanceID() : 0;
        public int contactCount => m_Contacts.Length;
        public Vector3 GetPoint(int i) => m_Contacts[i].point;
        public void SetPoint(int i, Vector3 v) => m_Contacts[i].point = v;
        public Vector3 GetNormal(int i) => m_Contacts[i].normal;
        public void SetNormal(int i, Vector3 v) => m_Contacts[i].normal = v;
        public float GetSeparation(int i) => m_Contacts[i].separation;
        public void SetSeparation(int i, float v) => m_Contacts[i].separation = v;
        public Vector3 GetTargetVelocity(int i) => m_Contacts[i].targetVelocity;
        public void SetTargetVelocity(int i, Vector3 v) => m_Contacts[i].targetVelocity = v;
        public float GetDynamicFriction(int i) => m_Contacts[i].dynamicFriction;
        public void SetDynamicFriction(int i, float v) => m_Contacts[i].dynamicFriction = v;
        public float GetStaticFriction(int i) => m_Contacts[i].staticFriction;
        public void SetStaticFriction(int i, float v) => m_Contacts[i].staticFriction = v;
        public float GetBounciness(int i) => m_Contacts[i].bounciness;
        public void SetBounciness(int i, float v) => m_Contacts[i].bounciness = v;
        public float GetMaxImpulse(int i) => m_Contacts[i].maxImpulse;
        public void SetMaxImpulse(int i, float v) => m_Contacts[i].maxImpulse = v;
        public void IgnoreContact(int i) => m_Contacts[i].maxImpulse = 0f;
    }
}
