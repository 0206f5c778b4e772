// Stand-in for Unity's Input: the keyboard, whose keys the run presses and releases with SetKey (stand-in-only).
// A change shows as Down/Up until the end of the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> held = new();
        private static readonly Dictionary<KeyCode, int> changedFrame = new();

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (held.Contains(key) == pressed) return;
            if (pressed) held.Add(key); else held.Remove(key);
            changedFrame[key] = Time.frameCount;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && Changed(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && Changed(key);

        private static bool Changed(KeyCode key) =>
            changedFrame.TryGetValue(key, out int f) && f <= Time.frameCount && Time.frameCount <= f + 1;
    }
}
