// Stand-in for Unity's Collision: what OnCollision* receives; the run builds it (the physics engine's part) and sends it with SendMessage.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collision
    {
        readonly ContactPoint[] m_Contacts;

        // The full form: the other collider, the velocities and the contacts.
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 impulse, params ContactPoint[] contacts)
        {
            this.collider = collider; this.relativeVelocity = relativeVelocity; this.impulse = impulse;
            m_Contacts = contacts ?? new ContactPoint[0];
        }

        // thisCollider touched otherCollider: one contact on the other's surface; the relative velocity defaults to
        // the other body's velocity less this one's.
        public Collision(Collider thisCollider, Collider otherCollider, Vector3? relativeVelocity = null, Vector3 impulse = default)
            : this(otherCollider, relativeVelocity ?? Velocity(otherCollider) - Velocity(thisCollider), impulse, Contact(thisCollider, otherCollider))
        { }

        // The other collider touched at the given points; the relative velocity defaults to the other body's velocity.
        public Collision(Collider collider, Vector3[] points = null, Vector3? relativeVelocity = null, Vector3 impulse = default)
            : this(collider, relativeVelocity ?? Velocity(collider), impulse, Contacts(collider, points))
        { }

        static Vector3 Velocity(Collider c) => c && c.attachedRigidbody ? c.attachedRigidbody.velocity : Vector3.zero;
        static ContactPoint Contact(Collider self, Collider other)
        {
            var from = self ? self.bounds.center : Vector3.zero;
            var p = other ? other.ClosestPoint(from) : from;
            return new ContactPoint(p, (from - p).normalized, self, other);
        }
        static ContactPoint[] Contacts(Collider other, Vector3[] points)
        {
            var list = new ContactPoint[points?.Length ?? 0];
            for (int i = 0; i < list.Length; i++)
                list[i] = new ContactPoint(points[i], other ? (points[i] - other.bounds.center).normalized : Vector3.up, null, other);
            return list;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
        public Rigidbody body => rigidbody;
        public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider ? collider.gameObject : null;
        public Transform transform => rigidbody ? rigidbody.transform : collider ? collider.transform : null;
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = System.Math.Min(contacts.Length, m_Contacts.Length);
            System.Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts) { contacts.Clear(); contacts.AddRange(m_Contacts); return m_Contacts.Length; }
    }
}
