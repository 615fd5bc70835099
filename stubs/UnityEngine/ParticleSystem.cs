// Stand-in for Unity's ParticleSystem: holds its settings and the particles the code sets; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // Modules write through to their particle system, as Unity's do.
        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }

            public Color startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
            /// <summary>
            /// The setter has no check here; Unity does not allow duration to change while the
            /// system is playing.
            /// </summary>
            public float duration { get { return m_ps.m_duration; } set { m_ps.m_duration = value; } }
            public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
            public int maxParticles { get { return m_ps.maxParticles; } set { m_ps.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }

            public bool enabled { get { return m_ps.m_emissionEnabled; } set { m_ps.m_emissionEnabled = value; } }
            public MinMaxCurve rate { get { return m_ps.m_rate; } set { m_ps.m_rate = value; } }
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 axisOfRotation;
            public float rotation;
            public float size;
            public float remainingLifetime;
            public float startLifetime;
            public Color32 startColor;
        }

        Color m_startColor = Color.white;
        float m_duration = 5f;
        bool m_loop = true;
        bool m_emissionEnabled = true;
        MinMaxCurve m_rate = new MinMaxCurve(10f);
        readonly List<Particle> m_particles = new List<Particle>();
        bool m_playing;
        float m_startTime;

        public int maxParticles = 1000;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool enableEmission { get { return m_emissionEnabled; } set { m_emissionEnabled = value; } }
        public float emissionRate { get { return m_rate.constantMax; } set { m_rate = new MinMaxCurve(value); } }
        public Color startColor { get { return m_startColor; } set { m_startColor = value; } }
        public float duration { get { return m_duration; } }
        public bool loop { get { return m_loop; } set { m_loop = value; } }

        public int particleCount { get { return m_particles.Count; } }
        public bool isPlaying { get { return m_playing; } }

        // Playback position in seconds of game time since Play.
        public float time { get { return m_playing ? Time.time - m_startTime : 0f; } set { m_startTime = Time.time - value; } }

        public void Play() { Play(true); }
        /// <summary>
        /// This always restarts time at 0, even when already playing; in Unity, Play on a playing
        /// system does nothing.
        /// </summary>
        public void Play(bool withChildren)
        {
            m_playing = true; m_startTime = Time.time;
            if (withChildren) ForChildren(ps => { ps.m_playing = true; ps.m_startTime = Time.time; });
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            m_playing = false;
            if (withChildren) ForChildren(ps => ps.m_playing = false);
        }

        /// <summary>
        /// Unlike Unity's Pause, only this system stops (no children), time reads 0 while paused,
        /// and a later Play restarts from 0 rather than resuming.
        /// </summary>
        public void Pause() { m_playing = false; }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            m_particles.Clear();
            if (withChildren) ForChildren(ps => ps.m_particles.Clear());
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particles.Count);
            m_particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) m_particles.Add(particles[i]);
        }

        void ForChildren(Action<ParticleSystem> a)
        {
            if (gameObject == null) return;
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) a(ps);
        }
    }
}
