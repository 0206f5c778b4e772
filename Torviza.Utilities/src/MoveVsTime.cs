using UnityEngine;

namespace Torviza.Utilities
{
	public class MoveVsTime : MonoBehaviour
	{
        [SerializeField]
		private Vector3 axis = Vector3.right;
		[SerializeField]
		private AnimationCurve TimeVsPosition;
		[SerializeField]
		private bool UseUnscaledDeltaTime;
		[SerializeField]
		private bool AddToStartPosition = true;

		private Vector3 startPos;
		private float elapsed;

		private void Start()
		{
			startPos = transform.position;
		}

		private void Update()
		{
			elapsed += (UseUnscaledDeltaTime) ? Time.unscaledDeltaTime : Time.deltaTime;
			// Once elapsed passes Duration(), it resets to 0 and the curve loops from its start.
			// Any overshoot is dropped.
			elapsed = elapsed > TimeVsPosition.Duration() ? 0 : elapsed;
			var pos = TimeVsPosition.Evaluate(elapsed);

			// The exact unit vectors right, up and forward each set one component; any other
			// axis is scaled by the curve value. For the unit vectors the other two
			// components are set to 0, so they come only from startPos.
			if (axis == Vector3.right)
			{
				transform.position = new Vector3 (pos, 0, 0);
			}
			else if(axis == Vector3.up)
            {
				transform.position = new Vector3(0, pos, 0);
			}
			else if(axis == Vector3.forward)
            {
				transform.position = new Vector3(0, 0, pos);
			}
			else
			{
				transform.position = axis * pos;
			}

			// startPos is the world position captured in Start.
			transform.position += AddToStartPosition ? startPos : Vector3.zero;
		}
	}
}
