// Stand-in for Unity's Collision2D: a type that 2D contact messages carry; there is no 2D physics here.
namespace UnityEngine
{
    public partial class Collision2D
    {
    }
}
