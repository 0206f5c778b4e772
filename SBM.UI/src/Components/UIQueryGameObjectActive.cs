/*
 * Raises one of two UnityEvents depending on whether the target GameObject is active.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components
{
public class UIQueryGameObjectActive : MonoBehaviour
{
    [SerializeField]
    private GameObject target;

    [SerializeField]
    private UnityEvent onQueryTargetIsActive;

    [SerializeField]
    private UnityEvent onQueryTargetIsInactive;

    public void Query()
    {
        // activeInHierarchy is false when any parent is inactive, even if the target's own flag is
        // set.
        if (target.activeInHierarchy)
        {
            onQueryTargetIsActive?.Invoke();
        }
        else
        {
            onQueryTargetIsInactive?.Invoke();
        }
    }
}
}
