/*
 * Finds where the rear wheel touches the ground: each physics step it clears its contact list and
 * casts a fan of rays of length Radius from the wheel centre on the default layer mask, storing
 * each hit with a tangent direction. DirtBike reads the rigidbody, grab modifier, radius and
 * contacts to decide how to drive the wheel.
 */
using System.Collections.Generic;
using Torviza.Utilities.LayerHelper;
using SBM.Shared;
using UnityEngine;

namespace SBM.Objects.World5.DirtBike
{
    public class DirtBikeRearWheel : MonoBehaviour
    {
        [HideInInspector]
        public Rigidbody Rb;
        [HideInInspector]
        public GrabModifier grabMod;
        [SerializeField] private int raycastCount = 32;
        public float Radius = 1f;
        public List<DirtBikeWheelContact> WheelContacts = new List<DirtBikeWheelContact>();
        private RaycastHit wheelHit;

        /// <summary>
        /// Signed spin about world z, unlike the magnitude DirtBike uses.
        /// </summary>
        public float AngularSpeed => Rb.angularVelocity.z;
        public bool IsGrounded => WheelContacts.Count > 0;

        void Awake()
        {
            Rb = GetComponent<Rigidbody>();
            grabMod = GetComponent<GrabModifier>();
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < raycastCount; i++)
            {
                Vector3 dir = Quaternion.AngleAxis((float)i * (360f / raycastCount), Vector3.forward) * Vector3.up;
                Gizmos.DrawLine(transform.position, transform.position + (Radius * dir));
            }
            foreach (var contact in WheelContacts)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(contact.Point, 0.01f);
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(contact.Point, contact.Point + 0.05f * contact.TangentDir);
            }
        }

        private void FixedUpdate()
        {
            //Clear contacts
            WheelContacts.Clear();
            //Raycast
            for (int i = 0; i < raycastCount; i++)
            {
                // Rays are spread evenly around world z, independent of the wheel's own rotation:
                // with 32 rays the step is 11.25 degrees, and ray 8 turns up by 90 degrees to
                // point along -x.
                Vector3 dir = Quaternion.AngleAxis((float)i * (360f / raycastCount), Vector3.forward) * Vector3.up;
                if (Physics.Raycast(transform.position, dir, out wheelHit, Radius, (int)LayerHelper.DefaultMask))
                {
                    // The tangent is the ray turned back by 90 degrees, e.g. a ray pointing
                    // straight down gives a tangent along -x.
                    Vector3 tangentDir = Quaternion.AngleAxis(-90f, Vector3.forward) * dir;
                    WheelContacts.Add(new DirtBikeWheelContact()
                    {
                        Point = wheelHit.point,
                        TangentDir = tangentDir,
                        ContactedCollider = wheelHit.collider,
                    });
                }
            }
        }
    }
}
