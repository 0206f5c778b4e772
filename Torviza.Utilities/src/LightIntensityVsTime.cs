/*
 * Sets a light's intensity each frame from a curve sampled at the elapsed time, which resets to
 * zero once it passes IntensityVsTime.Duration(), so the curve repeats.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class LightIntensityVsTime : MonoBehaviour
	{
		[SerializeField]
		AnimationCurve IntensityVsTime;
		
		Light light;
		
		float elapsed;


		void Start ()
		{
			light = GetComponent<Light>();
		}
		
		void Update ()
		{
			elapsed += Time.deltaTime;
			if (elapsed > IntensityVsTime.Duration())
			{
				elapsed = 0f;
			}
			
			light.intensity = IntensityVsTime.Evaluate(elapsed);
		}
	}
}
