// Stand-in for Unity's Collider2D: only named by 2D message handlers.
namespace UnityEngine
{
    public partial class Collider2D : Behaviour { }
}
