// Stand-in for Rewired's AxisRange: the part of an axis an action is mapped to.
namespace Rewired
{
    public enum AxisRange
    {
        Full
    }
}
