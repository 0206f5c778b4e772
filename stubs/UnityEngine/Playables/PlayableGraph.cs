// Stand-in for Unity's PlayableGraph: a graph handle; the nodes made on it do their own work.
namespace UnityEngine.Playables
{
    public partial struct PlayableGraph
    {
        public static PlayableGraph Create() => new PlayableGraph();
    }
}
