// Stand-in for Unity's ParticleSystem: simulates no particles, only the emission timing (scaled time): it emits for main.duration (or until stopped, when looping) and is alive for main.startLifetime more.
namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        private bool started;
        private float startTime;
        private float stopTime = float.PositiveInfinity;
        private float duration = 5f;
        private bool looping = true;
        private MinMaxCurve startLifetime = 5f;

        public MainModule main => new MainModule(this);

        private float EmissionEnd => looping ? stopTime : Mathf.Min(stopTime, startTime + duration);

        public bool isPlaying => started && Time.time < EmissionEnd;

        public void Play()
        {
            if (!isPlaying)
            {
                started = true;
                startTime = Time.time;
                stopTime = float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Unlike Unity's Stop(), which by default also stops children, this stops only this
        /// system.
        /// </summary>
        public void Stop()
        {
            stopTime = Mathf.Min(stopTime, Time.time);
        }

        public bool IsAlive(bool withChildren = true)
        {
            // Unity counts live particles, but here being alive is only timed: a non-looping
            // system with duration 5 and lifetime 5, played at time 0, stays alive until time 10.
            if (started && Time.time < EmissionEnd + startLifetime.constant)
            {
                return true;
            }
            if (withChildren)
            {
                foreach (var child in GetComponentsInChildren<ParticleSystem>())
                {
                    if (child != this && child.IsAlive(false))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Writes through to its system, as Unity's modules do.</summary>
        public partial struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.looping; set => system.looping = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
        }

        public partial struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
