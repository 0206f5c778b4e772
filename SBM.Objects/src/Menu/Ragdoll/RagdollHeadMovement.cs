/*
 * Makes a ragdoll's head turn toward a random nearby point and hold it for a random time. A timer
 * picks a new point between the min and max offsets after a random interval. Each frame the head
 * rotation is slerped toward that point, over HeadMoveDuration.
 */
using UnityEngine;
using SBM.Shared;
using SBM.Shared.Interfaces;
using System;

namespace SBM.Objects.Menu.Ragdoll
{
    public class RagdollHeadMovement : MonoBehaviour
    {
        [SerializeField]
        private float MinTimeBetweenHeadDirChange = .5f;
        [SerializeField]
        private float MaxTimeBetweenHeadDirChange = 6;
        [SerializeField]
        private float HeadMoveDuration = 0.3f;

        [Header("Head")]
        [SerializeField] private GameObject RagdollHead;
        [SerializeField] private Vector3 MinHeadLookTargetPos;
        [SerializeField] private Vector3 MaxHeadLookTargetPos;
        private Vector3 randomHeadLookDir;

        private float nextHeadMoveTime;
        private float headMoveTimerElapsed;

        Vector3 headLookTargetPos;
        private void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(headLookTargetPos, .03f);
        }
        private void OnEnable()
        {
            RandomizeHeadLookDir();
            // The first head turn happens 1.5 seconds after enabling, and later turns use random
            // intervals.
            nextHeadMoveTime = 1.5f;
            headMoveTimerElapsed = 0f;
        }

        private void Update()
        {
            UpdateHeadMovement();
        }

        private void UpdateHeadMovement()
        {
            headMoveTimerElapsed += Time.deltaTime;
            if (headMoveTimerElapsed >= nextHeadMoveTime)
            {
                // Keeps the time past the old interval, so an interval of 1.5 and an elapsed time
                // of 1.52 leave 0.02. Because the modulo runs before the new interval is drawn,
                // the old interval is used.
                headMoveTimerElapsed %= nextHeadMoveTime;
                nextHeadMoveTime = UnityEngine.Random.Range(MinTimeBetweenHeadDirChange, MaxTimeBetweenHeadDirChange);

                RandomizeHeadLookDir();  
            }

            var tf = this.transform;
            // The random offset is applied along the local axes: x along up, y along negative
            // right and z along negative forward.
            headLookTargetPos = tf.position + tf.up * randomHeadLookDir.x + tf.right * -randomHeadLookDir.y + tf.forward * -randomHeadLookDir.z;
            // The blend factor grows from 0 to 1 over HeadMoveDuration, so with 0.3 it is 0.5
            // after 0.15 seconds. Slerping from the current rotation each frame makes the head
            // ease toward the target, and it reaches the target once the factor is 1.
            RagdollHead.transform.rotation = Quaternion.Slerp(RagdollHead.transform.rotation, Quaternion.LookRotation(headLookTargetPos - RagdollHead.transform.position, -tf.right), Mathf.Clamp01(headMoveTimerElapsed / HeadMoveDuration));
        }            

        private void RandomizeHeadLookDir()
        {
            randomHeadLookDir = new Vector3(UnityEngine.Random.Range(MinHeadLookTargetPos.x, MaxHeadLookTargetPos.x),
                                UnityEngine.Random.Range(MinHeadLookTargetPos.y, MaxHeadLookTargetPos.y),
                                UnityEngine.Random.Range(MinHeadLookTargetPos.z, MaxHeadLookTargetPos.z));
        }
    }
}
