using UnityEngine;
using System;

namespace Torviza.Utilities
{
    public sealed class Mathfx
    {
		[System.Serializable]
		public enum Interpolation { Hermite = 0, Sinerp, Coserp, Berp, Clerp, SmootherStep };

		/// <summary>
		/// Rises over the first half of t and falls over the second, with t clamped to [0,1]. For
		/// example, t=0.25 runs rise at 0.5, t=0.5 reaches upper, and t=1 returns to lower.
		/// </summary>
		public static float Pulse(Interpolation rise, Interpolation fall, float lower, float upper, float t)
        {
			t = Mathf.Clamp01 (t);
			
			if(t <= 0.5f)
            {
				t *= 2;
				return Interpolate (rise, lower, upper, t);
			}
            else
            {
				// Maps t from (0.5,1] onto [0,1) in reverse, so the fall curve runs from upper
				// back to lower. For example, t=0.75 gives 0.5.
				t = 1.0f - 2f * (t - 0.5f);
				return Interpolate (fall, lower, upper, t);
			}

		}
		
		public static Vector3 Pulse(Interpolation rise, Interpolation fall, Vector3 lower, Vector3 upper, float t)
        {
			return new Vector3(
				Pulse (rise, fall, lower.x, upper.x, t),
				Pulse (rise, fall, lower.y, upper.y, t),
				Pulse (rise, fall, lower.z, upper.z, t)
			);
		}
		
		/// <summary>
		/// An enum value not listed leaves the result at 0. Clerp does not clamp t, but the other
		/// modes do.
		/// </summary>
		public static float Interpolate(Interpolation interpType, float a, float b, float t)
        {
            float result = 0;
            switch(interpType)
            {
            	case Interpolation.Hermite:
            		result = Mathfx.Hermite(a, b, t);
            		break;
            	case Interpolation.Sinerp:
            		result = Mathfx.Sinerp(a, b, t);
            		break;
            	case Interpolation.Coserp:
            		result = Mathfx.Coserp(a, b, t);
            		break;
            	case Interpolation.Berp:
            		result = Mathfx.Berp(a, b, t);
            		break;
            	case Interpolation.Clerp:
            		result = Mathfx.Clerp(a, b, t);
            		break;
            	case Interpolation.SmootherStep:
            		result = Mathf.Lerp(a, b, t * t * t * (t * (6f * t - 15f) + 10f));
            		break;
            }

            return result;
        }
        public static Vector3 Interpolate(Interpolation interpType, Vector3 a, Vector3 b, float t)
        {
            Vector3 result = Vector3.zero;
            switch(interpType)
            {
            	case Interpolation.Hermite:
            		result = Mathfx.Hermite(a, b, t);
            		break;
            	case Interpolation.Sinerp:
            		result = Mathfx.Sinerp(a, b, t);
            		break;
            	case Interpolation.Coserp:
            		result = Mathfx.Coserp(a, b, t);
            		break;
            	case Interpolation.Berp:
            		result = Mathfx.Berp(a, b, t);
            		break;
            	case Interpolation.Clerp:
            		result = Mathfx.Clerp(a, b, t);
            		break;
            	case Interpolation.SmootherStep:
            		result = new Vector3(Interpolate(interpType, a.x, b.x, t), Interpolate(interpType, a.y, b.y, t), Interpolate(interpType, a.z, b.z, t));
            		break;
            }

            return result;
        }

        /*
         *	Hermite Lerp
         *
         *	The smoothest, which seems to be equivalent to Slerp, at least by visual inspection.
         *
         *	And definitely smoother than Lerp. Cubic acceleration and deceleration.
         *
         * */

        public static float Hermite(float start, float end, float t)
        {
            // Uses the smoothstep weight 3t²-2t³. For example, t=0.25 gives 0.15625 and t=0.5
            // gives 0.5.
            return Mathf.Lerp(start, end, t * t * (3.0f - 2.0f * t));
        }
        public static Vector2 Hermite(Vector2 start, Vector2 end, float t)
        {
            return new Vector2(Hermite(start.x, end.x, t), Hermite(start.y, end.y, t));
        }
        public static Vector3 Hermite(Vector3 start, Vector3 end, float t)
        {
            return new Vector3(Hermite(start.x, end.x, t), Hermite(start.y, end.y, t), Hermite(start.z, end.z, t));
        }
        public static Color Hermite(Color start, Color end, float t)
        {
            return new Color(Hermite(start.r, end.r, t), Hermite(start.g, end.g, t), Hermite(start.b, end.b, t), Hermite(start.a, end.a, t));   
        }
		
		/*
		 *	Sinerp
		 * 
		 * 	Even smoother than Hermite Interpolation. Starts and ends smoothly.
		 * 
		 * */
        public static float Sinerp(float start, float end, float t)
        {
            // The weight is sin(t·π/2): it starts fast and eases out. For example, t=0.5 gives
            // about 0.707.
            return Mathf.Lerp(start, end, Mathf.Sin(t * Mathf.PI * 0.5f));
        }
        public static Vector2 Sinerp(Vector2 start, Vector2 end, float t)
        {
            return new Vector2(Mathf.Lerp(start.x, end.x, Mathf.Sin(t * Mathf.PI * 0.5f)), Mathf.Lerp(start.y, end.y, Mathf.Sin(t * Mathf.PI * 0.5f)));
        }
        public static Vector3 Sinerp(Vector3 start, Vector3 end, float t)
        {
            return new Vector3(Mathf.Lerp(start.x, end.x, Mathf.Sin(t * Mathf.PI * 0.5f)), Mathf.Lerp(start.y, end.y, Mathf.Sin(t * Mathf.PI * 0.5f)), Mathf.Lerp(start.z, end.z, Mathf.Sin(t * Mathf.PI * 0.5f)));
        }
		
		/*
		 *	Coserp
		 * 
		 * 	Nice forY interpolation, between -1 and 1
		 * 
		 * */
        public static float Coserp (float start, float end, float t)
        {
            // The weight is 1-cos(t·π/2): it eases in and ends fast. For example, t=0.5 gives
            // about 0.293.
            return Mathf.Lerp(start, end, 1.0f - Mathf.Cos(t * Mathf.PI * 0.5f));
        }
        public static Vector2 Coserp(Vector2 start, Vector2 end, float t)
        {
            return new Vector2(Coserp(start.x, end.x, t), Coserp(start.y, end.y, t));
        }
        public static Vector3 Coserp(Vector3 start, Vector3 end, float t)
        {
            return new Vector3(Coserp(start.x, end.x, t), Coserp(start.y, end.y, t), Coserp(start.z, end.z, t));
        }
		
		/*
		 *	Berp
		 * 
		 * 	Log style. Could be used for brightness control and other things.
		 * */
		public static float Berp (float start, float end, float t)
        {
			t = Mathf.Clamp01(t);
			// The weight is 0 at t=0 and exactly 1 at t=1. In between it overshoots past end and
			// swings back. The result is not clamped, so it can leave the [start, end] range.
			t = (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
			return start + (end - start) * t;
		}
		public static Vector2 Berp (Vector2 start, Vector2 end, float t)
        {
			return new Vector2(Berp(start.x, end.x, t), Berp(start.y, end.y, t));
		}
		public static Vector3 Berp (Vector3 start, Vector3 end, float t)
        {
			return new Vector3(Berp(start.x, end.x, t), Berp(start.y, end.y, t), Berp(start.z, end.z, t));
		}

		/*
		 *	Smooth Step
		 * 
		 * */
		public static float SmoothStep (float x, float min, float max)
        {
			// Argument order is (x, min, max). If min equals max, the division is 0/0 and the
			// result is NaN. For example, x=0.25 in [0,1] gives 0.15625.
			x = Mathf.Clamp(x, min, max);
			float v1 = (x - min) / (max - min);
			float v2 = (x - min) / (max - min);
			return -2 * v1 * v1 * v1 + 3 * v2 * v2;
		}
         
		public static Vector2 SmoothStep (Vector2 vec, float min, float max)
        {
			return new Vector2(SmoothStep(vec.x, min, max), SmoothStep(vec.y, min, max));
		}
		public static Vector3 SmoothStep (Vector3 vec, float min, float max)
        {
			return new Vector3(SmoothStep(vec.x, min, max), SmoothStep(vec.y, min, max), SmoothStep(vec.z, min, max));
		}
		
		/*
		 *	Lerp (Unclamped)
		 * 
		 * 	Not sure why Unity doesn't have this. Not needed if you're clamping (which is what is done in Mathf.Lerp)
		 * 
		 * */
		public static float Lerp (float start, float end, float t)
        {
			// t is not clamped. For example, start 0, end 10 and t=1.5 give 15.
			return (1-t) * start + t * end;
		}
		
		/*
		 *	NearestPoint
		 * 
		 * 	Returns the nearest point on a line, given a point in space.
		 * */
		
		public static Vector3 NearestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			// Projects onto the infinite line, so the result may lie past either end. If the two
			// ends are equal, the direction normalizes to zero and lineStart is returned.
			Vector3 lineDirection = Vector3.Normalize(lineEnd-lineStart);
			float closestPoint = Vector3.Dot((point-lineStart), lineDirection);
			
			return lineStart + (closestPoint * lineDirection);
		
		}

		/*
		 *	NearestPointStrict
		 * 
		 * 	Returns the nearest point on a line, given a point in space, bound by the line's length.
		 * */

		public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 fullDirection = lineEnd-lineStart;
			Vector3 lineDirection = Vector3.Normalize(fullDirection);
			float closestPoint = Vector3.Dot((point-lineStart), lineDirection);
			 
			// The projected distance is clamped to [0, length]. For example, a line from (0,0,0)
			// to (10,0,0) with point (12,3,0) gives (10,0,0).
			return lineStart + (Mathf.Clamp(closestPoint, 0.0f, Vector3.Magnitude(fullDirection)) * lineDirection);
		}


		/*
		 *	Bounce
		 * 
		 * 	Bounce function useful for juicing movement.
		 * */

		public static float Bounce(float x)
		{
			// The (1-x) factor decays the amplitude to 0 at x=1. Abs keeps the result
			// non-negative.
			return Mathf.Abs (Mathf.Sin (6.28f * (x + 1f) * (x + 1f)) * (1f - x));
		}
		public static Vector2 Bounce(Vector2 vec)
		{
			return new Vector2 (Bounce (vec.x), Bounce (vec.y));
		}
		public static Vector3 Bounce(Vector3 vec)
		{
			return new Vector3 (Bounce (vec.x), Bounce (vec.y), Bounce (vec.z));
		}
		
		/*
		 * 	Other functions
		 * 
		 * 	Approximately, Clamp (for all variable types, including Vector 2 & 3)
		 * 
		 * */

        public static bool Approx(float val, float about, float range)
        {
            // The test is strict, so a difference exactly equal to range does not count.
            return ((Mathf.Abs(val - about) < range));
        }
        public static bool Approx(Vector3 val, Vector3 about, float range)
        {
            // Compares squared lengths so no square root is needed. A negative range squares to a
            // positive one here, while the float overload then always returns false.
            return (((val - about).sqrMagnitude) < range * range);
        }

		/*
		 *	Clerp - Circular Lerp - is like lerp but handles the wraparound from 0 to 360.
		 *  This is useful when interpolating eulerAngles and the object
		 *  crosses the 0/360 boundary.  The standard Lerp function causes the object
		 *  to rotate in the wrong direction and looks stupid. Clerp fixes that.
		 */
		public static float Clerp(float start, float end, float value)
        {
			float min = 0.0f;
			float max = 360.0f;
			float half = Mathf.Abs((max - min) / 2.0f);//half the distance between min and max
			float retval = 0.0f;
			float diff = 0.0f;

			// When the direct path spans more than 180 degrees, it goes the other way through
			// 0/360. For example, 350→10 at 0.5 gives 360 and 10→350 at 1 gives -10. The result is
			// not wrapped back into [0,360).
			if((end - start) < -half)
            {
				diff = ((max - start) + end) * value;
				retval = start + diff;
			}
            else if((end - start) > half)
            {
				diff = -((max - end) + start) * value;
				retval = start + diff;
			}
            else
            {
				retval = start + (end-start) * value;
			}

			return retval;

		}

		public static Vector3 Clerp (Vector3 start, Vector3 end, float value)
        {
			return new Vector3 (Clerp (start.x, end.x, value), Clerp (start.y, end.y, value), Clerp (start.z, end.z, value));
		}

		/*
		 *	maxStep - Like Lerp and Slerp but adds no smoothing
		 *  Moves from current position to target position by an amount. Use negative value to move away from target.
		**/
		public static float MoveTowards (float currentValue, float targetValue, float moveAmount)
        {
			// Steps by moveAmount without passing the target. Equal values are returned unchanged.
			// A negative amount moves away with no limit. For example, 0→1 by 0.3 gives 0.3.
			if(currentValue < targetValue)
            {
				currentValue = Mathf.Clamp(currentValue + moveAmount, float.NegativeInfinity, targetValue);
			}
            else if (currentValue > targetValue)
            {
				currentValue = Mathf.Clamp(currentValue - moveAmount, targetValue, float.PositiveInfinity);
			}

			return currentValue;
		}
    }
}
