/*
 * Turns automatic physics simulation back on when the object starts.
 */
using UnityEngine;

namespace SBM.UI.Components
{
public class UIResetPhysicsOnStart : MonoBehaviour
{
    private void Start()
    {
        Physics.autoSimulation = true;
    }
}
}
