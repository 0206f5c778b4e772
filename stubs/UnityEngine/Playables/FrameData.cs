// Stand-in for Unity's FrameData: the frame information handed to a playable; no field is read.
namespace UnityEngine.Playables
{
    public partial struct FrameData
    {
    }
}
