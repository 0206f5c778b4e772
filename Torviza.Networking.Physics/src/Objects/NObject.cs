/*
 * Makes a GameObject a networked physics object. It tracks related NObjects in three ways:
 * NObjects above and below it in the transform hierarchy, NObjects linked by ConfigurableJoints,
 * and NObjects whose colliders have entered its trigger volumes. From these links it builds an
 * authority chain of connected objects. GetState writes the local pose, velocities and, once
 * joints have changed, joint data into an NObjectState. PushState queues an incoming state, and
 * ApplyPushedStates applies the queued states in order of ancestor count. The static OnPrePhysics
 * and OnPostPhysics run over every registered object around the physics step, and Init must have
 * run on each object first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torviza.Networking.Debugging;
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Data;
using Torviza.Networking.Physics.Monitors;
using Torviza.Networking.Physics.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Torviza.Networking.Physics.Objects
{
    /// <summary>
    /// Each instance owns one pending state and a set of parent, child and joint lists, and it
    /// updates both ends of each link so that the lists of linked objects stay mutual.
    /// </summary>
    public class NObject : MonoBehaviour
    {
        /// <summary>
        /// Signature of the joint events raised by ApplyState, which pass the joint together with
        /// the value it had before and after the incoming state was written.
        /// </summary>
        public delegate void OnJointPropertyChangedViaNetwork<in T>(ConfigurableJoint joint, T previousValue, T newValue);

        public const int MaxCount = 65535;

        #region SERIALIZED MEMBERS

        /// <summary>
        /// Serialized identifier; changing it through the Id property raises OnIdModified.
        /// </summary>
        [SerializeField]
        private NObjectId id;

        [SerializeField]
        private bool syncState = true;

        [SerializeField]
        private bool syncParent = true;

        [SerializeField]
        private SyncAxes positionSync = SyncAxes.X | SyncAxes.Y | SyncAxes.Z;

        [SerializeField]
        private SyncAxes rotationSync = SyncAxes.X | SyncAxes.Y | SyncAxes.Z;

        [SerializeField]
        private SyncAxes velocitySync = SyncAxes.X | SyncAxes.Y | SyncAxes.Z;

        [SerializeField]
        private SyncAxes angularVelocitySync = SyncAxes.X | SyncAxes.Y | SyncAxes.Z;

        /// <summary>
        /// When true, GetState never marks its output as containing joint data, and ApplyState
        /// ignores any joint data it receives.
        /// </summary>
        [SerializeField]
        private bool disableJointSyncing = false;

        public bool DeauthorizeWhenMotionless = true;

        /// <summary>
        /// Suppresses the exception Init throws when a Rigidbody object has no trigger colliders to
        /// use as authority volumes.
        /// </summary>
        [SerializeField]
        private bool suppressNoAuthVolumeWarnings = false;

        #endregion

        #region FIELDS

        /// <summary>
        /// Set only by Init when a Rigidbody is found; the joint, collider and break-force members
        /// are created only on that path.
        /// </summary>
        private bool hasRigidbody;
        private Rigidbody rb;
        private ColliderMonitor colliders;
        /// <summary>
        /// Reused scratch value that describes a joint just before ApplyState destroys it, so
        /// OnNetworkDestroyedJoint still gets its instance id and connected body.
        /// </summary>
        private JointInfo info;

        /// <summary>
        /// Colliders reported by OnTriggerEnter and OnTriggerExit during the physics step.
        /// OnPostPhysics turns them into entries in authVolumeNObjects, and OnPrePhysics empties
        /// both lists.
        /// </summary>
        private List<Collider> authVolumeEnterers;
        private List<Collider> authVolumeExiters;
        /// <summary>
        /// NObjects currently overlapping this object's trigger volumes. OnPostPhysics keeps this
        /// list mutual by adding or removing on both objects at once.
        /// </summary>
        private NList authVolumeNObjects = new NList();

        [SerializeField]
        private bool drawJointSolverForces = false;

        [SerializeField]
        private bool debugStates = false;
        private string debugStr;

        /// <summary>
        /// Every active NObject above this one in the hierarchy, not only the direct parent; Init
        /// and RefreshParentsAndChildren fill it.
        /// </summary>
        [SerializeField]
        private List<NObject> parents;

        /// <summary>
        /// Every active NObject below this one in the hierarchy; each entry also lists this object
        /// in its own parents.
        /// </summary>
        [SerializeField]
        private List<NObject> children;

        /// <summary>
        /// NObjects whose Rigidbody is the connectedBody of one of this object's joints; the joined
        /// object lists this one in its jointParents.
        /// </summary>
        [SerializeField]
        private List<NObject> jointChildren;

        [SerializeField]
        private List<NObject> jointParents;

        /// <summary>
        /// Direct authority neighbours that GetAuthChainLink collects; each link is added on both
        /// objects.
        /// </summary>
        [SerializeField]
        private NList authChainLink = new NList();

        /// <summary>
        /// Cached transitive closure of authChainLink. GetAuthChain fills it, shares it with the
        /// other members of the chain, and OnPrePhysics clears it every step.
        /// </summary>
        [SerializeField]
        private NList authChain = new NList();

        /// <summary>
        /// Trigger colliders belonging to this object's own Rigidbody; these are the volumes drawn
        /// by DrawAuthVolumeGizmos.
        /// </summary>
        [SerializeField]
        private List<Collider> authVolumes;

        [SerializeField]
        private bool initialized;

        /// <summary>
        /// Single list reused by TransformGroup on every read.
        /// </summary>
        private NList transformGroup;
        private JointMonitor joints;
        /// <summary>
        /// Set by each joint-monitor callback and cleared by OnPhysicsReset, so joint data goes
        /// into GetState output from the first joint change until the next physics reset.
        /// </summary>
        private bool sendJointDataOverNetwork;
        /// <summary>
        /// True from OnPrePhysics to OnPostPhysics while some remote agent holds authority over
        /// this object and its joint break limits are lifted.
        /// </summary>
        private bool suspendJointBreaking;
        /// <summary>
        /// Original breakForce per joint instance id, saved before the limits are lifted and read
        /// back when they are restored.
        /// </summary>
        private Dictionary<int, float> jointBreakForces;
        private Dictionary<int, float> jointBreakTorques;
        /// <summary>
        /// World position recorded at OnEnable and at the end of each OnPostPhysics; HasMotion
        /// compares against it for objects without a Rigidbody.
        /// </summary>
        private Vector3 prevPosition;
        /// <summary>
        /// Holds only the most recent pushed state, because each PushState overwrites it through
        /// CopyFrom before ApplyPushedStates reads it.
        /// </summary>
        private NObjectState pendingState;

        /// <summary>
        /// Work queue shared by every instance for the traversal in GetAuthChain, which clears it
        /// before each use.
        /// </summary>
        private static NList stack = new NList();

        #endregion

        #region PROPERTIES

        public NObjectId Id
        {
            get => id;
            // Internal setter that notifies OnIdModified subscribers after storing the new id.
            internal set
            {
                id = value;

                OnIdModified?.Invoke();
            }
        }

        public bool SyncState => syncState;

        /// <summary>
        /// Looks up the Rigidbody lazily when the cached reference is null, so this can return a
        /// body even when hasRigidbody is still false.
        /// </summary>
        public Rigidbody Rigidbody
        {
            get
            {
                if (rb == null)
                {
                    TryGetComponent(out rb);
                }

                return rb;
            }
        }

        public bool HasRigidbody => hasRigidbody;

        /// <summary>
        /// Rebuilds the shared list as this object followed by all its descendants, which
        /// overwrites the previous contents, so callers must not keep it across reads.
        /// </summary>
        internal NList TransformGroup
        {
            get
            {
                transformGroup.Clear();
                transformGroup.Add(this);
                transformGroup.AddRange(children);

                return transformGroup;
            }
        }

        /// <summary>
        /// Picks the parent with the smallest children list. Every ancestor's list contains the
        /// descendants of any nearer ancestor plus that ancestor itself, so while the lists match
        /// the hierarchy this picks the closest NObject ancestor. On a tie the earlier entry wins.
        /// </summary>
        public NObject Parent
        {
            get
            {
                if (parents.Count == 0)
                {
                    return null;
                }

                NObject leastImportantParent = parents[0];

                for (int p = 0; p < parents.Count; p++)
                {
                    NObject parent = parents[p];

                    if (parent.children.Count < leastImportantParent.children.Count)
                    {
                        leastImportantParent = parent;
                    }
                }

                return leastImportantParent;
            }
        }

        internal bool Initialized => initialized;

        internal int ColliderCount => colliders?.Count ?? 0;

        /// <summary>
        /// Without a Rigidbody, any change of world position since the last post-physics pass
        /// counts as motion. With one, motion means the body is not asleep.
        /// </summary>
        internal bool HasMotion
        {
            get
            {
                if (!hasRigidbody)
                {
                    return prevPosition != transform.position;
                }

                return !rb.IsSleeping();
            }
        }

        public bool SyncParent
        {
            get => syncParent;
            set => syncParent = value;
        }

        public SyncAxes PositionSync
        {
            get => positionSync;
            set => positionSync = value;
        }

        public SyncAxes RotationSync
        {
            get => rotationSync;
            set => rotationSync = value;
        }

        public SyncAxes VelocitySync
        {
            get => velocitySync;
            set => velocitySync = value;
        }

        public SyncAxes AngularVelocitySync
        {
            get => angularVelocitySync;
            set => angularVelocitySync = value;
        }

        #endregion
        
        #region DELEGATES / EVENTS

        /// <summary>
        /// OnDisabled is static and fires for every instance, passing the object being disabled.
        /// </summary>
        internal event Action OnIdModified;
        internal static event Action<NObject> OnDisabled;

        public event Action<ConfigurableJoint> OnNetworkCreatedJoint;
        public event Action<JointInfo> OnNetworkDestroyedJoint;
        public event OnJointPropertyChangedViaNetwork<Vector3> OnNetworkModifiedJointAnchor;
        public event OnJointPropertyChangedViaNetwork<Vector3> OnNetworkModifiedJointConnectedAnchor;
        public event OnJointPropertyChangedViaNetwork<Rigidbody> OnNetworkModifiedJointConnectedBody;

        #endregion

        #region UNITY MESSAGES
        
        /// <summary>
        /// Editor debug drawing that shows each joint's current force in red and torque in blue
        /// from the centre of mass.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (drawJointSolverForces 
                && Application.isPlaying 
                && Rigidbody != null)
            {
                Vector3 com = Rigidbody.worldCenterOfMass;

                for (int j = 0; j < joints.Count; j++)
                {
                    ConfigurableJoint joint = joints[j];

                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(com, com + joint.currentForce * 0.01f);

                    Gizmos.color = Color.blue;
                    Gizmos.DrawLine(com, com + joint.currentTorque * 0.01f);
                }
            }
        }

        /// <summary>
        /// Draws every trigger collider in authVolumes with the given colour.
        /// </summary>
        internal void DrawAuthVolumeGizmos(Color color)
        {
            for (int a = 0; a < authVolumes.Count; a++)
            {
                ColliderGizmos.DrawWireCollider(authVolumes[a], color);
            }
        }

        /// <summary>
        /// Idempotent setup, run from Awake but also callable earlier by internal code. It builds
        /// the hierarchy lists, links them in both directions and, when a Rigidbody is present,
        /// creates the collider and joint monitors and subscribes to them.
        /// </summary>
        internal void Init()
        {
            if (initialized)
            {
                return;
            }

            // A second NObject on the same GameObject destroys itself immediately and stays
            // uninitialized, leaving the first component in charge.
            if (GetComponents<NObject>().Length > 1)
            {
                Debug.Log($"{GetType()}: WARNING! " +
                          $"Multiple {GetType()} components detected on GameObject: {name}");

                DestroyImmediate(this);
                return;
            }

            pendingState = new NObjectState();
            transformGroup = new NList();

            authVolumeEnterers = new List<Collider>(32);
            authVolumeExiters = new List<Collider>(32);
            parents = new List<NObject>();
            children = new List<NObject>();

            // GetComponentsInParent and GetComponentsInChildren both include this component, which
            // is why it is removed right afterwards.
            parents.AddRange(GetComponentsInParent<NObject>());
            children.AddRange(GetComponentsInChildren<NObject>());

            parents.Remove(this);
            children.Remove(this);

            // Adds the reverse links so that ancestors and descendants initialized earlier also
            // see this object.
            for (int p = 0; p < parents.Count; p++)
            {
                NObject parent = parents[p];
                if (!parent.children.Contains(this))
                {
                    parent.children.Add(this);
                }
            }

            for (int c = 0; c < children.Count; c++)
            {
                NObject child = children[c];
                if (!child.parents.Contains(this))
                {
                    child.parents.Add(this);
                }
            }

            rb = GetComponent<Rigidbody>();

            if (rb != null)
            {
                hasRigidbody = true;

                colliders = new ColliderMonitor(rb);
                colliders.OnModified += OnCollidersModified;
                colliders.OnIsTriggerModified += OnColliderIsTriggerModified;

                //Create a pool of colliders used to check authority on this NObject
                authVolumes = colliders
                    .Where(c => c.isTrigger)
                    .ToList();

                // Only a Rigidbody object with no trigger colliders throws here, so the joint
                // monitor below is never set up for it unless warnings are suppressed.
                if (authVolumes.Count == 0
                    && !suppressNoAuthVolumeWarnings)
                {
                    throw new Exception($"{GetType()} ({name} at {transform.position}) " +
                                        $"has no authority trigger volumes!");
                }

                joints = new JointMonitor(rb);

                jointBreakForces = new Dictionary<int, float>();
                jointBreakTorques = new Dictionary<int, float>();
                jointParents = new List<NObject>();
                jointChildren = new List<NObject>();

                // Links existing joints to their connected NObjects. If the connected body is not
                // yet registered, the lookup gives null and RegisterJointChild skips it.
                for (int j = 0; j < joints.Count; j++)
                {
                    ConfigurableJoint joint = joints[j];

                    if (joint.connectedBody != null)
                    {
                        NObject jointChild = NRegistry.LookUpByRigidbody(joint.connectedBody);
                        RegisterJointChild(jointChild);
                    }
                }

                // Subscribes only after the existing joints have been walked, so the initial
                // joints do not set sendJointDataOverNetwork.
                joints.OnAdded += OnJointAdded;
                joints.OnRemoved += OnJointRemoved;
                joints.OnJointAnchorModified += OnJointAnchorModified;
                joints.OnJointConnectedAnchorModified += OnJointConnectedAnchorModified;
                joints.OnJointConnectedBodyModified += OnJointConnectedBodyModified;
            }

            // Subscribed for the life of the object; OnDestroy unsubscribes.
            NetworkPhysics.OnReset += OnPhysicsReset;
            initialized = true;
        }

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Detaches this object from every hierarchy link and every authority chain or link list
        /// that names it. It then raises the static OnDisabled event.
        /// </summary>
        private void OnDisable()
        {
            UnlinkParentsAndChildren();

            authVolumeEnterers.Clear();
            authVolumeExiters.Clear();
            authVolumeNObjects.Clear();

            // Walks backwards so that entries can be removed safely during the loop, taking this
            // object out of every chain member's chain and link lists.
            for (int a = authChain.Count - 1; a >= 0; a--)
            {
                NObject o = authChain[a];
                o.authChain.Remove(this);
                o.authChainLink.Remove(this);
            }

            for (int c = authChainLink.Count - 1; c >= 0; c--)
            {
                NObject o = authChainLink[c];
                o.authChain.Remove(this);
                o.authChainLink.Remove(this);
            }

            authChain.Clear();
            authChainLink.Clear();

            OnDisabled?.Invoke(this);
        }

        /// <summary>
        /// Resets the motion baseline so a move made while disabled is not reported as motion, then
        /// relinks the hierarchy.
        /// </summary>
        private void OnEnable()
        {
            prevPosition = transform.position;
            RefreshParentsAndChildren();
        }

        /// <summary>
        /// Tears down the hierarchy and joint links on both sides, walking backwards so RemoveAt
        /// keeps the indices valid. It then drops any queued state and leaves the registry.
        /// </summary>
        private void OnDestroy()
        {
            for (int c = children.Count - 1; c >= 0; c--)
            {
                NObject child = children[c];
                child.parents.Remove(this);
                children.RemoveAt(c);
            }

            for (int p = parents.Count - 1; p >= 0; p--)
            {
                NObject parent = parents[p];
                parent.children.Remove(this);
                parents.RemoveAt(p);
            }

            for (int c = jointChildren.Count - 1; c >= 0; c--)
            {
                NObject child = jointChildren[c];
                child.jointParents.Remove(this);
                jointChildren.RemoveAt(c);
            }

            for (int p = jointParents.Count - 1; p >= 0; p--)
            {
                NObject parent = jointParents[p];
                parent.jointChildren.Remove(this);
                jointParents.RemoveAt(p);
            }

            // Without this, ApplyPushedStates could apply a state to a destroyed object.
            nObjectsWithPendingStates.Remove(this);
            NetworkPhysics.OnReset -= OnPhysicsReset;
            NRegistry.Deregister(this);
        }

        /// <summary>
        /// Removes this object from every linked list on the other side, then empties its own
        /// lists.
        /// </summary>
        private void UnlinkParentsAndChildren()
        {
            for (int p = 0; p < parents.Count; p++)
            {
                NObject parent = parents[p];
                parent.children.Remove(this);
            }

            parents.Clear();

            for (int c = 0; c < children.Count; c++)
            {
                NObject child = children[c];
                child.parents.Remove(this);
            }

            children.Clear();
        }

        /// <summary>
        /// Recomputes the hierarchy links from the current transforms, skipping inactive objects,
        /// and restores the links in both directions.
        /// </summary>
        private void RefreshParentsAndChildren()
        {
            UnlinkParentsAndChildren();

            parents.Clear();
            GetComponentsInParent(false, parents);
            parents.Remove(this);

            children.Clear();
            GetComponentsInChildren(false, children);
            children.Remove(this);

            for (int p = 0; p < parents.Count; p++)
            {
                NObject parent = parents[p];
                if (!parent.children.Contains(this))
                {
                    parent.children.Add(this);
                }
            }

            for (int c = 0; c < children.Count; c++)
            {
                NObject child = children[c];
                if (!child.parents.Contains(this))
                {
                    child.parents.Add(this);
                }
            }
        }

        /// <summary>
        /// Reparenting can change both the ancestors and the descendants, so the full set is
        /// rebuilt.
        /// </summary>
        private void OnTransformParentChanged()
        {
            RefreshParentsAndChildren();
        }

        /// <summary>
        /// Trigger callbacks only queue the collider; OnPostPhysics filters the queued colliders
        /// and maps them to NObjects after the step.
        /// </summary>
        private void OnTriggerEnter(Collider c)
        {
            authVolumeEnterers.Add(c);
        }

        private void OnTriggerExit(Collider c)
        {
            authVolumeExiters.Add(c);
        }

        #endregion

        #region CALLBACKS

        /// <summary>
        /// Forgets overlapping objects and stops sending joint data until a joint changes again.
        /// </summary>
        private void OnPhysicsReset()
        {
            authVolumeNObjects.Clear();
            sendJointDataOverNetwork = false;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Delegates to NRegistry, which receives this object together with the requested id.
        /// </summary>
        public void ReserveId(NObjectId i)
        {
            NRegistry.ReserveId(this, i);
        }

        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Adds a mutual link only when the other object is new to the list, on the same layer and
        /// active in the hierarchy. The recursive call returns at once on its second visit because
        /// the first link already exists.
        /// </summary>
        private void AddToChainLink(NObject n)
        {
            if (authChainLink.Contains(n)) return;
            if (n.gameObject.layer != gameObject.layer) return;
            if (!n.gameObject.activeInHierarchy) return;

            authChainLink.Add(n);
            n.AddToChainLink(this);
        }

        private void AddToChainLink(List<NObject> nObjects)
        {
            for (int i = 0; i < nObjects.Count; i++)
            {
                AddToChainLink(nObjects[i]);
            }
        }

        /// <summary>
        /// Collects this object's direct neighbours: hierarchy relatives, joint relatives (only for
        /// Rigidbody objects) and overlapping objects. Because links are mutual, neighbours added
        /// earlier by other objects are kept as well.
        /// </summary>
        private NList GetAuthChainLink()
        {
            AddToChainLink(children);
            AddToChainLink(parents);
            if (hasRigidbody)
            {
                AddToChainLink(jointChildren);
                AddToChainLink(jointParents);
            }

            for (int a = 0; a < authVolumeNObjects.Count; a++)
            {
                AddToChainLink(authVolumeNObjects[a]);
            }

            return authChainLink;
        }

        /// <summary>
        /// Breadth-first walk over GetAuthChainLink from this object, returning every object
        /// reachable through links; an inactive object gets an empty chain. The result is cached
        /// until OnPrePhysics clears it, and members with no chain yet receive a copy.
        /// </summary>
        internal NList GetAuthChain()
        {
            if (!gameObject.activeInHierarchy)
            {
                authChain.Clear();
                return authChain;
            }

            // A chain built earlier this step, by this object or copied in from another member, is
            // returned without walking again.
            if (authChain.Count > 0) return authChain;

            NList chain = authChain;
            chain.Clear();

            stack.Clear();
            stack.Add(this);

            do
            {
                // Taking the first entry makes the shared stack behave as a first-in, first-out
                // queue.
                NObject node = stack[0];
                stack.Remove(node);
                chain.Add(node);

                NList chainLink = node.GetAuthChainLink();
                for (int c = 0; c < chainLink.Count; c++)
                {
                    NObject neighbor = chainLink[c];

                    // Neighbours already in the chain are not queued again, which ends the walk
                    // once no new objects are reachable.
                    if (!chain.Contains(neighbor))
                    {
                        stack.Add(neighbor);
                    }
                }
            }
            while (stack.Count > 0);

            for (int c = 0; c < chain.Count; c++)
            {
                NObject link = chain[c];

                if (link == this) continue;

                //Store a copy of this auth chain to all NObjects caught up in it
                if (link.authChain.Count <= 0)
                {
                    link.authChain.Clear();
                    link.authChain.AddRange(authChain);
                }
            }

            return authChain;
        }

        /// <summary>
        /// Fills the given state from this object. The parent id is sent only when syncParent is
        /// on, and the pose is local to the current parent.
        /// </summary>
        internal void GetState(NObjectState state)
        {
            if (debugStates)
            {
                Debug.Log($"\t\tGetState [{id}]: {name}");
            }

            state.Reset();
            
            // Stays None when parent syncing is off or no NObject ancestor exists, and ApplyState
            // then detaches the receiving transform.
            state.ParentId = NObjectId.None;
            if (syncParent)
            {
                NObject parent = Parent;
                if (parent != null)
                {
                    state.ParentId = parent.id;
                }
            }

            Transform cachedTransform = transform;
            state.Position = cachedTransform.localPosition;
            state.Rotation = cachedTransform.localRotation;

            if (hasRigidbody)
            {
                state.Velocity = rb.velocity;
                state.AngularVelocity = rb.angularVelocity;

                // Joint data is written only while sendJointDataOverNetwork is set, and the joints
                // are written in monitor order so that ApplyState can match them by index.
                state.ContainsJointData = sendJointDataOverNetwork && !disableJointSyncing;
                if (state.ContainsJointData)
                {
                    for (int j = 0; j < joints.Count; j++)
                    {
                        JointData jointData = state.Joints.Add();
                        ConfigurableJoint joint = joints[j];
                        jointData.Anchor = joint.anchor;
                        jointData.ConnectedAnchor = joint.connectedAnchor;
                        // A connected body that is not registered as an NObject is sent as
                        // NObjectId.None.
                        NObject cb = joint.connectedBody != null ? NRegistry.LookUpByRigidbody(joint.connectedBody) : null;
                        jointData.ConnectedBodyId = cb != null ? cb.id : NObjectId.None;
                    }
                }
            }
        }

        /// <summary>
        /// Queues this object once in the static pending list; later pushes in the same interval
        /// only replace the state that will be applied.
        /// </summary>
        internal void PushState(NObjectState newState)
        {
            pendingState.CopyFrom(newState);
            if (!nObjectsWithPendingStates.Contains(this))
            {
                nObjectsWithPendingStates.Add(this);
            }
        }

        /// <summary>
        /// Writes an incoming state into the transform, Rigidbody and joints, limited to the axes
        /// enabled by each SyncAxes mask. It also builds one debug line that is logged at the end.
        /// </summary>
        private void ApplyState(NObjectState newState)
        {
            if (debugStates)
            {
                debugStr = $"NObjectId[{id}] ({name}): ApplyingState() -> ";
            }

            // With syncState off, nothing is applied, not even the parent.
            if (!syncState)
            {
                if (debugStates)
                {
                    debugStr += " syncState == FALSE, so not applying states!";
                    Debug.Log(debugStr);
                }

                return;
            }

            Transform cachedTransform = transform;

            if (syncParent)
            {
                // A None parent id detaches the transform and makes it a root object.
                if (newState.ParentId == NObjectId.None)
                {
                    cachedTransform.parent = null;

                    if (debugStates)
                    {
                        debugStr += " \t NewParent = NONE";
                    }
                }
                else
                {
                    NObject newParent = NRegistry.LookUpById(newState.ParentId);
                    cachedTransform.parent = newParent.transform;

                    if (debugStates)
                    {
                        debugStr = $"{debugStr} \t NewParent = {NRegistry.LookUpById(newState.ParentId)}";
                    }
                }
            }

            if (debugStates)
            {
                debugStr =
                    $"{debugStr} \t\t ContainsJointData = {newState.ContainsJointData} ({newState.Joints.Count})";
            }

            // Each masked-out axis keeps its local value. For example, with positionSync X|Z, an
            // incoming position (1,2,3) over a current one (0,5,0) gives (1,5,3).
            bool pX = (positionSync & SyncAxes.X) != 0;
            bool pY = (positionSync & SyncAxes.Y) != 0;
            bool pZ = (positionSync & SyncAxes.Z) != 0;
            cachedTransform.localPosition = new Vector3(
                pX ? newState.Position.x : cachedTransform.localPosition.x,
                pY ? newState.Position.y : cachedTransform.localPosition.y,
                pZ ? newState.Position.z : cachedTransform.localPosition.z);

            if (debugStates)
            {
                debugStr = $"{debugStr} \t\t Position = {newState.Position}";
            }

            bool rX = (rotationSync & SyncAxes.X) != 0;
            bool rY = (rotationSync & SyncAxes.Y) != 0;
            bool rZ = (rotationSync & SyncAxes.Z) != 0;
            // With all three axes synced, the quaternion is copied exactly, so no conversion to
            // Euler angles takes place.
            if (rX && rY && rZ)
            {
                cachedTransform.localRotation = newState.Rotation;
            }
            else
            {
                // Partial rotation sync mixes incoming and current Euler angles component by
                // component. For example, with only Y synced, an incoming Y of 90 replaces the
                // current Y while the current X and Z stay.
                cachedTransform.localRotation = Quaternion.Euler(
                        rX ? newState.Rotation.eulerAngles.x : cachedTransform.localEulerAngles.x,
                        rY ? newState.Rotation.eulerAngles.y : cachedTransform.localEulerAngles.y,
                        rZ ? newState.Rotation.eulerAngles.z : cachedTransform.localEulerAngles.z);
            }

            if (debugStates)
            {
                debugStr = $"{debugStr} \t\t Rotation = {newState.Rotation.eulerAngles}";
            }

            if (hasRigidbody)
            {
                // Velocities are written only for non-kinematic bodies.
                if (!rb.isKinematic)
                {
                    bool vX = (velocitySync & SyncAxes.X) != 0;
                    bool vY = (velocitySync & SyncAxes.Y) != 0;
                    bool vZ = (velocitySync & SyncAxes.Z) != 0;
                    rb.velocity = new Vector3(
                        vX ? newState.Velocity.x : rb.velocity.x,
                        vY ? newState.Velocity.y : rb.velocity.y,
                        vZ ? newState.Velocity.z : rb.velocity.z);

                    if (debugStates)
                    {
                        debugStr = $"{debugStr} \t\t Velocity = {newState.Velocity}";
                    }


                    bool avX = (angularVelocitySync & SyncAxes.X) != 0;
                    bool avY = (angularVelocitySync & SyncAxes.Y) != 0;
                    bool avZ = (angularVelocitySync & SyncAxes.Z) != 0;
                    rb.angularVelocity = new Vector3(
                        avX ? newState.AngularVelocity.x : rb.angularVelocity.x,
                        avY ? newState.AngularVelocity.y : rb.angularVelocity.y,
                        avZ ? newState.AngularVelocity.z : rb.angularVelocity.z);

                    if (debugStates)
                    {
                        debugStr = $"{debugStr} \t\t AngularVelocity = {newState.AngularVelocity}";
                    }
                }

                if (newState.ContainsJointData && !disableJointSyncing)
                {
                    // diff is the number of local joints beyond the incoming count. With 3 local
                    // and 1 incoming it is 2, so two passes each destroy the joint that Last()
                    // returns. A zero or negative value skips the loop.
                    int diff = joints.Count - newState.Joints.Count;
                    for (int j = 0; j < diff; j++)
                    {
                        ConfigurableJoint joint = joints.Last();

                        info.InstanceId = joint.GetInstanceID();
                        info.ConnectedBody = joint.connectedBody;

                        DestroyImmediate(joint);

                        OnNetworkDestroyedJoint?.Invoke(info);
                    }

                    // Incoming joints are matched to local joints by index; indexes past the local
                    // count create new joints.
                    for (int j = 0; j < newState.Joints.Count; j++)
                    {
                        JointData jd = newState.Joints[j];

                        if (j + 1 > joints.Count)
                        {
                            ConfigurableJoint createdJoint = gameObject.AddComponent<ConfigurableJoint>();
                            // Turning automatic configuration off keeps Unity from recomputing the
                            // connectedAnchor assigned on the next lines.
                            createdJoint.autoConfigureConnectedAnchor = false;
                            createdJoint.anchor = jd.Anchor;
                            createdJoint.connectedAnchor = jd.ConnectedAnchor;
                            // The connected body is attached only when the incoming id is
                            // registered; otherwise the joint is created with no connected body.
                            if (jd.HasConnectedBody && NRegistry.IdIsregistered(jd.ConnectedBodyId))
                            {
                                NObject cb = GetById(jd.ConnectedBodyId);
                                createdJoint.connectedBody = cb.Rigidbody;
                                RegisterJointChild(cb);
                            }

                            OnNetworkCreatedJoint?.Invoke(createdJoint);
                        }
                        else
                        {
                            ConfigurableJoint joint = joints[j];
                            // Disabled so that Unity does not overwrite the synced
                            // connectedAnchor.
                            if (joint.autoConfigureConnectedAnchor)
                            {
                                joint.autoConfigureConnectedAnchor = false;
                            }

                            Vector3 currAnchor = joint.anchor;
                            Vector3 newAnchor = jd.Anchor;
                            joint.anchor = newAnchor;

                            if (currAnchor != newAnchor)
                            {
                                OnNetworkModifiedJointAnchor?.Invoke(joint, currAnchor, newAnchor);
                            }

                            Vector3 currConAnchor = joint.connectedAnchor;
                            Vector3 newConAnchor = jd.ConnectedAnchor;
                            joint.connectedAnchor = newConAnchor;

                            if (currConAnchor != newConAnchor)
                            {
                                OnNetworkModifiedJointConnectedAnchor?.Invoke(joint, currConAnchor, newConAnchor);
                            }

                            Rigidbody currCb = joint.connectedBody;
                            NObject currNObject = currCb != null ? NRegistry.LookUpByRigidbody(currCb) : null;

                            // newCb is null unless the id is registered and the data says it has a
                            // connected body. The joint-child links and the event are updated only
                            // when the body actually changes.
                            NObject newNObject = GetById(jd.ConnectedBodyId);
                            Rigidbody newCb = NRegistry.IdIsregistered(jd.ConnectedBodyId) && jd.HasConnectedBody
                                ? newNObject.Rigidbody
                                : null;

                            if (currCb != newCb)
                            {
                                joint.connectedBody = newCb;

                                DeregisterJointChild(currNObject);
                                RegisterJointChild(newNObject);

                                OnNetworkModifiedJointConnectedBody?.Invoke(joint, currCb, newCb);
                            }
                        }
                    }
                }
            }

            if (debugStates)
            {
                Debug.Log(debugStr);
            }
        }

        /// <summary>
        /// Returns the collider at the given index in the collider monitor.
        /// </summary>
        internal Collider GetCollider(int index)
        {
            return colliders[index];
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Rebuilds authVolumes from the trigger colliders that belong to this object's own
        /// Rigidbody, which excludes triggers on nested bodies. It then refreshes the registry's
        /// collider lookup.
        /// </summary>
        private void OnCollidersModified()
        {
            authVolumes.Clear();

            for (int index = 0; index < colliders.Count; index++)
            {
                Collider col = colliders[index];

                if (!col.isTrigger) continue;
                if (col.GetParentRigidbody() != rb) continue;

                authVolumes.Add(col);
            }

            NRegistry.UpdateColliderRegistry(this);
        }

        /// <summary>
        /// Keeps authVolumes in step when one of this body's colliders toggles isTrigger, then
        /// refreshes the registry's collider lookup.
        /// </summary>
        private void OnColliderIsTriggerModified(Collider col,
            bool prevIsTrigger,
            bool isTrigger)
        {
            if (col.GetParentRigidbody() != rb) return;

            if (!prevIsTrigger && isTrigger)
            {
                authVolumes.Add(col);
            }

            if (prevIsTrigger && !isTrigger)
            {
                authVolumes.Remove(col);
            }

            NRegistry.UpdateColliderRegistry(this);
        }

        /// <summary>
        /// Links the new joint's connected NObject when there is one, and starts sending joint
        /// data.
        /// </summary>
        private void OnJointAdded(ConfigurableJoint joint)
        {
            if (joint.connectedBody != null)
            {
                NObject jointChild = NRegistry.LookUpByRigidbody(joint.connectedBody);
                RegisterJointChild(jointChild);
            }

            sendJointDataOverNetwork = true;
        }

        /// <summary>
        /// Unlinks the first joint child that no remaining joint connects to, drops the saved break
        /// values for the removed joint's instance id, and starts sending joint data.
        /// </summary>
        private void OnJointRemoved(int instanceId)
        {
            for (int c = 0; c < jointChildren.Count; c++)
            {
                NObject jointChild = jointChildren[c];
                bool found = false;

                for (int j = 0; j < joints.Count; j++)
                {
                    if (joints[j].connectedBody == jointChild.Rigidbody)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    DeregisterJointChild(jointChild);
                    break;
                }
            }

            jointBreakForces.Remove(instanceId);
            jointBreakTorques.Remove(instanceId);

            sendJointDataOverNetwork = true;
        }

        private void OnJointAnchorModified(ConfigurableJoint joint, Vector3 prevAnchor, Vector3 newAnchor)
        {
            sendJointDataOverNetwork = true;
        }

        private void OnJointConnectedAnchorModified(ConfigurableJoint joint,
            Vector3 prevConnectedAnchor,
            Vector3 newConnectedAnchor)
        {
            sendJointDataOverNetwork = true;
        }

        /// <summary>
        /// Moves the joint-child link from the previous connected NObject to the new one; null
        /// bodies on either side are skipped.
        /// </summary>
        private void OnJointConnectedBodyModified(ConfigurableJoint joint, Rigidbody prevCb, Rigidbody newCb)
        {
            if (prevCb != null)
            {
                NObject prevJointChild = NRegistry.LookUpByRigidbody(prevCb);
                DeregisterJointChild(prevJointChild);
            }

            if (newCb != null)
            {
                NObject newJointChild = NRegistry.LookUpByRigidbody(newCb);
                RegisterJointChild(newJointChild);
            }

            sendJointDataOverNetwork = true;
        }

        /// <summary>
        /// Adds the link on both objects without duplicates; a null child, such as a body with no
        /// NObject, is ignored.
        /// </summary>
        private void RegisterJointChild(NObject jointChild)
        {
            if (jointChild == null) return;

            if (!jointChildren.Contains(jointChild))
            {
                jointChildren.Add(jointChild);
            }

            if (!jointChild.jointParents.Contains(this))
            {
                jointChild.jointParents.Add(this);
            }
        }

        /// <summary>
        /// Removes the link on both objects; null is ignored.
        /// </summary>
        private void DeregisterJointChild(NObject jointChild)
        {
            if (jointChild != null)
            {
                jointChildren.Remove(jointChild);
                jointChild.jointParents.Remove(this);
            }
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Runs over every registered object before the physics step. It clears per-step trigger
        /// queues and chain caches, refreshes the monitors of active Rigidbody objects and, when
        /// any remote agent has authority over an object, lifts that object's joint break limits.
        /// </summary>
        internal static void OnPrePhysics()
        {
            for (int n = 0; n < NRegistry.Count; n++)
            {
                NObject nObject = NRegistry.Get(n);

                nObject.authVolumeEnterers.Clear();
                nObject.authVolumeExiters.Clear();
                nObject.authChainLink.Clear();
                nObject.authChain.Clear();

                // Inactive objects and objects without a Rigidbody have only their lists cleared;
                // their monitors are not refreshed.
                if (nObject.gameObject.activeInHierarchy && nObject.hasRigidbody)
                {
                    nObject.joints.Refresh();
                    nObject.colliders.Refresh();

                    nObject.suspendJointBreaking = false;

                    // One remote agent with authority is enough; the search stops at the first
                    // match.
                    foreach (NetworkAgent remoteAgent in NetworkAgent.GetRemoteAgents())
                    {
                        if (remoteAgent.HasAuthorityOf(nObject))
                        {
                            nObject.suspendJointBreaking = true;
                            break;
                        }
                    }

                    // The dictionaries are refilled from scratch each step so that they hold only
                    // the joints present now, keyed by instance id.
                    if (nObject.suspendJointBreaking)
                    {
                        nObject.jointBreakForces.Clear();
                        nObject.jointBreakTorques.Clear();

                        for (int j = 0; j < nObject.joints.Count; j++)
                        {
                            ConfigurableJoint joint = nObject.joints[j];
                            int instanceId = joint.GetInstanceID();

                            nObject.jointBreakForces.Add(instanceId, joint.breakForce);
                            nObject.jointBreakTorques.Add(instanceId, joint.breakTorque);

                            // Infinite limits keep the joint from breaking during this step;
                            // OnPostPhysics writes the saved values back.
                            joint.breakForce = Mathf.Infinity;
                            joint.breakTorque = Mathf.Infinity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs over every active registered object after the physics step. It turns queued trigger
        /// enters and exits into mutual overlap links and prunes overlaps that are gone. It also
        /// restores lifted break limits and records the position for HasMotion.
        /// </summary>
        internal static void OnPostPhysics()
        {
            for (int n = 0; n < NRegistry.Count; n++)
            {
                NObject nObject = NRegistry.Get(n);
                if (nObject.gameObject.activeInHierarchy)
                {
                    for (int e = 0; e < nObject.authVolumeEnterers.Count; e++)
                    {
                        Collider authChainVol = nObject.authVolumeEnterers[e];

                        // Only enabled, active, non-static, non-trigger colliders that map to a
                        // registered NObject count as entering a volume.
                        if (authChainVol.isTrigger) continue;
                        if (authChainVol.gameObject.isStatic) continue;
                        if (!authChainVol.enabled) continue;
                        if (!authChainVol.gameObject.activeInHierarchy) continue;

                        NObject authVolEntererNObject = NRegistry.LookUpByCollider(authChainVol);
                        if (authVolEntererNObject == null) continue;

                        // Both objects record the overlap, so either one sees the other as an
                        // authority neighbour.
                        nObject.authVolumeNObjects.Add(authVolEntererNObject);
                        authVolEntererNObject.authVolumeNObjects.Add(nObject);
                    }

                    // Exits pass the same filters as enters and remove the overlap from both
                    // objects.
                    for (int e = 0; e < nObject.authVolumeExiters.Count; e++)
                    {
                        Collider authChainVol = nObject.authVolumeExiters[e];

                        if (authChainVol.isTrigger) continue;
                        if (authChainVol.gameObject.isStatic) continue;
                        if (!authChainVol.enabled) continue;
                        if (!authChainVol.gameObject.activeInHierarchy) continue;

                        NObject authVolExiterNObject = NRegistry.LookUpByCollider(authChainVol);
                        if (authVolExiterNObject == null) continue;

                        nObject.authVolumeNObjects.Remove(authVolExiterNObject);
                        authVolExiterNObject.authVolumeNObjects.Remove(nObject);
                    }

                    // Walks backwards so RemoveAt keeps the remaining indices valid.
                    for (int o = nObject.authVolumeNObjects.Count - 1; o >= 0; o--)
                    {
                        NObject nObj = nObject.authVolumeNObjects[o];

                        //Remove any disabled collider detections
                        if (nObj == null || !nObj.enabled || !nObj.gameObject.activeInHierarchy)
                        {
                            nObject.authVolumeNObjects.RemoveAt(o);
                        }
                    }

                    if (nObject.hasRigidbody)
                    {
                        nObject.joints.Refresh();

                        // Only joints whose instance ids were saved in OnPrePhysics are restored;
                        // a joint added during the step keeps whatever limits it has.
                        if (nObject.suspendJointBreaking)
                        {
                            nObject.suspendJointBreaking = false;

                            //Restore joints break forces
                            for (int j = 0; j < nObject.joints.Count; j++)
                            {
                                ConfigurableJoint joint = nObject.joints[j];
                                int instanceId = joint.GetInstanceID();

                                if (nObject.jointBreakForces.ContainsKey(instanceId))
                                    joint.breakForce = nObject.jointBreakForces[instanceId];

                                if (nObject.jointBreakTorques.ContainsKey(instanceId))
                                    joint.breakTorque = nObject.jointBreakTorques[instanceId];
                            }
                        }
                    }

                    // This becomes the baseline HasMotion compares against until the next
                    // post-physics pass.
                    nObject.prevPosition = nObject.transform.position;
                }
            }
        }

        /// <summary>
        /// Orders objects by ascending count of NObject ancestors and places nulls last.
        /// </summary>
        private class ParentCountComparer : IComparer<NObject>
        {
            public static readonly ParentCountComparer Instance = new ParentCountComparer();

            public int Compare(NObject x, NObject y)
            {
                if (x == y) return 0;
                // For example, with x null and y not, the result is 1, so x sorts after y.
                if (x == null) return 1;
                if (y == null) return -1;

                if (y.parents.Count > x.parents.Count) return -1;
                if (x.parents.Count > y.parents.Count) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Applies every queued state, shallower objects first, so an object's ancestors have
        /// already received their parent and pose when it is applied. It then empties the queue.
        /// </summary>
        internal static void ApplyPushedStates()
        {
            nObjectsWithPendingStates.Sort(ParentCountComparer.Instance);

            for (int i = 0; i < nObjectsWithPendingStates.Count; i++)
            {
                NObject nObject = nObjectsWithPendingStates[i];
                nObject.ApplyState(nObject.pendingState);
            }

            nObjectsWithPendingStates.Clear();
        }

        /// <summary>
        /// Static lookups that delegate directly to NRegistry.
        /// </summary>
        public static NObject GetById(NObjectId id)
        {
            return NRegistry.LookUpById(id);
        }

        public static NObject GetByRigidbody(Rigidbody rigidbody)
        {
            return NRegistry.LookUpByRigidbody(rigidbody);
        }

        public static NObject GetByCollider(Collider col)
        {
            return NRegistry.LookUpByCollider(col);
        }

        public static bool Exists(NObjectId id)
        {
            return NRegistry.IdIsregistered(id);
        }

        /// <summary>
        /// Shared queue filled by PushState, emptied by ApplyPushedStates, and pruned by OnDestroy.
        /// </summary>
        private static List<NObject> nObjectsWithPendingStates = new List<NObject>();

        #endregion
    }
}
