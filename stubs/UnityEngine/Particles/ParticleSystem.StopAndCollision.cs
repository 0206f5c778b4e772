// Stand-in for Unity's ParticleSystem: stopping with children and a stop behaviour, the collision module's radius scale.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        private float collisionRadiusScale = 1f;

        public CollisionModule collision => new CollisionModule(this);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
            {
                system.Stop();
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    system.Clear(false);
            }
        }

        public partial struct CollisionModule
        {
            private readonly ParticleSystem system;

            internal CollisionModule(ParticleSystem system) { this.system = system; }

            public float radiusScale { get => system.collisionRadiusScale; set => system.collisionRadiusScale = value; }
        }
    }
}
