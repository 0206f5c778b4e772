/*
 * Bobs the object up and down by a looping height curve, offset from the local position saved in
 * Awake.
 */
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class W5_Crowd : MonoBehaviour
    {
        [SerializeField] AnimationCurve upDownAnim;
        [SerializeField] float normalizedStartTime;

        float elapsed_UpDownAnim;
        Vector3 startPosition;


        void Awake()
        {
            startPosition = transform.localPosition;
            // The start value is used as seconds here, wrapped into the curve's duration.
            elapsed_UpDownAnim = normalizedStartTime % upDownAnim.Duration();
        }

        
        void LateUpdate()
        {
            elapsed_UpDownAnim += Time.deltaTime;
            var duration = upDownAnim.Duration();
            if (elapsed_UpDownAnim > duration) elapsed_UpDownAnim %= duration;
            var height = upDownAnim.Evaluate(elapsed_UpDownAnim);
            // The height is added to the saved position each frame, so other changes to local
            // position are overwritten.
            transform.localPosition = startPosition + new Vector3(0, height, 0);
        }
    }
}
