// Stand-in for Unity's Shader: property names get ids, one per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    ids[name] = id = ids.Count + 1;
                }
                return id;
            }
        }
    }
}
