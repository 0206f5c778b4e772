/*
 * Approximates sine and cosine with 1024-entry lookup tables that the static constructor fills at
 * steps of 2π/1024. Inputs are wrapped into [0, 2π) and truncated to the table entry at or below
 * them, so results are quantized to that step rather than interpolated.
 */
using UnityEngine;

namespace Plugins.Torviza.Utilities
{
    public static class FastTrig
    {
        private const int LookupTableSize = 1024;
        private const float mconst = LookupTableSize / (Mathf.PI * 2);
        private static float[] mSin;
        private static float[] mCos;

        public static float Sin(float radians)
        {
            radians %= Mathf.PI * 2;
            if (radians < 0) radians += Mathf.PI * 2;
            // Example: 1.0 rad times 162.97 is 162.97, truncated to index 162, whose stored angle
            // is about 0.994 rad. The modulo maps an index of 1024, from an angle that wraps to
            // exactly 2π, back to 0.
            int index = (int)(radians * mconst) % LookupTableSize;
            return mSin[index];
        }

        public static float Cos(float radians)
        {
            radians %= Mathf.PI * 2;
            if (radians < 0) radians += Mathf.PI * 2;
            int index = (int)(radians * mconst) % LookupTableSize;
            return mCos[index];
        }

        static FastTrig()
        {
            float step = (2 * Mathf.PI) / LookupTableSize;
            float curAngle = 0.0f;

            mCos = new float[LookupTableSize];
            mSin = new float[LookupTableSize];

            for (int i = 0; i < LookupTableSize; i++)
            {
                mSin[i] = Mathf.Sin(curAngle);
                mCos[i] = Mathf.Cos(curAngle);
                curAngle += step;
            }
        }
    }
}
