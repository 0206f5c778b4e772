// Stand-in for Unity's Vector3: the SmoothDamp form without speed limit that runs on the frame's delta time.
namespace UnityEngine
{
    public partial struct Vector3
    {
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) =>
            SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
    }
}
