// Stand-in for Unity's WaitForSeconds: a coroutine resumes once scaled Time.time has advanced by the seconds.
namespace UnityEngine
{
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
}
