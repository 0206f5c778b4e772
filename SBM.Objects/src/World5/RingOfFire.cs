/*
 * Sizes a shaft and ring in the editor and pulses a set of lights along a looping intensity curve.
 */
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class RingOfFire : MonoBehaviour
    {
        [Header("Objects")]
        [SerializeField] MeshCollider Shaft;
        [SerializeField] float ShaftHeight = 1f;
        [SerializeField] MeshCollider Ring;

        [Header("Fire Light")]
        [SerializeField] Light[] FireLights;
        [SerializeField] AnimationCurve TimeVsFireLightIntensity;
        
        float fireLightTimer = 0f;


        /// <summary>
        /// Runs on every inspector change, not just on request: the shaft is scaled to ShaftHeight
        /// and the ring is placed on top of it.
        /// </summary>
        void OnValidate()
        {
            Shaft.transform.localScale = new Vector3(1, ShaftHeight, 1);
            Ring.transform.localPosition = new Vector3(0, ShaftHeight, 0);
        }


        void Update()
        {
            fireLightTimer += Time.deltaTime;

            if (fireLightTimer >= TimeVsFireLightIntensity.Duration())
                fireLightTimer = 0;

            // Every light gets the same intensity each frame.
            foreach (var l in FireLights)
                l.intensity = TimeVsFireLightIntensity.Evaluate(fireLightTimer);
        }
    }
}
