using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
    internal delegate void OnDataReceived(NetworkUserId sender, TickNumber tick, NetworkData data);

    /// <summary>
    /// Takes packets which have been delivered to us from the service, deserializes
    /// them, stores their relevant data, and eventually sends their data off when
    /// the user has called NetworkSession.Receive().
    /// 
    /// Session members contain a collection of receivers, where each receiver represents
    /// a distinct packet stream (containing a particular type of NetworkData, sent in
    /// a particular type of channel (either Reliable or Unreliable)).
    /// </summary>
    class Receiver : ScriptableObject
    {
        [SerializeField] private NetworkUserId sender = default;
        [SerializeField] private NetworkChannel channel = default;
        [SerializeField] private bool singlePacketPerFrame = false;
        [SerializeField] private TickNumber tickNumber = 0;
        [SerializeField] private float packetLoss = 0f;
        [SerializeField] private StatsList packetLossPercentStats = null;
        [SerializeField] private NetworkData data;
        private StatsList lastSecondPacketLossCountStats;

        private Type dataType;
        private bool receivedDataThisFrame = false;
        private static Serializer ser = new Serializer();

        internal event OnDataReceived OnReceived;

        internal NetworkChannel Channel => channel;
        internal NetworkUserId Sender => sender;
        internal TickNumber TickNumber => tickNumber;
        internal StatsList PacketLoss => packetLossPercentStats;

        private static List<Receiver> allReceivers = new List<Receiver>();
        internal static int Count => allReceivers.Count;

        private void Awake()
        {
            lastSecondPacketLossCountStats = new StatsList(1f);
            packetLossPercentStats = new StatsList(0f); // 0 secs means it's not time based,
            // we update it manually each tick
            allReceivers.Add(this);
        }

        private void OnDestroy()
        {
            allReceivers.Remove(this);
        }

        internal void BeginReceive()
        {
            receivedDataThisFrame = false;
        }

        internal void ReceiveBytes(TickNumber tick, byte[] bytes, int startIndex)
        {
            TickNumber lastTick = tickNumber;
            TickNumber receivedTick = tick;

            //if we already received newer data, ignore this
            if (receivedTick < lastTick)
                return;

            tickNumber = receivedTick;

            if (data == null)
                data = ScriptableObject.CreateInstance(dataType) as NetworkData;

            ser.Deserialize(bytes, startIndex, data);

            // Update packet loss stats
            if (lastTick != 0
                && receivedTick > lastTick)
            {
                uint diff = receivedTick - lastTick - 1;
                if (diff > 0)
                    lastSecondPacketLossCountStats.Add(diff);

                int lostInTheLastSecond 
                    = (int)lastSecondPacketLossCountStats.CalculateSum(0f);
                int maxTicksInLastSecond = Network.Session.TicksPerSecond;
                packetLoss = (float)lostInTheLastSecond / maxTicksInLastSecond;
                packetLossPercentStats.Add(packetLoss);
            }

            receivedDataThisFrame = true;

            if (!singlePacketPerFrame)
                OnReceived?.Invoke(sender, tickNumber, data);
        }

        internal void EndReceive()
        {
            // This invokes the event on the EndReceive method so that it only gets called once per frame
            if (receivedDataThisFrame && singlePacketPerFrame)
                OnReceived?.Invoke(sender, tickNumber, data);
        }

        internal static Receiver Create<T>(NetworkUserId sender, NetworkChannel channel,
            bool singlePacketPerFrame) where T : NetworkData, new()
        {
            var receiver = ScriptableObject.CreateInstance<Receiver>();
            Type type = typeof(T);
            receiver.name = type.Name;
            receiver.sender = sender;
            receiver.channel = channel;
            receiver.dataType = type;
            receiver.singlePacketPerFrame = singlePacketPerFrame;
            return receiver;
        }

        internal static Receiver Get(int index) => allReceivers[index];
    }
}
