// Stand-in for Unity's ParticleSystemStopBehavior: whether stopping a particle system also clears its particles.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }
}
