/*
 * Loops an AnimationCurve of z angle over unscaled time, optionally offset by the z rotation the
 * object had at Start; x and y are left untouched.
 */
using UnityEngine;
using Torviza.Utilities;

namespace SBM.UI.Components
{
public class UIRotator : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve AngleVsTime;

    [SerializeField]
    private bool AddToStartingRotation = true;

    private float startingRot;
    private float elapsed;

    private void Start()
    {
        startingRot = transform.localEulerAngles.z;
    }

    private void Update()
    {
        elapsed += Time.unscaledDeltaTime;

        // Resetting to 0 discards any overshoot, so each loop restarts exactly at the curve's
        // first key.
        if (elapsed >= AngleVsTime.Duration())
            elapsed = 0f;

        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, AngleVsTime.Evaluate(elapsed) + (AddToStartingRotation ? startingRot : 0f));
    }
}
}
