/*
 * Represents one piece of a player body that can be grabbed, kicked and impaled. It caches its
 * sibling components and exposes their physics state. Kick and impale calls from the interfaces go
 * straight to the public events. Grab and release calls keep a list of the players holding the
 * part. Contact impulses are summed each physics step into a force total that FixedUpdate clears.
 * CacheComponents must run before the list or the physics properties are used, because it creates
 * the list and finds the components.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torviza.Networking.Physics.Objects;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using SBM.Shared.Utilities.Fire;
using UnityEngine;

namespace SBM.Shared
{
    public class BodyPart : MonoBehaviour, IGrabbable, IKickable, IImpaleable
    {
        public event OnKicked OnKicked;
        public event OnImpaled OnImpaled;
        
        [SerializeField] private BodyPartType partType;
        [SerializeField] private bool isCritical;
        [SerializeField] private List<Player> grabbedByPlayers;
        
        private Vector3 forceCounter;
        public BodyPartType PartType => partType;
        public bool IsCritical => isCritical;
        
        public PlayerBody Body { get; private set; }
        public Collider Collider { get; private set; }
        public Rigidbody Rigidbody { get; private set; }
        public NObject NObject { get; private set; }
        public BurnableCollider BurnableCollider { get; private set; }
        
        public ReadOnlyCollection<Player> GrabbedByPlayers => grabbedByPlayers.AsReadOnly();
        
        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        public Vector3 Velocity => Rigidbody.velocity;
        public float Speed => Velocity.magnitude;
        public float Force => forceCounter.magnitude;


        /// <summary>
        /// Unity calls FixedUpdate before the physics step and OnCollisionStay after it, so the
        /// total only holds contacts from the latest step.
        /// </summary>
        private void FixedUpdate()
        {
            forceCounter = Vector3.zero;
        }
        
        /// <summary>
        /// Example: two contacts of 0.1 each with a 0.02 step add 5 + 5, so Force reads 10.
        /// </summary>
        private void OnCollisionStay(Collision collision)
        {
            //Weird thing about collision.impulse, it is actually Force * Time, so we need to divide by time to get force magnitude
            forceCounter += collision.impulse / Time.fixedDeltaTime;
        }

        void IImpaleable.OnImpalement(Impaler impaler, Vector3 point, Vector3 dir) => OnImpaled?.Invoke(impaler, point, dir);
        void IKickable.OnKicked(GameObject kicker, Vector3 point, Vector3 direction, Vector3 normal, float strength) => OnKicked?.Invoke(kicker, point, direction, normal, strength);

        void IGrabbable.OnGrabbed(GameObject grabbedBy)
        {
            var player = grabbedBy.GetComponent<Player>();
            grabbedByPlayers.AddDistinct(player);
        }
        
        void IGrabbable.OnGrabReleased(GameObject releasedBy)
        {
            var player = releasedBy.GetComponent<Player>();
            grabbedByPlayers.Remove(player);
        }
        
        public void CacheComponents()
        {
            // This replaces any serialized list, so players recorded before this call are dropped.
            grabbedByPlayers = new List<Player>();
            Body = GetComponentInParent<PlayerBody>();
            Collider = GetComponent<Collider>();
            BurnableCollider = GetComponent<BurnableCollider>();
            NObject = GetComponent<NObject>();
            // Without a Collider, Rigidbody stays unset and Velocity has nothing to read.
            if(Collider != null) Rigidbody = Collider.attachedRigidbody;
        }

        public void ClearGrabbedByPlayers()
        {
            grabbedByPlayers.Clear();
        }
    }
}
