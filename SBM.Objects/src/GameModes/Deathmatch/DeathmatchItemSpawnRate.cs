/*
 * Spawn rate choices for deathmatch items, ranging from Off to Fast.
 */
namespace SBM.Objects.GameModes.Deathmatch
{
    public enum DeathmatchItemSpawnRate
    {
        Off,
        Slow,
        Normal,
        Fast
    }
}
