/*
 * Marks a MenuCamera destination: the position comes from this transform, and the look-at point is
 * serialized.
 */
using SBM.Shared;
using UnityEngine;

namespace SBM.Shared.Cameras
{
  [System.Serializable]
  public class MenuCameraTarget : MonoBehaviour
  {
    [SerializeField] private Vector3 lookAtTarget;

    public Vector3 PosTarget { get { return transform.position; } }
    public Vector3 LookAtTarget { get { return lookAtTarget; } }
  }
}
