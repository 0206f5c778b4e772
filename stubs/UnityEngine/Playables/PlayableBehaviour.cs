// Stand-in for Unity's PlayableBehaviour: the script of a playable node; a run drives its callbacks.
namespace UnityEngine.Playables
{
    public abstract partial class PlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }
}
