// Stand-in for Unity's ParticleSystem particles: emitted particles fly straight at their start speed and die after their lifetime (scaled time); they are brought up to date when read.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        private readonly List<Particle> particleList = new List<Particle>();
        private float simulatedTime;
        private int maxParticles = 1000;
        private MinMaxCurve startSpeed = 5f;
        private MinMaxCurve startSize = 1f;

        public int particleCount
        {
            get
            {
                Simulate();
                return particleList.Count;
            }
        }

        public void Emit(int count) => Emit(new EmitParams { position = transform.position }, count);

        /// <summary>
        /// Particles start at the given position and fly straight along transform.forward; Unity
        /// would apply the shape module's spread, and this stub ignores applyShapeToPosition.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            Simulate();
            for (int i = 0; i < count && particleList.Count < maxParticles; i++)
            {
                float lifetime = startLifetime.Evaluate();
                particleList.Add(new Particle
                {
                    position = emitParams.position,
                    velocity = transform.forward * startSpeed.Evaluate(),
                    startSize = startSize.Evaluate(),
                    startLifetime = lifetime,
                    remainingLifetime = lifetime,
                });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            Simulate();
            int count = Mathf.Min(particles.Length, particleList.Count);
            particleList.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Simulate();
            particleList.Clear();
            for (int i = 0; i < size; i++)
            {
                particleList.Add(particles[i]);
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
            {
                system.particleList.Clear();
            }
        }

        /// <summary>
        /// Particles move only when a member above calls this, by the scaled time since the last
        /// call, with no gravity or other modules; Unity updates them every frame.
        /// </summary>
        private void Simulate()
        {
            float dt = Time.time - simulatedTime;
            simulatedTime = Time.time;
            for (int i = particleList.Count - 1; i >= 0; i--)
            {
                var p = particleList[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0)
                {
                    particleList.RemoveAt(i);
                }
                else
                {
                    particleList[i] = p;
                }
            }
        }

        public partial struct MainModule
        {
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
        }

        public partial struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            private bool twoConstants;

            public MinMaxCurve(float min, float max)
            {
                constant = 0;
                constantMin = min;
                constantMax = max;
                twoConstants = true;
            }

            internal float Evaluate() => twoConstants ? Random.Range(constantMin, constantMax) : constant;
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }

            /// <summary>
            /// Returns startSize unchanged; Unity applies the size curves to it.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
            public Vector3 GetCurrentSize3D(ParticleSystem system) => new Vector3(startSize, startSize, startSize);
        }
    }
}
