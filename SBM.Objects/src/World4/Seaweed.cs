/*
 * Sways each seaweed bone about its local Z axis with its own sine wave, all sharing one running
 * clock.
 */
using UnityEngine;

namespace SBM.Objects.World4
{

    /// <summary>
    /// Controls sine wave movements of bones attached to the mesh.
    /// </summary>
    public class Seaweed : MonoBehaviour
    {
        [SerializeField] Transform[] Bones;

        [SerializeField] float SwayPeriod;
        [SerializeField] float[] BonesSwayPeriodOffset;
        [SerializeField] float[] BonesSwayAmplitude;

        float elapsed;

        private void Update()
        {
            elapsed += Time.deltaTime;

            for (int i = 0; i < Bones.Length; i++)
            {
                // SwayPeriod multiplies time, so larger values sway faster: 2 completes a cycle
                // every π seconds. Both per-bone arrays must be at least as long as Bones.
                float rot = BonesSwayAmplitude[i] * Mathf.Sin(SwayPeriod * elapsed + BonesSwayPeriodOffset[i]);
                Bones[i].transform.localEulerAngles = new Vector3(0, 0, rot);
            }
        }
    }
}
