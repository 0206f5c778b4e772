// Stand-in for Unity's WaitForFixedUpdate: a coroutine resumes after the next fixed step.
namespace UnityEngine
{
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
}
