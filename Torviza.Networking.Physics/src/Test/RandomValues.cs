/*
 * Random value helpers for the serialization tests, all drawn from UnityEngine.Random, so they
 * share its global random state.
 */
using UnityEngine;

namespace Torviza.Networking.Physics.Test
{
    internal static class RandomValues
    {
        public static byte Byte()
        {
            // The int overload of Random.Range excludes its upper bound, so this yields 0 to 254;
            // UShort likewise yields 0 to 65534, and Int never returns int.MaxValue.
            return (byte)UnityEngine.Random.Range(byte.MinValue, byte.MaxValue);
        }

        public static ushort UShort()
        {
            return (ushort)UnityEngine.Random.Range(ushort.MinValue, ushort.MaxValue);
        }

        public static int Int()
        {
            return UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        }

        public static float Float()
        {
            return UnityEngine.Random.Range(float.MinValue, float.MaxValue);
        }

        public static float UnitFloat()
        {
            return UnityEngine.Random.Range(0f, 1f);
        }

        public static bool Bool()
        {
            // Range(0, 2) returns 0 or 1, so true and false are equally likely.
            return UnityEngine.Random.Range(0, 2) > 0;
        }

        public static Vector3 Vector3()
        {
            return new Vector3(Float(), Float(), Float());
        }

        public static Vector3 UnitVector3()
        {
            return new Vector3(UnitFloat(), UnitFloat(), UnitFloat());
        }

        public static Quaternion Quaternion()
        {
            return UnityEngine.Quaternion.Euler(Float(), Float(), Float());
        }
    }
}
