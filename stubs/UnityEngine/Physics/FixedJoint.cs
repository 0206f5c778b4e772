// Stand-in for Unity's FixedJoint: keeps its settings.
namespace UnityEngine
{
    public partial class FixedJoint : Joint { }
}
