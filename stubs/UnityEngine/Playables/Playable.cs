// Stand-in for Unity's Playable: a handle to a node of a playable graph; a script node carries its behaviour.
namespace UnityEngine.Playables
{
    public partial struct Playable
    {
        internal PlayableBehaviour behaviour;
    }
}
