using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared
{
    /// <summary>
    /// Transfers grab and grab release events from THIS GameObject to another GameObject in the scene.
    /// This is used to re-call grab events on the correct game object in case they're transferred
    /// via a model-swap.
    /// </summary>
    public class TransferGrabEvents : MonoBehaviour, IGrabbable
    {
        public GameObject TransferTo;

        void IGrabbable.OnGrabbed(GameObject grabbedBy)
        {
            foreach (MonoBehaviour m in TransferTo.GetComponents(typeof(IGrabbable)))
            {
                ((IGrabbable)m).OnGrabbed(grabbedBy);
            }
        }

        void IGrabbable.OnGrabReleased(GameObject releasedBy)
        {
            foreach (MonoBehaviour m in TransferTo.GetComponents(typeof(IGrabbable)))
            {
                ((IGrabbable)m).OnGrabReleased(releasedBy);
            }
        }
    }
}
