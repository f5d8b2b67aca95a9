/*
 * Treats two quaternions as equal when x, y and z each differ by strictly less than accuracy; w is
 * not compared.
 */
using UnityEngine;

public static class QuaternionExtension
{
    public static bool Approximately(this Quaternion Q, Quaternion other, float accuracy)
    {
        return (Mathf.Abs(Q.x - other.x) < accuracy &&
                Mathf.Abs(Q.y - other.y) < accuracy &&
                Mathf.Abs(Q.z - other.z) < accuracy);
    }
}
