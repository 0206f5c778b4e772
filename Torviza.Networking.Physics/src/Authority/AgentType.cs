namespace Torviza.Networking.Physics.Authority
{
    /// <summary> A Local agent is simulated here and sends its auth chains; a Remote one is another member's. </summary>
    public enum AgentType : byte
    {
        Local,
        Remote
    }
}
