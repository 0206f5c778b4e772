// Stand-in for Facepunch.Steamworks' SteamNetworking (P2P): packets go over UDP on 127.0.0.1, each prefixed with
// the sender's id. The port is STANDIN_STEAM_BASE_PORT (default 27300) plus the first free index. Packets from a
// user with no open session wait until the session request (raised in RunCallbacks) is accepted.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Steamworks
{
    public static partial class SteamNetworking
    {
        public static Action<SteamId> OnP2PSessionRequest;
        public static Action<SteamId, P2PSessionError> OnP2PConnectionFailed;

        private static Socket socket;
        private static readonly byte[] datagram = new byte[65536];
        private static readonly HashSet<ulong> open = new HashSet<ulong>();
        private static readonly Dictionary<ulong, List<byte[]>> waiting = new Dictionary<ulong, List<byte[]>>();
        private static readonly Queue<(ulong sender, byte[] data)> ready = new Queue<(ulong, byte[])>();
        private static readonly Dictionary<ulong, int> ports = new Dictionary<ulong, int>();

        internal static int Open()
        {
            int basePort = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_STEAM_BASE_PORT"), out int p) ? p : 27300;
            for (int i = 0; i < 100; i++)
            {
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    s.Bind(new IPEndPoint(IPAddress.Loopback, basePort + i));
                    socket = s;
                    return basePort + i;
                }
                catch (SocketException) { s.Dispose(); }
            }
            throw new Exception("No free UDP port from " + basePort);
        }

        internal static void CloseSocket()
        {
            socket?.Dispose();
            socket = null;
            open.Clear(); waiting.Clear(); ready.Clear(); ports.Clear();
        }

        internal static void Pump()
        {
            while (socket != null && socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
                int n = socket.ReceiveFrom(datagram, ref from);
                if (n < 8) continue;
                ulong sender = BitConverter.ToUInt64(datagram, 0);
                byte[] data = datagram.AsSpan(8, n - 8).ToArray();
                if (open.Contains(sender)) { ready.Enqueue((sender, data)); continue; }
                if (!waiting.TryGetValue(sender, out var list))
                {
                    waiting[sender] = list = new List<byte[]>();
                    SteamClient.Queue(() => OnP2PSessionRequest?.Invoke(sender));
                }
                list.Add(data);
            }
        }

        /// <summary>
        /// The channel argument is ignored here and in ReadP2PPacket and SendP2PPacket: all packets
        /// share one queue, while Steam keeps each channel apart.
        /// </summary>
        public static bool IsP2PPacketAvailable(int channel = 0)
        {
            Pump();
            return ready.Count > 0;
        }

        public static bool ReadP2PPacket(byte[] buffer, ref uint size, ref SteamId steamid, int channel = 0)
        {
            if (ready.Count == 0) return false;
            var (sender, data) = ready.Dequeue();
            int n = Math.Min(data.Length, buffer.Length);
            Array.Copy(data, buffer, n);
            size = (uint)n;
            steamid = sender;
            return true;
        }

        /// <summary>
        /// The send type is ignored: even Reliable packets go as single UDP datagrams with no
        /// resend or ordering, unlike Steam's reliable sends.
        /// </summary>
        public static bool SendP2PPacket(SteamId steamid, byte[] data, int length = -1, int nChannel = 0, P2PSend sendType = P2PSend.Reliable)
        {
            if (socket == null) return false;
            if (!ports.TryGetValue(steamid, out int port))
            {
                var rec = StandInStore.Read(StandInStore.UserPath(steamid));
                if (rec == null || !StandInStore.ProcessAlive(rec["pid"]))
                {
                    SteamClient.Queue(() => OnP2PConnectionFailed?.Invoke(steamid, P2PSessionError.DestinationNotLoggedIn));
                    return false;
                }
                ports[steamid] = port = int.Parse(rec["port"]);
            }
            if (length < 0) length = data.Length;
            byte[] packet = new byte[length + 8];
            BitConverter.GetBytes(SteamClient.SteamId.Value).CopyTo(packet, 0);
            Array.Copy(data, 0, packet, 8, length);
            socket.SendTo(packet, new IPEndPoint(IPAddress.Loopback, port));
            AcceptP2PSessionWithUser(steamid);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(SteamId user)
        {
            open.Add(user);
            if (waiting.Remove(user, out var list))
                foreach (var data in list) ready.Enqueue((user, data));
            return true;
        }

        public static bool CloseP2PSessionWithUser(SteamId user)
        {
            ports.Remove(user);
            return open.Remove(user) | waiting.Remove(user);
        }
    }
}
