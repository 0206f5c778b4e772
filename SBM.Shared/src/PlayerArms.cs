/*
 * Lets a player grab nearby physics objects with its forearms. It does this by attaching a
 * ConfigurableJoint to the chest rigidbody's GameObject and removing it again on input, on the
 * hidden layer, on GrabModifier veto, when grabbing is disabled or when stamina runs out.
 * UpdateGrabbing drives each step: release checks first, then stamina, then a new grab or a
 * release by input. SetGrabbedObject and ClearGrabbedObject share grabbedObjects, grabbedCollider
 * and ignoredColliders, which notify IGrabbable components and toggle forearm collisions. Network
 * callbacks hooked in Start feed remotely created, destroyed or retargeted joints into that same
 * state, while Update plays a sound when the joint appears or disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torviza.Networking.Physics.Objects;
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Shared.Interfaces;
using SBM.Shared.Networking;
using UnityEngine;

namespace SBM.Shared
{
    public class PlayerArms : MonoBehaviour
    {
        /// <summary>
        /// Radius of the per-hand spheres searched in the second pass of GetGrabbableCollider.
        /// </summary>
        private const float GrabCheckOuterRadius = 0.07f;
        /// <summary>
        /// Radius of the capsule between both hand centers, searched first so a grab between the
        /// hands beats a grab at one hand.
        /// </summary>
        private const float GrabCheckInnerRadius = 0.025f;
        /// <summary>
        /// Negative, so each hand center sits 0.25 units against the forearm's local right axis
        /// from the forearm origin.
        /// </summary>
        private const float GrabCheckForearmOffset = -0.25f;
        /// <summary>
        /// Size of the shared overlap buffer; a query reports at most 30 hits and drops any beyond
        /// that.
        /// </summary>
        private const int MaxGrabContacts = 30;

        // Euler angles for lower arms when NOT grabbing vs while grabbing
        private static readonly Vector3 ArmLowerRDefaultEuler = new Vector3(70f, 90f, 70f);
        private static readonly Vector3 ArmLowerLDefaultEuler = new Vector3(70f, 90f, 110f);

        /// <summary>
        /// Left and right values mirror each other: y and z of each pair sum to 180, e.g. 72.49187
        /// + 107.5078 ≈ 180.
        /// </summary>
        private static readonly Vector3 ArmLowerRGrabbingEuler = new Vector3(63.96667f, 111.349f, 72.49187f);
        private static readonly Vector3 ArmLowerLGrabbingEuler = new Vector3(63.96655f, 68.65049f, 107.5078f);

        /// <summary>
        /// If false prevents player from grabbing.
        /// </summary>
        [Header("Grabbing")]
        public bool GrabbingEnabled = true;

        //If a grab joint exists, the player is currently grabbing a rigidbody.
        private Collider[] grabContacts;
        /// <summary>
        /// Lives on the chest rigidbody's GameObject; null means nothing is held, and most checks
        /// in this class key off that.
        /// </summary>
        private ConfigurableJoint grabJoint;
        /// <summary>
        /// Set only when the grabbed object came in as a Collider; UpdateGrabbing re-checks its
        /// GrabModifier each step.
        /// </summary>
        private Collider grabbedCollider;
        /// <summary>
        /// IGrabbable components that received OnGrabbed; each gets OnGrabReleased when
        /// ClearGrabbedObject runs.
        /// </summary>
        private List<IGrabbable> grabbedObjects;
        private Player player;
        /// <summary>
        /// Joint presence seen on the previous Update, used to detect the moment a grab starts or
        /// ends.
        /// </summary>
        private bool grabJointExistedPrev = false;

        [Header("Grab Stamina")]
        public bool GrabStaminaEnabled;
        [SerializeField] private ParticleSystem GrabStaminaParticles;
        [SerializeField] private AnimationCurve GrabStaminaPoints_Vs_ParticleEmissionRate;
        
        /// <summary>
        /// Kept within 0..1 by the clamp in UpdateGrabbing.
        /// </summary>
        [SerializeField] private float grabStamina;
        /// <summary>
        /// Set when stamina hits zero; while true, UpdateGrabbing refuses new grabs.
        /// </summary>
        [SerializeField] private bool grabCoolingDown;
        [SerializeField] private float grabCooldownElapsed;
        /// <summary>
        /// Cached emission module; writing rateOverTime through it changes the live particle
        /// system.
        /// </summary>
        private ParticleSystem.EmissionModule grabStaminaParticlesEmission;
        const float GrabStaminaMax = 1f;
        const float GrabStaminaMin = 0f;
        /// <summary>
        /// 0.25 per second, so stamina refills from 0 to 1 in 4 seconds.
        /// </summary>
        const float GrabStaminaRecoveryRate = 1f/4f;
        /// <summary>
        /// Below this joint force the stamina recovers instead of draining.
        /// </summary>
        const float GrabStaminaMinForceToDeplete = 15f;
        /// <summary>
        /// Drain per step is force × fixedDeltaTime × 0.005, e.g. force 100 at 0.02 s drains 0.01,
        /// so full stamina lasts 100 steps.
        /// </summary>
        const float GrabStaminaDepletionMultiplier = 0.005f; 
        const float GrabStaminaRegrabCooldown = 0.2f;

        [Header("Audio")]
        [SerializeField] private AudioSource AudioSource_Grab;
        private const float GrabOnSoundPitchMin = 1.1f;
        private const float GrabOnSoundPitchMax = 1.3f;
        private const float GrabOffSoundPitchMin = 0.7f;
        private const float GrabOffSoundPitchMax = 0.8f;

        [Header("Debug")]
        [SerializeField] private bool debugLogging;
        /// <summary>
        /// Colliders set to ignore the forearms; ClearGrabbedObject turns collision back on for
        /// each one.
        /// </summary>
        [SerializeField] private List<Collider> ignoredColliders;
        /// <summary>
        /// Reused buffers so joint and collider lookups do not allocate every call.
        /// </summary>
        private List<Collider> tmpColliders = new List<Collider>();
        private List<ConfigurableJoint> tmpJoints = new List<ConfigurableJoint>();

        private Vector3 HandCenterL
        {
            get
            {
                Transform t = player.ArmLowerL.transform;
                return t.position + t.right * GrabCheckForearmOffset;
            }
        }

        private Vector3 HandCenterR
        {
            get
            {
                Transform t = player.ArmLowerR.transform;
                return t.position + t.right * GrabCheckForearmOffset;
            }
        }

        /// <summary>
        /// Midpoint of the two hand centers, used as the target point for a capsule hit.
        /// </summary>
        private Vector3 HandsCenter => Vector3.Lerp(HandCenterL, HandCenterR, 0.5f);

        #region Properties

        /// <summary>
        /// Reports 0 when nothing is held.
        /// </summary>
        public float ForceOnGrabJoint => grabJoint != null
            ? grabJoint.currentForce.magnitude
            : 0f;

        #endregion
        
        private void Log(string msg, UnityEngine.Object obj = null)
        {
            if (debugLogging)
                Debug.Log($"Player {player.Number} arms: {msg}", obj);
        }

        /// <summary>
        /// Skipped outside play mode because player is only assigned in Awake.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(HandCenterL, GrabCheckOuterRadius);
            Gizmos.DrawWireSphere(HandCenterR, GrabCheckOuterRadius);
            DebugExtension.DebugCapsule(HandCenterL, HandCenterR, GrabCheckInnerRadius);
        }

        private void Awake()
        {
            grabContacts = new Collider[MaxGrabContacts];
            grabbedObjects = new List<IGrabbable>();
            // Replaces any list assigned in the inspector with an empty one.
            ignoredColliders = new List<Collider>();
            player = GetComponent<Player>();
            grabStaminaParticlesEmission = GrabStaminaParticles.emission;
        }

        /// <summary>
        /// Requires an NObject on this GameObject, through which remote joint changes reach this
        /// component.
        /// </summary>
        private void Start()
        {
            NObject nObj = GetComponent<NObject>();
            nObj.OnNetworkCreatedJoint += OnNetworkCreatedJoint;
            nObj.OnNetworkDestroyedJoint += OnNetworkDestroyedJoint;
            nObj.OnNetworkModifiedJointConnectedBody += OnNetworkModifiedJointConnectedBody;
        }

        /// <summary>
        /// Runs for every agent, so joints created or destroyed by the network also play the
        /// sounds.
        /// </summary>
        private void Update()
        {
            //Grabbing sound effect.
            bool grabJointExists = grabJoint != null;
            if (grabJointExists && !grabJointExistedPrev)
            {
                AudioSource_Grab.pitch = UnityEngine.Random.Range(GrabOnSoundPitchMin, GrabOnSoundPitchMax);
                AudioSource_Grab.Play();
            }

            if (!grabJointExists && grabJointExistedPrev)
            {
                AudioSource_Grab.pitch = UnityEngine.Random.Range(GrabOffSoundPitchMin, GrabOffSoundPitchMax);
                AudioSource_Grab.Play();
            }

            grabJointExistedPrev = grabJointExists;
        }

        #region Network

        /// <summary>
        /// Adopts the joint, destroys every other ConfigurableJoint on this GameObject, then
        /// resolves what is held. It prefers a collider found near the hands and falls back to the
        /// joint's connected body, which may be null; SetGrabbedObject accepts that.
        /// </summary>
        private void OnNetworkCreatedJoint(ConfigurableJoint joint)
        {
            //Network created grabJoint via deserializedValues. Trigger OnGrabbed functions on grabbed object.
            grabJoint = joint;

            //If more than one grabJoint was detected, destroy extras.
            tmpJoints.Clear();
            GetComponents(tmpJoints);
            if (tmpJoints.Count > 1)
                Debug.LogWarning($"WARNING! PlayerArms.ReleaseGrab detected {tmpJoints.Count - 1} extra grabJoints!", this);
            // Walks backwards over the fetched list and keeps only the adopted joint.
            for (int i = tmpJoints.Count - 1; i >= 0; i--)
            {
                ConfigurableJoint j = tmpJoints[i];
                if (j != grabJoint)
                    DestroyImmediate(j);
            }

            // The grab point is not used here; the network-supplied joint already carries its
            // anchors.
            if (GetGrabbableCollider(out Collider grabbedCol, out Vector3 grabPoint))
            {
                SetGrabbedObject(grabbedCol, $"OnNetworkJointCreated -> {nameof(GetGrabbableCollider)}");
            }
            else
            {
                Log($"Warning! Network created grabJoint but arms unable to find collider to grab! Grabbing rigidbody instead...", this);
                SetGrabbedObject(joint.connectedBody, $"OnNetworkJointCreated -> joint.{nameof(joint.connectedBody)}");
            }
        }

        /// <summary>
        /// Ignores which joint was reported and releases whatever is currently held.
        /// </summary>
        private void OnNetworkDestroyedJoint(JointInfo jointInfo)
        {
            //Network destroyed grabJoint via destroyedJoint list. Trigger all Dropped functions of grabbed object.
            ReleaseGrab(nameof(OnNetworkDestroyedJoint));
        }

        /// <summary>
        /// Only reacts to changes on the current grab joint, then re-resolves the held object the
        /// same way as OnNetworkCreatedJoint.
        /// </summary>
        private void OnNetworkModifiedJointConnectedBody(ConfigurableJoint joint, Rigidbody prevCb, Rigidbody newCb)
        {
            if (joint != grabJoint)
                return;

            if (GetGrabbableCollider(out Collider grabbedCol, out Vector3 grabPoint))
            {
                SetGrabbedObject(grabbedCol, $"{nameof(OnNetworkModifiedJointConnectedBody)} -> {nameof(GetGrabbableCollider)}");
            }
            else
            {
                Log($"Warning! Network modified grabJoint.connectedBody, but arms unable to find collider to grab! Grabbing rigidbody instead...", this);
                SetGrabbedObject(joint.connectedBody, $"{nameof(OnNetworkModifiedJointConnectedBody)} -> joint.{nameof(joint.connectedBody)}");
            }
        }

        #endregion
        
        private void SetGrabbingPose(bool grabbing)
        {
           if (grabbing)
            {
                player.ArmLowerL.transform.localEulerAngles = ArmLowerLGrabbingEuler;
                player.ArmLowerR.transform.localEulerAngles = ArmLowerRGrabbingEuler;
            } 
            else
            {
                player.ArmLowerL.transform.localEulerAngles = ArmLowerLDefaultEuler;
                player.ArmLowerR.transform.localEulerAngles = ArmLowerRDefaultEuler;
            }
        }

        /// <summary>
        /// Needs grabJoint to be non-null, since it is configured unconditionally. Clearing first
        /// means the old object gets OnGrabReleased before the new one gets OnGrabbed. The joint is
        /// then locked in all linear axes, unbreakable, colliding with its partner and without
        /// preprocessing.
        /// </summary>
        private void SetGrabbedObject(Component grabbedObj, string msg)
        {
            ClearGrabbedObject();
            SetGrabbingPose(true);

            grabJoint.xMotion = ConfigurableJointMotion.Locked;
            grabJoint.yMotion = ConfigurableJointMotion.Locked;
            grabJoint.zMotion = ConfigurableJointMotion.Locked;
            grabJoint.breakForce = Mathf.Infinity;
            grabJoint.breakTorque = Mathf.Infinity;
            grabJoint.enableCollision = true;
            grabJoint.enablePreprocessing = false;

            grabbedObjects.Clear();
            Rigidbody grabbedRb = null;
            if (grabbedObj != null)
            {
                // Collects IGrabbable components on the grabbed object's own GameObject;
                // AddDistinct keeps each one listed once.
                Component[] comps = grabbedObj.GetComponents(typeof(IGrabbable));
                foreach (var item in comps)
                {
                    grabbedObjects.AddDistinct((IGrabbable)item);
                    var grabbable = item as IGrabbable;
                    if (grabbable != null)
                        grabbable.OnGrabbed(gameObject);
                }

                // A Rigidbody is taken as the held body without any collider ignore. A Collider is
                // ignored by both forearms and its attachedRigidbody is used, which is null for
                // static colliders.
                switch (grabbedObj)
                {
                    //Assume grabbed obj is rb.
                    case Rigidbody rb:
                        grabbedRb = rb;
                        break;

                    //Assume grabbed obj is col.
                    case Collider col:
                        grabbedCollider = col;
                        Physics.IgnoreCollision(player.ArmLowerL.Collider, col);
                        Physics.IgnoreCollision(player.ArmLowerR.Collider, col);
                        ignoredColliders.AddDistinct(col);
                        grabbedRb = col.attachedRigidbody;
                        break;

                }

                // Also ignores every active, non-trigger collider under the body that belongs to
                // that same rigidbody, skipping colliders of child rigidbodies.
                if (grabbedRb != null)
                {
                    grabbedRb.GetComponentsInChildren(false, tmpColliders);
                    foreach (Collider col in tmpColliders)
                    {
                        //if col has same rb as grabbed rb, and is not a trigger.
                        if (col.attachedRigidbody == grabbedRb && !col.isTrigger)
                        {
                            Physics.IgnoreCollision(player.ArmLowerL.Collider, col);
                            Physics.IgnoreCollision(player.ArmLowerR.Collider, col);
                            ignoredColliders.AddDistinct(col);
                        }
                    }
                }
            }

            if (debugLogging)
            {
                string playerAuth = player.Agent.AuthorityOwnedByLocalAgents() ? "LOCAL" : "REMOTE";
                string grabbedObjAuth = grabbedRb != null
                    ? player.Agent.HasAuthorityOf(NObject.GetByRigidbody(grabbedRb)) ? "LOCAL" : "REMOTE"
                    : "N/A";
                Log(
                    $"Grabbed {(grabbedObj != null ? grabbedObj.name : "NULL")}" +
                    $"\t\t\t{msg}" +
                    $"\tPlayerAuth: {playerAuth}" +
                    $"\tGrabbedObjAuth{grabbedObjAuth}",
                    player);
            }
        }

        /// <summary>
        /// Undoes SetGrabbedObject's side effects; colliders destroyed since then compare equal to
        /// null and are skipped.
        /// </summary>
        private void ClearGrabbedObject()
        {
            grabbedCollider = null;

            foreach (var item in grabbedObjects)
                item.OnGrabReleased(gameObject);
            grabbedObjects.Clear();

            foreach (var item in ignoredColliders)
            {
                if (item == null)
                    continue;
                Physics.IgnoreCollision(player.ArmLowerL.Collider, item, false);
                Physics.IgnoreCollision(player.ArmLowerR.Collider, item, false);
            }
            ignoredColliders.Clear();
        }

        /// <summary>
        /// Tries a capsule between both hands, then a sphere per hand, and returns the first hit
        /// that is not a trigger, not part of the player and not vetoed by a GrabModifier. The grab
        /// point is the hit collider's closest point to the query center, flattened to z = 0.
        /// </summary>
        private bool GetGrabbableCollider(out Collider grabbedCol, out Vector3 grabPoint)
        {
            //First search vertical capsule between both hands.
            int nHits = Physics.OverlapCapsuleNonAlloc(HandCenterL, HandCenterR, GrabCheckInnerRadius, grabContacts, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < nHits; i++)
            {
                Collider col = grabContacts[i];

                if (col.isTrigger)
                    continue;

                if (player.Colliders.Contains(col))
                    continue;

                var grabModifier = col.GetComponent<GrabModifier>();
                if (grabModifier == null || grabModifier.CanBeGrabbed)
                {
                    grabPoint = col.ClosestPoint(HandsCenter);
                    grabPoint.z = 0;
                    grabbedCol = col;
                    return true;
                }
            }

            //Search each hand spheroid.
            for (int j = 0; j < 2; j++)
            {
                nHits = Physics.OverlapSphereNonAlloc((j == 0 ? HandCenterL : HandCenterR), GrabCheckOuterRadius, grabContacts, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < nHits; i++)
                {
                    Collider col = grabContacts[i];

                    if (col.isTrigger)
                        continue;

                    if (player.Colliders.Contains(col))
                        continue;

                    var grabModifier = col.GetComponent<GrabModifier>();
                    if (grabModifier == null || grabModifier.CanBeGrabbed)
                    {
                        grabPoint = col.ClosestPoint((j == 0 ? HandCenterL : HandCenterR));
                        grabPoint.z = 0;
                        grabbedCol = col;
                        return true;
                    }
                }
            }

            // No usable collider: outputs are zeroed and the caller must not grab.
            grabPoint = Vector3.zero;
            grabbedCol = null;
            return false;
        }

        /// <summary>
        /// Destroys every ConfigurableJoint on this GameObject, not just grabJoint.
        /// DestroyImmediate removes them before the method returns, so later checks in the same
        /// step see no joint.
        /// </summary>
        private void ReleaseGrab(string logMsg)
        {
            //If more than one grabJoint was detected, destroy extras.
            tmpJoints.Clear(); 
            GetComponents(tmpJoints);
            if (tmpJoints.Count > 1)
                Debug.LogWarning($"WARNING! PlayerArms.ReleaseGrab detected {tmpJoints.Count - 1} extra grabJoints!", this);
            for (int i = tmpJoints.Count - 1; i >= 0 ; i--)
            {
                ConfigurableJoint j = tmpJoints[i];
                DestroyImmediate(j);
            }

            grabJoint = null;

            // The && binds before ||, but Log itself prints only when debugLogging is set.
            if (debugLogging && grabbedObjects.Count > 0 || ignoredColliders.Count > 0)
            {
                Log($"Released grab" + $"\t\t\t{logMsg}", this);
            }

            // Runs even when nothing was held, so repeated calls are harmless.
            ClearGrabbedObject();
            SetGrabbingPose(false);
        }
        
        /// <summary>
        /// Public entry point for other code to force a release.
        /// </summary>
        public void BreakGrab(string logMsg)
        {
            ReleaseGrab(logMsg);
        }

        /// <summary>
        /// The arm pose follows input on every agent. Only the authority, or an offline game,
        /// decides grabs and releases, and later steps see joints cleared by earlier ones in this
        /// call.
        /// </summary>
        public void UpdateGrabbing(bool grabbing)
        {
            SetGrabbingPose(grabbing);

            if (NetworkSystem.IsInSession && !player.Agent.AuthorityOwnedByLocalAgents())
                return;

            //If player is dead or disabled release grab
            if (gameObject.layer == LayerHelper.HiddenLayer)
            {
                ReleaseGrab($"{nameof(UpdateGrabbing)} -> Player moved to hidden layer");
                return;
            }

            //If player's grabbed obj is dead or disabled release grab
            if (GetGrabbedRigidbody(out Rigidbody rb) && rb.gameObject.layer == LayerHelper.HiddenLayer)
            {
                ReleaseGrab($"{nameof(UpdateGrabbing)} -> Grabbed RB moved to hidden layer");
            }

            //Release grab prematurely.
            if (grabbedCollider != null && grabbedCollider.TryGetComponent<GrabModifier>(out GrabModifier mod) &&
                !mod.CanBeGrabbed)
            {
                ReleaseGrab($"{nameof(UpdateGrabbing)} -> GrabModifier");
            }
            
            //If grabbing is disabled, prevent grabbing and release any grabbed objects.
            if (!GrabbingEnabled && grabJoint != null)
                ReleaseGrab($"{nameof(UpdateGrabbing)} -> Grabbing disabled");
            
            //Grab Stamina.
            if (GrabStaminaEnabled)
            {
                // While holding, strong pulls drain stamina and weak ones let it recover. Reaching
                // zero forces a release and starts the regrab cooldown.
                if (grabJoint != null)
                {
                    float force = grabJoint.currentForce.magnitude;
                    if (force >= GrabStaminaMinForceToDeplete)
                        grabStamina -= force * Time.fixedDeltaTime * GrabStaminaDepletionMultiplier;
                    else
                        grabStamina += GrabStaminaRecoveryRate * Time.fixedDeltaTime;
                    if (grabStamina <= 0f)
                    {
                        ReleaseGrab($"{nameof(UpdateGrabbing)} -> GrabStamina depleted");
                        grabCoolingDown = true;
                    }
                }
                else
                {
                    grabStamina += GrabStaminaRecoveryRate * Time.fixedDeltaTime;
                }
                // The clamp keeps drain from going below 0 and recovery from going above 1.
                grabStamina = Mathf.Clamp(grabStamina, GrabStaminaMin, GrabStaminaMax);

                // The cooldown lasts ceil(0.2 / fixedDeltaTime) steps, e.g. 10 steps at 0.02 s.
                if (grabCoolingDown)
                {
                    grabCooldownElapsed += Time.fixedDeltaTime;
                    if (grabCooldownElapsed >= GrabStaminaRegrabCooldown)
                    {
                        grabCooldownElapsed = 0f;
                        grabCoolingDown = false;
                    }
                }
                
                // The curve maps stamina to particle emission rate.
                float rateOverTimeRemap = GrabStaminaPoints_Vs_ParticleEmissionRate.Evaluate(grabStamina);
                grabStaminaParticlesEmission.rateOverTime = rateOverTimeRemap;
            }
            else
            {
                // With stamina disabled, the cooldown is cleared and particles stop, but the
                // stamina value is left as it is.
                grabCooldownElapsed = 0f;
                grabCoolingDown = false;
                grabStaminaParticlesEmission.rateOverTime = 0f;
            }
            
            if (grabbing)
            {
                // A new grab needs input, grabbing enabled, no current joint, no cooldown and a
                // usable collider nearby.
                if (GrabbingEnabled && grabJoint == null && !grabCoolingDown && GetGrabbableCollider(out Collider grabbedCol, out Vector3 grabPoint))
                {
                    Rigidbody grabbedRb = grabbedCol.attachedRigidbody;

                    //Create a new grab joint.
                    grabJoint = player.Chest.Rigidbody.gameObject.AddComponent<ConfigurableJoint>();

                    // Automatic configuration is off so the connected anchor computed below is
                    // kept.
                    grabJoint.autoConfigureConnectedAnchor = false;
                    grabJoint.connectedBody = grabbedRb;

                    //for some reason setting the connected anchor and anchor does not work in fixedUpdate, or doesnt work in Update...
                    grabJoint.anchor = transform.InverseTransformPoint(grabPoint);
                    // Snaps the grab point, which was flattened to z = 0, back onto the collider.
                    // The anchor goes into the rigidbody's local space, or stays in world space
                    // when a static collider is grabbed with no connected body.
                    var cp = grabbedCol.ClosestPoint(grabPoint);
                    grabJoint.connectedAnchor = grabbedRb != null ? grabbedRb.transform.InverseTransformPoint(cp) : cp;

                    SetGrabbedObject(grabbedCol, $"{nameof(UpdateGrabbing)} -> {nameof(GetGrabbableCollider)}");
                }
            } 
            else if (grabJoint != null)
            {
                // Releasing the input lets go.
                ReleaseGrab($"{nameof(UpdateGrabbing)} -> Player input");
            }
        }

        /// <summary>
        /// Restores full stamina and stops particles. Setting grabCooldownElapsed to 0.2 means a
        /// leftover cooldown ends on the very next stamina step, since 0.2 + dt ≥ 0.2.
        /// </summary>
        public void ResetArms()
        {
            ReleaseGrab($"LOCAL - Arms reset");
            grabJointExistedPrev = false;
            grabStamina = GrabStaminaMax;
            grabCooldownElapsed = GrabStaminaRegrabCooldown;
            // A local copy of the module struct still writes through to the particle system.
            ParticleSystem.EmissionModule ps = GrabStaminaParticles.emission;
            ps.rateOverTime = 0f;
        }

        /// <summary>
        /// Returns false while a static collider is held, because the joint then has no connected
        /// body.
        /// </summary>
        public bool GetGrabbedRigidbody(out Rigidbody rb)
        {
            if (grabJoint == null || grabJoint.connectedBody == null)
            {
                rb = null;
                return false;
            }

            rb = grabJoint.connectedBody;
            return true;
        }

        /// <summary>
        /// A null argument gives false even while holding a static collider.
        /// </summary>
        public bool IsGrabbing(Rigidbody rb)
        {
            return GetGrabbedRigidbody(out Rigidbody myRb) && myRb == rb;
        }

        public bool IsGrabbingAnything()
        {
            return grabJoint != null;
        }

        /// <summary>
        /// Returns the grab location in worldSpace.
        /// </summary>
        public Vector3 GetGrabPoint()
        {
            // Expects a grab joint to exist. It turns the connected anchor back into world space,
            // or returns it as is when there is no connected body.
            if (grabJoint.connectedBody != null)
                return grabJoint.connectedBody.transform.TransformPoint(grabJoint.connectedAnchor);
            return grabJoint.connectedAnchor;
        }

        /// <summary>
        /// Allows network to specify the grabPoint (which is sent to other agents in the deserializedValues)
        /// This grabPoint will be overriden as soon as the player moves.
        /// </summary>
        public void SetGrabPoint(Vector3 grabPoint)
        {
            // Does nothing when not grabbing; otherwise it is the inverse of GetGrabPoint's
            // conversion.
            if (grabJoint == null)
                return;

            if (grabJoint.connectedBody != null)
                grabJoint.connectedAnchor = grabJoint.connectedBody.transform.InverseTransformPoint(grabPoint);
            else
                grabJoint.connectedAnchor = grabPoint;
        }

        /// <summary>
        /// Looks for a PlayerBody on the held rigidbody or its parents, returning null when nothing
        /// is held or none is found.
        /// </summary>
        public PlayerBody GetGrabbedBody()
        {
            if (GetGrabbedRigidbody(out Rigidbody rb))
            {
                PlayerBody body = rb.GetComponentInParent<PlayerBody>();
                return body;
            }

            return null;
        }
        
        /// <summary>
        /// Null when the held body is not a Player, such as a ragdoll.
        /// </summary>
        public Player GetGrabbedPlayer()
        {
            return GetGrabbedBody() as Player;
        }
        
        /// <summary>
        /// Null when the held body is not a PlayerRagdoll.
        /// </summary>
        public PlayerRagdoll GetGrabbedRagdoll()
        {
            return GetGrabbedBody() as PlayerRagdoll;
        }
        
    }
}
