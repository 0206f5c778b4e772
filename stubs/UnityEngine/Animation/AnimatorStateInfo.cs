// Stand-in for Unity's AnimatorStateInfo: the name of a layer's current state.
namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        private readonly string name;

        internal AnimatorStateInfo(string name) { this.name = name; }

        public bool IsName(string name) => this.name == name;
    }
}
