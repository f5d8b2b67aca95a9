/*
 * Static helpers that compute a blended four-point path and end a particle system's live
 * particles.
 */
using UnityEngine;

public class ParticleTools : MonoBehaviour
{

    /// <summary>
    /// Blends the v1→v2→v4 and v1→v3→v4 paths. t = 0 gives v1, and t = 1 gives v4.
    /// </summary>
    public static Vector3 GetPoint(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float t)
    {
        // At t = 0.5 each control point weighs 0.25, which gives the average of v1 to v4.
        return Vector3.Lerp(
            Vector3.Lerp(Vector3.Lerp(v1, v2, t), Vector3.Lerp(v2, v4, t), t),
            Vector3.Lerp(Vector3.Lerp(v1, v3, t), Vector3.Lerp(v3, v4, t), t),
            t);
    }

    public static void ResetParticles(ParticleSystem ps)
    {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];

        ps.GetParticles(particles);

        for (int i = 0; i < particles.Length; i++)
        {
            // Zero remaining lifetime makes the system drop each copied particle on its next
            // update.
            particles[i].remainingLifetime = 0;
        }

        ps.SetParticles(particles, particles.Length);
    }
}
