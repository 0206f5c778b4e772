/*
 * Declares an empty component with no fields, methods or behaviour.
 */
using UnityEngine;

namespace SBM.Objects.World5
{
    public class Spotlight : MonoBehaviour
    {
        
    }
}
