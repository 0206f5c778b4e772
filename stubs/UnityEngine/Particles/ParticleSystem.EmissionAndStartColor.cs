// Stand-in for Unity's ParticleSystem: the emission module, stop action and start colour that the game sets; kept as settings.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;
        private ParticleSystemStopAction stopAction;
        /// <summary>
        /// Until set, this is the default struct with both colours (0, 0, 0, 0), whereas Unity's
        /// start colour defaults to white.
        /// </summary>
        private MinMaxGradient startColor;

        public EmissionModule emission => new EmissionModule(this);

        public void Play(bool withChildren)
        {
            foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }) system.Play();
        }

        public partial struct MainModule
        {
            public ParticleSystemStopAction stopAction { get => system.stopAction; set => system.stopAction = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        /// <summary>Writes through to its system, as Unity's modules do.</summary>
        public partial struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        public partial struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            /// <summary>
            /// Sets no mode, unlike Unity, whose two-colour constructor selects TwoColors.
            /// </summary>
            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }
        }
    }

    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
}
