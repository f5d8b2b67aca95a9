/*
 * Treats two vectors as equal when each axis differs by less than accuracy, 0.1 by default; 1.05
 * against 1 matches.
 */
using UnityEngine;

public static class Vector3Extension
{
    public static bool Approximately(this Vector3 vec, Vector3 other, float accuracy = 0.1f)
    {
        return (Mathf.Abs(vec.x - other.x) < accuracy &&
                Mathf.Abs(vec.y - other.y) < accuracy &&
                Mathf.Abs(vec.z - other.z) < accuracy);
    }
}
