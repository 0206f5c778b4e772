// Stand-in for Unity's Cursor: keeps the mouse cursor's lock state; there is no mouse.
namespace UnityEngine
{
    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode { None, Locked, Confined }
}
