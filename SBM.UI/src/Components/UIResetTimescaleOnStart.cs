/*
 * Restores normal game speed by setting Time.timeScale to 1 at start.
 */
using UnityEngine;

namespace SBM.UI.Components
{
public class UIResetTimescaleOnStart : MonoBehaviour
{
    private void Start()
    {
        Time.timeScale = 1f;
    }
}
}
