namespace Torviza.Networking
{
    /// <summary>
    /// A networking message which can be sent/received a couple times from a session
    /// member when they are leaving the session. Good for not leaving other members in
    /// the lurch; instead the session can confirm that the member was able to send the
    /// disconnect signal.
    /// </summary>
    class DisconnectSignal : NetworkData
    {
        protected override void Serialize(ISerializer ser) { }
        protected override void Deserialize(IDeserializer deser) { }
    }
}
