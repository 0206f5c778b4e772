/*
 * Stores a weakening fraction that the inspector keeps within 0 to 1.
 */
using UnityEngine;

namespace SBM.Shared
{
    public class JumpWeakener : MonoBehaviour
    {
        public float WeakenAmount;

        private void OnValidate()
        {
            WeakenAmount = Mathf.Clamp01(WeakenAmount);
        }
    }
}
