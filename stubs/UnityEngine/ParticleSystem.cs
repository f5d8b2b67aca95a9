// Stand-in for the Unity engine, written for this project: a particle system that emits its bursts
// at its position on Play and ages its particles; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
        }

        // The modules write through to their system, as Unity's do.
        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
            public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
            public MinMaxCurve gravityModifier { get { return system.gravityModifier; } set { system.gravityModifier = value; } }
            public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem system;
            public float arc { get { return system.arc; } set { system.arc = value; } }
            public MeshRenderer meshRenderer { get { return system.shapeRenderer; } set { system.shapeRenderer = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public int burstCount { get { return system.bursts.Length; } }
            public int GetBursts(Burst[] bursts)
            {
                Array.Copy(system.bursts, bursts, Math.Min(bursts.Length, system.bursts.Length));
                return system.bursts.Length;
            }
            public void SetBursts(Burst[] bursts) { system.bursts = (Burst[])bursts.Clone(); }
        }

        MinMaxCurve startLifetime = 5f, startSize = 1f, startSpeed = 5f, gravityModifier = 0f;
        int maxParticles = 1000;
        float arc = 360f;
        MeshRenderer shapeRenderer;
        Burst[] bursts = new Burst[0];
        public bool playOnAwake;
        [NonSerialized] List<Particle> particles = new List<Particle>();
        [NonSerialized] bool playing;
        [NonSerialized] float elapsed;

        public MainModule main { get { return new MainModule { system = this }; } }
        public ShapeModule shape { get { return new ShapeModule { system = this }; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
        public bool isPlaying { get { return playing; } }
        public float time { get { return elapsed; } }
        public int particleCount { get { return particles.Count; } }

        internal void Awake()
        {
            if (playOnAwake) Play();
        }

        /// <summary>Emits every burst's count at the system's position.</summary>
        public void Play()
        {
            playing = true;
            elapsed = 0f;
            foreach (Burst burst in bursts)
                for (int i = 0; i < burst.maxCount && particles.Count < maxParticles; i++)
                    particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime.constant });
        }

        public void Stop() { playing = false; }

        public int GetParticles(Particle[] destination)
        {
            int n = Math.Min(destination.Length, particles.Count);
            particles.CopyTo(0, destination, 0, n);
            return n;
        }

        public void SetParticles(Particle[] source, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < source.Length; i++) particles.Add(source[i]);
        }

        /// <summary>A particle whose remaining lifetime reached 0 dies; the others age by dt.</summary>
        internal void Simulate(float dt)
        {
            if (playing) elapsed += dt;
            // Unlike Unity, particles never move here: velocity, startSpeed and gravityModifier
            // are not applied to their positions. Only their lifetimes change.
            particles.RemoveAll(p => p.remainingLifetime <= 0f);
            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                particles[i] = p;
            }
        }
    }
}
