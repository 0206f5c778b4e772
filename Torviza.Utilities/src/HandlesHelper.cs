/*
 * Declares capsule and collider drawing helpers that take pose, size and colour arguments; both
 * method bodies are empty.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public static class HandlesHelper
    {
        public static void DrawWireCapsule(Vector3 _pos, Quaternion _rot, float _radius, float _height, Color _color)
        {
        }

        public static void DrawWireCollider(Collider c, Color color)
        {
        }
    }
}
