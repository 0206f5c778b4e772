// Stand-in for Unity's Collider2D: a type that 2D contact messages carry; there is no 2D physics here.
namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
    }
}
