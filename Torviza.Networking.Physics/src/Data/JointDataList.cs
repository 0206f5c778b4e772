/*
 * Reusable list of joint states, one JointData per entry.
 */
using System;

namespace Torviza.Networking.Physics.Data
{
    [Serializable]
    public class JointDataList : RecycledList<JointData>
    {
        public JointDataList(int initialCapacity) : base(initialCapacity) { }
    }
}
