// Stand-in for Unity's ParticleSystem (UnityEngine): no particles, only whether it plays and is alive (not once
// stopped), and its emission rate.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        float _rateOverTimeMultiplier = 1f;
        [NonSerialized] bool _playing;
        [NonSerialized] bool _alive;

        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => _playing;

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) p._playing = p._alive = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // stopBehavior is ignored and IsAlive turns false at once; in Unity, StopEmitting
            // leaves live particles until they expire.
            foreach (var p in Systems(withChildren)) p._playing = p._alive = false;
        }

        // Unity leaves a simulated system paused.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var p in Systems(withChildren))
            {
                p._alive |= restart;
                p._playing = false;
            }
        }

        public bool IsAlive(bool withChildren = true) => Array.Exists(Systems(withChildren), p => p._alive);

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct EmissionModule
        {
            readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public float rateOverTimeMultiplier
            {
                get => _system._rateOverTimeMultiplier;
                set => _system._rateOverTimeMultiplier = value;
            }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }
}
