// Stand-in for Unity's Camera: a perspective view along the object's +z axis; it projects points but renders nothing.
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        private float? aspectOverride;

        public float fieldOfView { get; set; } = 60f;

        public float aspect
        {
            get => aspectOverride ?? (float)Screen.width / Screen.height;
            set => aspectOverride = value;
        }

        /// <summary>Viewport x and y run 0..1 across the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float halfHeight = local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(
                0.5f + 0.5f * local.x / (halfHeight * aspect),
                0.5f + 0.5f * local.y / halfHeight,
                local.z);
        }
    }
}
