/*
 * Holds a palm leaf to its tree's trunk-top rigidbody with a ConfigurableJoint that swings only
 * about Z, springs back, and can break off under torque. Leaves of trees on the player plane (z =
 * 0) are breakable. Their break torque is still kept infinite for the first second after a reset.
 * When the joint goes, by breaking, by a network destroy event or by being found missing, the leaf
 * is unparented, its grab permission updated and a detach sound played. The network object's joint
 * events re-apply the joint settings or run that detach path, and ResetLeaf rebuilds the joint at
 * the recorded pose.
 */
using Torviza.Networking.Physics.Objects;
using SBM.Objects.World1;
using SBM.Shared;
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Objects.World4.PalmTree
{
    public class PalmTreeLeaf : MonoBehaviour
    {
        [Header("Leaf Physics")]
        [SerializeField] private bool leafIsInPlayerAxis = false;
        [SerializeField] private float LeafJoint_Limit = 25;
        [SerializeField] private float LeafJoint_Spring = 80;
        [SerializeField] private float LeafJoint_Damper = 5;
        [SerializeField] private float LeafJoint_BreakTorque = 100f;

        private PalmTree parentTree;
        private float timeSinceReset = 0f;
        /// <summary>
        /// Seconds after a reset during which the break torque is held at infinity.
        /// </summary>
        private const float BreakableTime = 1f;
        public Rigidbody Rigidbody { get; private set; }
        private ConfigurableJoint leafJoint;
        /// <summary>
        /// Last step's joint state, compared each step to catch the moment the joint disappears.
        /// </summary>
        private bool leafJointExistedLastFrame = false;
        private GrabModifier[] playerGrabModifiers;
        private AudioSource audioSource;

        private Vector3 defaultLocalPos;
        private bool isBreakable = false;
        private bool treeOnPlayerAxis = false;
        private Quaternion defaultLocalRot;
        private Vector3 defaultConnectedAnchor;
        private RestPoseRecorder restPoseRecorder = null;

        private void Awake()
		{
            parentTree = GetComponentInParent<PalmTree>();
            playerGrabModifiers = GetComponentsInChildren<GrabModifier>();
            Rigidbody = GetComponent<Rigidbody>();
            audioSource = GetComponent<AudioSource>();
            restPoseRecorder = parentTree.GetComponent<RestPoseRecorder>();

            var _transform = transform;
            defaultLocalPos = _transform.localPosition;
            defaultLocalRot = _transform.localRotation;
            // The leaf's local position under its parent at Awake is reused as the connected
            // anchor, with the leaf's own anchor at its pivot.
            defaultConnectedAnchor = _transform.localPosition;

            // Approximately allows only float noise, so a tree at z = 0.3 counts as off-plane and
            // its leaves never break.
            treeOnPlayerAxis = Mathf.Approximately(parentTree.transform.position.z, 0f);
            isBreakable = treeOnPlayerAxis;

            var nObject = GetComponent<NObject>();

            // A joint created by the network gets the same limits and drive, re-attaches a
            // detached leaf to the trunk top and silences the detach sound.
            nObject.OnNetworkCreatedJoint += (ConfigurableJoint joint) =>
            {
                leafJoint = joint;
                ApplyLeafJointProperties();

                if (transform.parent == null)
                {
                    transform.parent = parentTree.TrunkTopRigidbody.transform;
                }

                audioSource.Stop();
            };

            nObject.OnNetworkDestroyedJoint += (JointInfo info) =>
            {
                OnLeafJointDestroyed();
            };


            foreach (GrabModifier grabModifier in playerGrabModifiers)
            {
                if (treeOnPlayerAxis)
				{
                    grabModifier.CanBeGrabbed = leafIsInPlayerAxis;
                }
                else
				{
                    grabModifier.CanBeGrabbed = true;
				}
            }
        }

		private void FixedUpdate()
		{
            // Leaves that cannot break skip everything below, including the detection of a missing
            // joint.
            if (!isBreakable)
            {
                return;
            }

            bool leafJointExists = leafJoint != null;

            // Leaf was detached
            if (!leafJointExists && leafJointExistedLastFrame)
            {
                OnLeafJointDestroyed();
            }

            // Leaf still attached to tree

            if (leafJointExists)
            {
                // Only apply break torque after X secs
                if (timeSinceReset < BreakableTime)
				{
                    timeSinceReset += Time.fixedDeltaTime;

                    if (timeSinceReset >= BreakableTime)
					{
                        leafJoint.breakTorque = LeafJoint_BreakTorque;
                    }
					else
					{
                        leafJoint.breakTorque = Mathf.Infinity;
                    }
				}

				// Stop audio if still playing
				if (audioSource.isPlaying)
				{
					audioSource.Stop();
				}
            }

            leafJointExistedLastFrame = leafJointExists;
        }

		public void ResetLeaf()
        {
            // The joint is rebuilt before the pose recorder restores the body.
            RegenerateLeafJoint();
            restPoseRecorder.Restore(Rigidbody);
            foreach (GrabModifier grabModifier in playerGrabModifiers)
            {
                // Same grab rule as in Awake: leaves of off-plane trees are always grabbable, and
                // leaves of on-plane trees only when on the player axis.
                grabModifier.CanBeGrabbed = !treeOnPlayerAxis || leafIsInPlayerAxis;
            }
            audioSource.Stop();
            timeSinceReset = 0f;
        }

        private void RegenerateLeafJoint()
        {
            // DestroyImmediate removes the old joint at once, so the AddComponent below does not
            // leave two joints on the leaf until the end of the frame.
            if (TryGetComponent<ConfigurableJoint>(out leafJoint))
            {
                DestroyImmediate(leafJoint);
            }
            leafJoint = null;

            // Cleared so the rebuilt leaf does not keep motion from before the reset.
            Rigidbody.velocity = Vector3.zero;
            Rigidbody.angularVelocity = Vector3.zero;

            var _transform = transform;
			_transform.parent = parentTree.TrunkTopRigidbody.transform;
			_transform.localPosition = defaultLocalPos;
            _transform.localRotation = defaultLocalRot;

			leafJoint = gameObject.AddComponent<ConfigurableJoint>();
            leafJoint.autoConfigureConnectedAnchor = false;
            leafJoint.connectedBody = parentTree.TrunkTopRigidbody;
            leafJoint.anchor = Vector3.zero;
            leafJoint.connectedAnchor = defaultConnectedAnchor;
            // Infinite limits let the new joint survive the grace period; FixedUpdate sets the
            // real break torque after BreakableTime.
            leafJoint.breakForce = Mathf.Infinity;
            leafJoint.breakTorque = Mathf.Infinity;

            ApplyLeafJointProperties();
        }

        private void ApplyLeafJointProperties()
		{
            // Don't allow changes to transform to affect joint anchor/connectedAnchor
            leafJoint.anchor = Vector3.zero;
            leafJoint.connectedAnchor = defaultConnectedAnchor;

			// Configure angular limits
			leafJoint.xMotion = ConfigurableJointMotion.Locked;
            leafJoint.yMotion = ConfigurableJointMotion.Locked;
            leafJoint.zMotion = ConfigurableJointMotion.Locked;

            // Only Z rotation is left free, and only within the ±LeafJoint_Limit degrees set
            // below.
            leafJoint.angularXMotion = ConfigurableJointMotion.Locked;
            leafJoint.angularYMotion = ConfigurableJointMotion.Locked;
            leafJoint.angularZMotion = ConfigurableJointMotion.Limited;

            // Ensure preprocessing is NOT enabled
            leafJoint.enablePreprocessing = false;

            // Z axis
            SoftJointLimit temp = leafJoint.angularZLimit;
            temp.limit = LeafJoint_Limit;
            leafJoint.angularZLimit = temp;

            // In the default XY-and-Z drive mode, this drive acts on Y and Z rotation. With Y
            // locked, only the Z spring pulls the leaf back to its rest angle.
            JointDrive drive_YZ = leafJoint.angularYZDrive;
            drive_YZ.positionSpring = LeafJoint_Spring;
            drive_YZ.positionDamper = LeafJoint_Damper;
            leafJoint.angularYZDrive = drive_YZ;
        }

        private void OnLeafJointDestroyed()
        {
            leafJointExistedLastFrame = false;
            // Unparenting lets the leaf fall free instead of moving with the trunk.
            transform.parent = null;

            foreach (GrabModifier grabModifier in playerGrabModifiers)
            {
                // After a detach, grabbing follows leafIsInPlayerAxis alone, even for leaves of
                // off-plane trees.
                grabModifier.CanBeGrabbed = leafIsInPlayerAxis;
            }

            // The slight random pitch varies repeated detach sounds.
            audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.05f);
            audioSource.volume = 1f;
            audioSource.Play();
        }

        /// <summary>
        /// Unity calls this when the joint's break force or torque is exceeded.
        /// </summary>
        private void OnJointBreak(float breakForce)
        {
            OnLeafJointDestroyed();
        }
    }
}
