/*
 * Serializable tuning values for reduction speed and attraction and absorption radii.
 */
using UnityEngine;

[System.Serializable]
public struct AbsorbParameters
{
    [Range(0.0f, 100.0f)]
    public float reductionSpeed;
    public float attractPower;
    public float attractRadius;
    public float absorbRadius;
}
