// Stand-in for Unity's Camera: the main camera (the first enabled one tagged "MainCamera") and its clear colour.
namespace UnityEngine
{
    public partial class Camera
    {
        public Color backgroundColor { get; set; }

        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.isActiveAndEnabled && cam.CompareTag("MainCamera"))
                        return cam;
                return null;
            }
        }
    }
}
