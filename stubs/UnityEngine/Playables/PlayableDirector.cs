// Stand-in for Unity's PlayableDirector: holds the timeline's playback time, which the run sets or advances.
namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour
    {
        public double time { get; set; }
    }
}
