// Stand-in for Unity's ArticulationBody: only named by Collider.attachedArticulationBody.
namespace UnityEngine
{
    public partial class ArticulationBody : Behaviour { }
}
