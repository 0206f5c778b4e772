// Stand-in for Rewired's Controller: a device whose element states the run sets.
using System.Collections.Generic;

namespace Rewired
{
    public abstract partial class Controller
    {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public ControllerType type { get; protected set; }

        internal abstract float GetValue(string element);
        internal abstract bool GetDown(string element);
        internal abstract bool GetUp(string element);
        internal abstract IEnumerable<string> ElementsDown();

        internal static bool IsPressed(float value) => value >= 0.5f || value <= -0.5f;
    }
}
