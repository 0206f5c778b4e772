// Stand-in for Unity's PlayableAsset: an asset that builds a playable for a graph.
namespace UnityEngine.Playables
{
    public abstract partial class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}
