/*
 * Editor tool that, when triggered from the inspector, stretches the rod's pad to a given length
 * and derives mass and kick force from that length.
 */
using Torviza.Utilities;
using SBM.Shared.Utilities;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class StiffRod : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] MeshSliceAndStretch Pad;
        const float PadOffset = 0.5f;
        const float MassPerLength = 0.4f;
        const float KickedForcePerMass = 10;

        [Header("Config")]
        [SerializeField] float length = 1;
        [SerializeField] bool autoCalculateMass = true;

        [Header("Regenerate")]
        [SerializeField] bool regenerateNow;


        void OnValidate()
        {
            if (!regenerateNow) return;
            else regenerateNow = false;

            Pad.Size = new Vector3(1, length, 1);
            // The pad hangs below the origin: a length of 2 puts its centre at -1.5.
            Pad.transform.localPosition = new Vector3(0, -length / 2 - PadOffset, 0);

            if (TryGetComponent<Rigidbody>(out var rb))
            {
                if (autoCalculateMass)
                {
                    // Mass is 0.4 per unit of length and kick force is 10 per unit of mass: length
                    // 5 gives mass 2 and force 20.
                    rb.mass = length * MassPerLength;
                }

                var addForceOnkicked = GetComponentInChildren<AddForceOnKicked>();
                addForceOnkicked.Force = KickedForcePerMass * rb.mass;
            }
        }
    }
}
