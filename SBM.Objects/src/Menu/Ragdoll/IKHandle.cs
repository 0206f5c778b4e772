using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// IKHandles are used to define positions in the IKRig handled by the ArmsIKController.
    /// </summary>
    public class IKHandle : MonoBehaviour
    {
        /// <summary>
        /// Reference to the handle object.
        /// </summary>
        [SerializeField]
        private Transform handle;

        [SerializeField]
        private IKPaths.LimbType limbType;
    }
}
