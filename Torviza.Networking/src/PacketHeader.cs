using System.Runtime.InteropServices;
using UnityEngine;

namespace Torviza.Networking
{
    /// <summary>
    /// The header for every packet sent between session members. Tells the recepient
    /// which type of NetworkData has been sent, models the order of which it was sent,
    /// and which session and ID the sender is currently in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), System.Serializable]
    struct PacketHeader
    {
        [SerializeField] private NetworkSessionId sessionId;
        [SerializeField] private NetworkChannel channel;
        [SerializeField] private TickNumber tickNumber;

        public PacketHeader(NetworkSessionId sessionId, 
                            NetworkChannel channel, 
                            TickNumber tickNumber)
        {
            this.sessionId = sessionId;
            this.channel = channel;
            this.tickNumber = tickNumber;
        }

        public NetworkSessionId SessionId { get => sessionId; set => sessionId = value; }
        public NetworkChannel Channel { get => channel; set => channel = value; }
        public TickNumber TickNumber { get => tickNumber; set => tickNumber = value; }
    }
}
