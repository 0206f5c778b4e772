// Stand-in for Unity's ParticleSystemForceField: a component the scene switches on and off; particles are not simulated.
namespace UnityEngine
{
    public partial class ParticleSystemForceField : Behaviour
    {
    }
}
