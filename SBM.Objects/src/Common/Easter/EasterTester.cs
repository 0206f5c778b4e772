/*
 * In the editor only, copies the inspector flag into Easter.DebugIsEaster on Awake. A false value
 * also clears a period forced earlier.
 */
using UnityEngine;

namespace SBM.Objects.Common.Easter
{
    public class EasterTester : MonoBehaviour
    {
        [SerializeField] private bool debugIsEaster = false;

        private void Awake()
        {
            if (Application.isEditor)
            {
                Easter.DebugIsEaster = debugIsEaster;
            }
        }
    }
}
