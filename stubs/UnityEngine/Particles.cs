// Stand-in for UnityEngine.ParticleSystem (Unity can't be had here): nothing is drawn. It keeps the values set on
// it (start color, size, speed, emission) and counts its particles on the game clock: from Play it emits
// emissionRate a second (for duration seconds, or until Stop when looping), Emit adds a burst, each particle lives
// startLifetime seconds, at most maxParticles live, Clear removes them. isPlaying is true from Play until Stop (or until duration passes
// when not looping); IsAlive while playing or while particles live.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            /// <summary>Seconds this particle has left; zero or less ends it (SetParticles).</summary>
            public float lifetime;
        }

        public Color startColor = Color.white;
        public float startSize = 1f;
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public int maxParticles = 1000;

        [NonSerialized] bool playing;
        [NonSerialized] float playedAt;
        [NonSerialized] float simulatedTo;
        [NonSerialized] float owed;
        [NonSerialized] List<float> deaths = new List<float>();

        /// <summary>Brings the particles up to the game clock: emission since the last look, the dead removed.</summary>
        void Simulate()
        {
            float now = Time.time;
            if (deaths == null) deaths = new List<float>();
            if (playing && enableEmission && emissionRate > 0f)
            {
                float end = loop ? now : Mathf.Min(now, playedAt + duration);
                float from = Mathf.Max(simulatedTo, playedAt);
                if (end > from)
                {
                    owed += (end - from) * emissionRate;
                    int count = (int)owed;
                    owed -= count;
                    for (int i = 0; i < count; i++) Add(from + (end - from) * (i + 1) / count + startLifetime);
                }
            }
            simulatedTo = now;
            deaths.RemoveAll(d => d <= now);
        }

        void Add(float death)
        {
            if (deaths.Count < maxParticles) deaths.Add(death);
        }

        /// <summary>This system, and with children those of its active children.</summary>
        List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> all = new List<ParticleSystem> { this };
            if (withChildren)
                foreach (Transform child in transform)
                    foreach (ParticleSystem ps in child.GetComponentsInChildren<ParticleSystem>())
                        if (!all.Contains(ps)) all.Add(ps);
            return all;
        }

        public bool isPlaying
        {
            get { return playing && (loop || Time.time < playedAt + duration); }
        }

        public int particleCount
        {
            get
            {
                Simulate();
                return deaths.Count;
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying) continue;
                ps.Simulate();
                ps.playing = true;
                ps.playedAt = Time.time;
                ps.simulatedTo = Time.time;
                ps.owed = 0f;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Simulate();
                ps.playing = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Simulate();
                ps.deaths.Clear();
            }
        }

        public void Emit(int count)
        {
            Simulate();
            for (int i = 0; i < count; i++) Add(Time.time + startLifetime);
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.isPlaying || ps.particleCount > 0) return true;
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            Simulate();
            int n = Math.Min(particles.Length, deaths.Count);
            for (int i = 0; i < n; i++) particles[i].lifetime = deaths[i] - Time.time;
            return n;
        }

        /// <summary>The live particles become the first size given; those with no lifetime left are gone.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            Simulate();
            deaths.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].lifetime > 0f) Add(Time.time + particles[i].lifetime);
        }
    }
}
