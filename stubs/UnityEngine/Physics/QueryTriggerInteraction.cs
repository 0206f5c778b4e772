// Stand-in for Unity's QueryTriggerInteraction: whether a query reports trigger colliders.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
}
