/*
 * Debug drawing helpers built on Debug.DrawLine, whose lines last one frame by default.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    static class DebugUtils
    {
        // A small cross at the point, in the scene view.
        public static void DrawPoint(Vector3 point, Color color)
        {
            // Half the arm length, so each axis line spans 1 unit through the point.
            const float size = 0.5f;
            Debug.DrawLine(point - Vector3.right * size, point + Vector3.right * size, color);
            Debug.DrawLine(point - Vector3.up * size, point + Vector3.up * size, color);
            Debug.DrawLine(point - Vector3.forward * size, point + Vector3.forward * size, color);
        }
    }
}
