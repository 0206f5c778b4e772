/*
 * Empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace SBM.Objects.World2.IceSled
{
    public class IceSled : MonoBehaviour
    {
    }
}
