// Stand-in for Unity's ScriptPlayable<T>: makes a playable node running a new T.
namespace UnityEngine.Playables
{
    public partial struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private Playable playable;

        /// <summary>
        /// The graph is ignored here; Unity adds the node to that graph.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph)
        {
            var script = new ScriptPlayable<T> { playable = new Playable { behaviour = new T() } };
            script.playable.behaviour.OnPlayableCreate(script.playable);
            return script;
        }

        public T GetBehaviour() => (T)playable.behaviour;

        public static implicit operator Playable(ScriptPlayable<T> script) => script.playable;

        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T> { playable = playable };
    }
}
