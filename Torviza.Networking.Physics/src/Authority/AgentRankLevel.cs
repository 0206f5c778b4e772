namespace Torviza.Networking.Physics.Authority
{
    /// <summary> When two agents claim the same NObject, the higher rank keeps it. </summary>
    public enum AgentRankLevel : byte
    {
        Low,
        Medium,
        High
    }
}
