// Stand-in for Unity's Animator: no controller runs; it holds the state of each layer that Play sets (the controller's part, played by the run).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public void Play(string stateName, int layer = 0) => states[layer] = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(states.TryGetValue(layerIndex, out string name) ? name : null);
    }
}
