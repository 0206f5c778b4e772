/*
 * Names the two ragdoll dance variants, Main and Panic.
 */
namespace SBM.Objects.Menu.Ragdoll
{
    public enum DanceType
    {
        Main,
        Panic
    }
}
