/*
 * Identifies the left and right hand and elbow ragdoll limbs.
 */
namespace SBM.Objects.Menu.Ragdoll
{
    public enum LimbType
    {
        Hand_L,
        Hand_R,
        Elbow_L,
        Elbow_R
    }
}
