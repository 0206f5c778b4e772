// Stand-in for Unity's ParticleSystemRenderer: the renderer of a particle system; draws nothing.
namespace UnityEngine
{
    public sealed partial class ParticleSystemRenderer : Renderer
    {
    }
}
