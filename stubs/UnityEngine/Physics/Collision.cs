// Stand-in for Unity's Collision: what OnCollision* receives; the run builds it (the physics engine's part) and sends it with SendMessage.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collision
    {
        readonly ContactPoint[] m_Contacts;

        public Collision(Collider collider, Vector3 relativeVelocity = default, Vector3 impulse = default, params ContactPoint[] contacts)
        {
            this.collider = collider; this.relativeVelocity = relativeVelocity; this.impulse = impulse;
            m_Contacts = contacts ?? new ContactPoint[0];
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
