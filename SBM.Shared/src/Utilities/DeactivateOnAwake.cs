/*
 * Deactivates its GameObject as soon as Unity calls Awake on it.
 */
namespace SBM.Shared.Utilities
{
    using UnityEngine;

    public class DeactivateOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            // While inactive, the object's components receive no Update calls.
            gameObject.SetActive(false);
        }
    }
}
