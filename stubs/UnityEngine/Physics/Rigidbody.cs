// Stand-in for Unity's Rigidbody: keeps its settings; forces change the velocity at the next fixed step, and the host's
// fixed step (Physics.Simulate) moves the body by its velocities, with gravity when useGravity. No contact solving.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public partial class Rigidbody : Component
    {
        [NonSerialized] Vector3 m_Velocity, m_AngularVelocity, m_Force, m_Torque, m_VelocityChange, m_AngularChange;
        [NonSerialized] Vector3? m_MovePosition;
        [NonSerialized] Quaternion? m_MoveRotation;
        [NonSerialized] bool m_Sleeping;
        Vector3? m_CenterOfMass, m_InertiaTensor;
        float m_Mass = 1f;

        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public int solverIterations { get; set; } = Physics.defaultSolverIterations;
        public int solverVelocityIterations { get; set; } = Physics.defaultSolverVelocityIterations;

        public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; m_Sleeping = false; } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; m_Sleeping = false; } }

        /// <summary>
        /// When unset, this is the middle of the bounds that Physics.BoundsOf gives, in local
        /// space, or zero if there are none; Unity computes it from the attached colliders' shapes.
        /// </summary>
        public Vector3 centerOfMass { get => m_CenterOfMass ?? AutoCenter(); set => m_CenterOfMass = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 inertiaTensor { get => m_InertiaTensor ?? AutoInertia(); set => m_InertiaTensor = value; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) { m_MovePosition = position; m_Sleeping = false; }
        public void MoveRotation(Quaternion rot) { m_MoveRotation = rot; m_Sleeping = false; }

        public void Sleep() { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }
        public void WakeUp() => m_Sleeping = false;
        public bool IsSleeping() => m_Sleeping;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * mass; break;
                case ForceMode.Impulse: m_VelocityChange += force / mass; break;
                case ForceMode.VelocityChange: m_VelocityChange += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_AngularChange += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_AngularChange += ApplyInverseInertia(torque); break;
                case ForceMode.VelocityChange: m_AngularChange += torque; break;
            }
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var center = worldCenterOfMass;
            var from = explosionPosition - Vector3.up * upwardsModifier;
            var d = center - from;
            float dist = (center - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForceAtPosition(d.normalized * explosionForce * scale, center, mode);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        Vector3 AutoCenter()
        {
            var b = Physics.BoundsOf(this);
            return b.HasValue ? transform.InverseTransformPoint(b.Value.center) : Vector3.zero;
        }
        Vector3 AutoInertia()
        {
            var b = Physics.BoundsOf(this);
            var s = b.HasValue ? b.Value.size : Vector3.one;
            // When unset, the tensor is that of a solid box: bounds of size (2,1,1) and mass 12
            // give (2,5,5), and no bounds means a unit box; Unity derives it from the collider
            // shapes.
            return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
        }
        Vector3 ApplyInverseInertia(Vector3 worldTorque)
        {
            // The tensor's axes are taken as the body's own axes, since this stub has no
            // inertiaTensorRotation, unlike Unity.
            var q = rotation;
            var local = Quaternion.Inverse(q) * worldTorque;
            var i = inertiaTensor;
            local = new Vector3(i.x > 0 ? local.x / i.x : 0, i.y > 0 ? local.y / i.y : 0, i.z > 0 ? local.z / i.z : 0);
            return q * local;
        }

        // One fixed step: forces into velocities, then velocities into the pose that Physics.Simulate applies.
        internal (Vector3 pos, Quaternion rot)? Step(float dt)
        {
            var pos = transform.position;
            var rot = transform.rotation;
            if (isKinematic)
            {
                m_Force = m_Torque = m_VelocityChange = m_AngularChange = Vector3.zero;
                if (m_MovePosition == null && m_MoveRotation == null) return null;
                var p = m_MovePosition ?? pos; var r = m_MoveRotation ?? rot;
                m_MovePosition = null; m_MoveRotation = null;
                return (p, r);
            }
            if (m_MovePosition.HasValue) { pos = m_MovePosition.Value; m_MovePosition = null; }
            if (m_MoveRotation.HasValue) { rot = m_MoveRotation.Value; m_MoveRotation = null; }
            // A body sleeps here only after Sleep(), never by itself; Unity also puts a body to
            // sleep when its energy falls below the sleep threshold.
            if (m_Sleeping) return (pos, rot);
            var v = m_Velocity + m_Force / mass * dt + m_VelocityChange;
            if (useGravity) v += Physics.gravity * dt;
            var w = m_AngularVelocity + ApplyInverseInertia(m_Torque) * dt + m_AngularChange;
            m_Force = m_Torque = m_VelocityChange = m_AngularChange = Vector3.zero;
            v *= 1f / (1f + drag * dt);
            w *= 1f / (1f + angularDrag * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotation) != 0)
            {
                var lw = Quaternion.Inverse(rot) * w;
                if ((c & RigidbodyConstraints.FreezeRotationX) != 0) lw.x = 0;
                if ((c & RigidbodyConstraints.FreezeRotationY) != 0) lw.y = 0;
                if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) lw.z = 0;
                w = rot * lw;
            }
            m_Velocity = v; m_AngularVelocity = w;
            pos += v * dt;
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) rot = Quaternion.AngleAxis(angle, w.normalized) * rot;
            return (pos, rot);
        }
    }
}
