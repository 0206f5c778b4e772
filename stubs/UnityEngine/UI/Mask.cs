// Stand-in for Unity UI's Mask: marks its children as clipped to its graphic; clips nothing.
namespace UnityEngine.UI
{
    public partial class Mask : MonoBehaviour
    {
    }
}
