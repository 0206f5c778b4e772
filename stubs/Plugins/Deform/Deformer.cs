// Stand-in for the Deform plug-in's Deformer: the base of the deformers a Deformable holds.
using UnityEngine;

namespace Deform
{
    public abstract partial class Deformer : MonoBehaviour
    {
    }
}
