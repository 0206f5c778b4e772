// The second process of the networking tests: a game that looks for the host's lobby and joins it from the
// "+connect_lobby <id>" argument, or else from an invitation. In "exchange" mode it exchanges TestMessages on the
// channel given, waits for an invite and leaves; in "stay" mode it stays until its session ends (a kick).
// Arguments: <mode> <channel> <TestRun value> [+connect_lobby <lobby id>]
using System;
using Torviza.Networking;
using Torviza.Networking.Steam;
using UnityEngine;
using static Tests.PeerKit;

namespace Tests.Networking
{
    public class TestMessage : NetworkData
    {
        public int Value;
        protected override void Serialize(ISerializer ser) => ser.Write(Value);
        protected override void Deserialize(IDeserializer deser) => Value = deser.Read<int>();
    }

    public static class Peer
    {
#if NETWORKING_PEER
        public static int Main(string[] args)
        {
            NetworkChannel channel = byte.Parse(args[1]);
            int run = int.Parse(args[2]);
            EngineHost.Reset();
            EngineHost.Boot();
            var service = new GameObject("Network").AddComponent<SteamService>();

            var list = Network.Service.FetchSessionList(Region.Worldwide, true, new SessionQueryFilter("TestRun", Compare.EqualTo, run));
            RunUntil(() => list.IsCompleted, 5);
            Console.WriteLine("FOUND " + string.Join(",", list.Result ?? new NetworkSessionId[0]));

            bool invited = false;
            service.OnSessionInvitationReceived += () => invited = true;
            if (Array.IndexOf(args, "+connect_lobby") >= 0) service.AcceptPreLaunchInvitation();
            else if (RunUntil(() => invited, 30)) service.AcceptLastInvitation();
            if (!RunUntil(() => Network.Session.Exists && Network.Session.MemberCount == 2, 30)) return Fail("JOIN");
            NetworkUserId host = Network.Session.HostId;
            Console.WriteLine("JOINED " + host);
            if (args[0] == "stay")
            {
                RunUntil(() => !Network.Session.Exists, 20);
                Console.WriteLine(Network.Session.Exists ? "STAYED" : "ENDED");
                return 0;
            }

            int received = 0;
            SessionBase.Instance.SubscribeToReceiveEvent<TestMessage>(host, channel,
                (sender, tick, data) => received = ((TestMessage)data).Value, false);
            var message = ScriptableObject.CreateInstance<TestMessage>();
            message.Value = 2;
            if (!RunUntil(() =>
                {
                    Network.Session.Send(host, channel, message);
                    return received == 1 && invited && Network.Session.GetMemberPing(host) > 0;
                }, 10)) return Fail($"EXCHANGE received={received} invited={invited}");
            Console.WriteLine("PING " + Network.Session.GetMemberPing(host));

            var end = Network.Session.EndAsync();
            RunUntil(() => end.IsCompleted && !Network.Session.Exists, 5);
            Console.WriteLine("LEFT");
            UnityEngine.Object.Destroy(service.gameObject);
            EngineHost.Frame();
            return 0;
        }
#endif

        public static string Program => PeerKit.Program("peer", "NetworkingPeer");
    }
}
