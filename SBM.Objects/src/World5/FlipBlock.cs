/*
 * Flips a jointed block on a fixed schedule driven by world time and resets its rotation when the
 * world resets. Each physics step counts the flip intervals elapsed at WorldTime + timeOffset and
 * sets the joint's target Z angle to that count times degreesPerFlip, negated for Left, keeping
 * the current X and Y. The angular YZ spring then pulls the block there. In the editor,
 * spikesEnabled switches the spike objects.
 */
using Torviza.Utilities;
using UnityEngine;
using SBM.Shared;
using SBM.Shared.Interfaces;

namespace SBM.Objects.World5
{
    public class FlipBlock : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private float timeBetweenFlips;
        [SerializeField] private float timeOffset;
        [SerializeField] private float degreesPerFlip;
        [SerializeField] private float flipSpringForce;
        [SerializeField] private FlipDirection direction;
        
        [SerializeField] private GameObject[] spikes;
        [SerializeField] private bool[] spikesEnabled = new bool[4];
        
        private ConfigurableJoint joint;

        [System.Serializable]
        public enum FlipDirection { Right, Left }

        private void OnValidate()
        {
            if (Application.isPlaying) { return; }
            // Runs only outside play mode; each spikesEnabled entry switches the spike at the same
            // index.
            for (int i = 0; i < spikesEnabled.Length; i++) { spikes[i].SetActive(spikesEnabled[i]); }
        }

        private void Awake()
        {
            joint = GetComponent<ConfigurableJoint>();
        }

        private void FixedUpdate()
        {
            // The cast truncates: WorldTime 5, offset 0.5 and interval 2 give 2.75, so flip 2, a
            // target of 180° at 90 per flip.
            int currentFlipNum = (int)((GameManager.Instance.WorldTime + timeOffset) / timeBetweenFlips);
            Vector3 rotation = transform.localEulerAngles;
            joint.targetRotation = Quaternion.Euler(
                rotation.x, 
                rotation.y,
                currentFlipNum * degreesPerFlip * (direction == FlipDirection.Left ? -1 : 1));
            JointDrive jd = joint.angularYZDrive;
            // The spring is reapplied every step, so inspector changes take effect during play.
            jd.positionSpring = flipSpringForce;
            joint.angularYZDrive = jd;
        }

        void IWorldResettable.OnWorldReset()
        {
            // Resets the world rotation only; the flip target still follows WorldTime.
            transform.rotation = Quaternion.identity;
        }
    }
}
