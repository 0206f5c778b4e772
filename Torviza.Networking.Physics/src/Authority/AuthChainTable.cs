using System;
using Torviza.Networking.Physics.Utilities;

namespace Torviza.Networking.Physics.Authority
{
    /// <summary> The authority chains of one agent, indexed by auth chain index. </summary>
    [Serializable]
    internal class AuthChainTable : RecycledList<NList>
    {
        public AuthChainTable(int initialCapacity) : base(initialCapacity) { }

        public bool Contains(Objects.NObject n)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Contains(n)) return true;
            }

            return false;
        }
    }
}
