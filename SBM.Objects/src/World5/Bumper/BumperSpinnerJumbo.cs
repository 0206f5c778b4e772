/*
 * Sets up a spinning bumper: it shows or hides its child spikes per HasSpikes, both on inspector
 * edits and in Awake, keeps its own colliders from hitting the spike colliders, puts the centre of
 * mass at its origin and, when IsJointed, adds a joint that lets it turn about one axis only.
 */
using UnityEngine;

namespace SBM.Objects.World5.Bumper
{
    public class BumperSpinnerJumbo : MonoBehaviour
    {
        [Header("Physics Joint")]
        [SerializeField]
        private bool IsJointed;
        [SerializeField]
        private Rigidbody ConnectedBody;

        [Header("Spikes")]
        [SerializeField]
        private bool HasSpikes;
        private void OnValidate()
        {
            // The true argument also finds a spikes child that is currently inactive, so it can be
            // switched back on.
            Common.Spikes.Spikes spikes = GetComponentInChildren<Common.Spikes.Spikes>(true);
            spikes.gameObject.SetActive(HasSpikes);
        }

        private void Awake()
        {
            Common.Spikes.Spikes spikes = GetComponentInChildren<Common.Spikes.Spikes>(true);
            spikes.gameObject.SetActive(HasSpikes);
            // GetComponents reads only colliders on this object and on the spikes object itself,
            // not on their children; every pair between the two sets is ignored.
            Collider[] selfColliders = GetComponents<Collider>();
            Collider[] spikeColliders = spikes.GetComponents<Collider>();
            foreach (Collider selfCollider in selfColliders)
            {
                foreach (Collider spikeCollider in spikeColliders)
                {
                    Physics.IgnoreCollision(selfCollider, spikeCollider, true);
                }
            }
            //Set center of mass to something reasonable
            GetComponent<Rigidbody>().centerOfMass = Vector3.zero;
            //Setup connected joint
            if (IsJointed)
            {
                // A joint with a null ConnectedBody anchors to the world; all linear and angular
                // motion is locked except angular Z, so the body only spins about its origin.
                ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
                joint.anchor = Vector3.zero;
                joint.connectedBody = ConnectedBody;
                joint.xMotion = ConfigurableJointMotion.Locked;
                joint.yMotion = ConfigurableJointMotion.Locked;
                joint.zMotion = ConfigurableJointMotion.Locked;
                joint.angularXMotion = ConfigurableJointMotion.Locked;
                joint.angularYMotion = ConfigurableJointMotion.Locked;
                joint.angularZMotion = ConfigurableJointMotion.Free;
            }
        }
    }
}
