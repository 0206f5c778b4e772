// Stand-in for the SoftMasking plug-in's SoftMask: a component that marks its UI as masked; draws nothing.
using UnityEngine;

namespace SoftMasking
{
    public partial class SoftMask : MonoBehaviour
    {
    }
}
