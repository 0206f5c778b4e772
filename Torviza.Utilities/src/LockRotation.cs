/*
 * Holds the object's world rotation at its Start value by writing it back every frame.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class LockRotation : MonoBehaviour
	{
		private Quaternion startRot;
		
		
		void Start ()
		{
			startRot = transform.rotation;
		}
		
		void Update ()
		{
			transform.rotation = startRot;
		}
	}
}
