/*
 * Reusable list of the authority declarations that one PhysicsData carries.
 */
using System;

namespace Torviza.Networking.Physics.Data
{
    [Serializable]
    internal class AuthDecList : RecycledList<AuthDec>
    {
        public AuthDecList(int initialCapacity) : base(initialCapacity) { }
    }
}
