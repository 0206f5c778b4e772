using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Clips a polygon by a water surface line.
    /// </summary>
    public static class WaterPolygonClipping
    {
        private static Vector2[] result = new Vector2[16];

        /// <summary>
        /// Returns the part of the first polygonCount points of polygon that lies below the line
        /// from lineLeft to lineRight, keeping the winding. The returned array is shared and
        /// overwritten by the next call; only its first resultCount points belong to this one.
        /// </summary>
        public static Vector2[] GetIntersectedPolygon(Vector2[] polygon, int polygonCount, Vector2 lineLeft, Vector2 lineRight, out int resultCount)
        {
            if (result.Length < polygonCount * 2)
            {
                result = new Vector2[polygonCount * 2];
            }

            resultCount = 0;
            Vector2 line = lineRight - lineLeft;
            for (int i = 0; i < polygonCount; i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[(i + 1) % polygonCount];
                // Negative when the point is below (right of) the line's direction.
                float sideA = line.x * (a.y - lineLeft.y) - line.y * (a.x - lineLeft.x);
                float sideB = line.x * (b.y - lineLeft.y) - line.y * (b.x - lineLeft.x);

                if (sideA <= 0)
                {
                    result[resultCount++] = a;
                }
                if ((sideA < 0 && sideB > 0) || (sideA > 0 && sideB < 0))
                {
                    result[resultCount++] = a + (b - a) * (sideA / (sideA - sideB));
                }
            }
            return result;
        }
    }
}
