/*
 * Tests the networking layer: serializer and bit packing, packet splitting and joining, statistics
 * lists, receivers, and a Steam session hosted in this process, some of it with a second process
 * started from Peer.Program. Test components are driven as in the editor: Set writes serialized
 * fields, a frame or ContextMenu runs them, Get reads the results and CaptureLog gathers log text.
 * Session tests start with StartSteam and end with StopSteam, which destroys the session before
 * the service and deletes the shared folder. StartPeer stores the Peers object in a static field
 * that Output reads, so Output depends on StartPeer having run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Tests.Networking;
using Torviza.Networking;
using Torviza.Networking.Debugging.DebugGUI;
using Torviza.Networking.Steam;
using Torviza.Networking.Tests;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NetworkingTests
    {
        // The inspector's part: sets a serialized field, runs a context-menu entry.
        private static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
        /// <summary>
        /// Unlike the physics tests' Get, this one finds public fields as well as non-public ones.
        /// </summary>
        private static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
        /// <summary>
        /// Walks from the runtime type up through its base types, looking at each type's own
        /// methods, including private ones, and invokes the first method with no arguments whose
        /// ContextMenu item matches. The entry must exist somewhere in the hierarchy, because the
        /// walk only stops by invoking one.
        /// </summary>
        private static void ContextMenu(object o, string entry)
        {
            for (var type = o.GetType(); ; type = type.BaseType)
                foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<ContextMenu>()?.menuItem == entry) { m.Invoke(o, null); return; }
        }

        private static List<string> CaptureLog()
        {
            var log = new List<string>();
            Application.logMessageReceived += (condition, stack, type) => log.Add(condition);
            return log;
        }

        /// <summary>
        /// Pumps frames through RunUntil with a limit of 10, and asserts completion before reading
        /// Result, so a late task fails the test instead of blocking.
        /// </summary>
        private static T Await<T>(Task<T> task)
        {
            Assert.True(PeerKit.RunUntil(() => task.IsCompleted, 10), "task timed out");
            return task.Result;
        }

        private static bool booted;

        // A Steam service of its own, in a shared folder of its own.
        private static SteamService StartSteam()
        {
            // A GUID in the folder name gives every call a folder no earlier test has used.
            string dir = Path.Combine(Path.GetTempPath(), "standin-steam-test-" + Guid.NewGuid().ToString("N"));
            // The path is stored in the environment, where StopSteam reads it back to delete the
            // folder.
            Environment.SetEnvironmentVariable("STANDIN_STEAM_SHARED_DIR", dir);
            EngineHost.Reset();
            // One play session a process: the lobby helper subscribes to Steam's callbacks at boot.
            if (!booted) EngineHost.Boot();
            booted = true;
            return new GameObject("Network").AddComponent<SteamService>();
        }

        // The session goes first, so that it leaves its lobby while Steam still runs.
        private static void StopSteam(SteamService service)
        {
            if (SessionBase.Instance != null) UnityEngine.Object.DestroyImmediate(SessionBase.Instance);
            UnityEngine.Object.DestroyImmediate(service.gameObject);
            // Deletes the folder recursively, found through the same variable StartSteam set, so
            // StopSteam must follow a StartSteam.
            Directory.Delete(Environment.GetEnvironmentVariable("STANDIN_STEAM_SHARED_DIR"), true);
        }

        [Fact]
        public void SerializerCopiesStructsAndNestedDataAndRefusesOverruns()
        {
            EngineHost.Reset();
            var ser = new Serializer();
            var bytes = new byte[64];
            var ping = ScriptableObject.CreateInstance<PingData>();
            ping.OwnerId = new NetworkUserId(76561198000000001UL);
            ping.Timestamp = 12.5f;
            // Writing starts at offset 3, and Index counts from the buffer start: 3 + 13 header
            // bytes + 12 PingData bytes = 28.
            ser.SetTarget(bytes, 3);
            ((ISerializer)ser).Write(new PacketHeader(new NetworkSessionId(42), NetworkChannel.Internal.Ping, 7u));
            ((ISerializer)ser).Serialize(ping);
            Assert.Equal(3 + 13 + 12, ser.Index);

            var back = ScriptableObject.CreateInstance<PingData>();
            // Pointed back at offset 3, the serializer reads the header and then the payload, in
            // the order they were written.
            ser.SetTarget(bytes, 3);
            var header = ((IDeserializer)ser).Read<PacketHeader>();
            ((IDeserializer)ser).Deserialize(back);
            Assert.Equal(new NetworkSessionId(42), header.SessionId);
            Assert.Equal(2, (byte)header.Channel);
            Assert.Equal(7u, (uint)header.TickNumber);
            Assert.Equal(ping.OwnerId, back.OwnerId);
            Assert.Equal(12.5f, back.Timestamp);

            // A 4-byte target can't hold an 8-byte ulong, so both Write and Read throw
            // ArgumentOutOfRangeException.
            ser.SetTarget(new byte[4], 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ISerializer)ser).Write(1UL));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((IDeserializer)ser).Read<ulong>());
        }

        [Fact]
        public void ByteExtensionTestShowsTheMaskedBits()
        {
            EngineHost.Reset();
            var test = new GameObject("Bytes").AddComponent<ByteExtensionTest>();
            // inputBits[i] is bit i, and the output string runs from the most significant bit
            // down. The lowest three bits, true false true, give "00000101"; the highest two, bits
            // 7 and 6, are both true and give "11000000".
            Set(test, "inputBits", new[] { true, false, true, true, false, false, true, true });
            Set(test, "getLower", true);
            Set(test, "getLowerCount", 3);
            EngineHost.Frame();
            Assert.Equal("00000101", Get<string>(test, "outputString"));
            // getLower is cleared, so the next frame runs the upper-bits request only.
            Set(test, "getLower", false);
            Set(test, "getUpper", true);
            Set(test, "getUpperCount", 2);
            EngineHost.Frame();
            Assert.Equal("11000000", Get<string>(test, "outputString"));

            byte b = 0;
            // Bit index 8 lies outside a byte and a count of 0 is refused; both calls throw.
            Assert.Throws<Exception>(() => b.SetBit(8, true));
            Assert.Throws<Exception>(() => b.GetLowerBits(0));
        }

        [Fact]
        public void BitPackerTestRestoresFloatsAndQuaternions()
        {
            EngineHost.Reset();
            var test = new GameObject("Bits").AddComponent<BitPackerTest>();
            // 12.34 packed into 16 bits over [-100, 100] must come back within 0.002.
            Set(test, "inputFloat", 12.34f);
            Set(test, "floatTest_min", -100f);
            Set(test, "floatTest_max", 100f);
            Set(test, "floatTest_bits", 16);
            Set(test, "serializeFloatTest", true);
            Set(test, "inputs", new[]
            {
                new BitPackerTest.BitPackingSchema { FloatValue = 3.3f, PackingBitCount = 5, ScalingMin = 0, ScalingMax = 10 },
                new BitPackerTest.BitPackingSchema { FloatValue = -400f, PackingBitCount = 20, ScalingMin = -500, ScalingMax = 500 },
                new BitPackerTest.BitPackingSchema { FloatValue = 99f, PackingBitCount = 3, ScalingMin = 0, ScalingMax = 1 },
            });
            var q = Quaternion.Euler(30f, -60f, 120f);
            Set(test, "inputQuat", q);
            Set(test, "quatTest_BitCount", 12);
            ContextMenu(test, "RUN TESTS");

            Assert.Equal(12.34f, Get<float>(test, "outputFloat"), 0.002f);
            var outputs = Get<BitPackerTest.BitPackingSchema[]>(test, "outputs");
            // 10/31 is the spacing of 5-bit levels over 0..10. The 20-bit value over ±500 comes
            // back within 0.001, and 99, outside 0..1, comes back as the range top, 1.
            Assert.Equal(3.3f, outputs[0].FloatValue, 10f / 31f);
            Assert.Equal(-400f, outputs[1].FloatValue, 0.001f);
            Assert.Equal(1f, outputs[2].FloatValue);
            var back = Get<Quaternion>(test, "outputQuat");
            // q and -q are the same rotation, so the absolute dot product is compared, and it must
            // exceed 0.9999 at 12 bits.
            Assert.True(Mathf.Abs(Quaternion.Dot(q, back)) > 0.9999f);

            // The identity quaternion must survive packing exactly.
            Set(test, "inputQuat", Quaternion.identity);
            ContextMenu(test, "RUN TESTS");
            Assert.Equal(Quaternion.identity, Get<Quaternion>(test, "outputQuat"));
            // A request to read 33 bits at once throws.
            Assert.Throws<Exception>(() => new BitPacker().ReadBits(33));
        }

        [Fact]
        public void PacketSplitterTestJoinsWhatItSplits()
        {
            EngineHost.Reset();
            var log = CaptureLog();
            var go = new GameObject("Splitter");
            // The object stays inactive while the fields are set, so they are in place before the
            // component is enabled.
            go.SetActive(false);
            var test = go.AddComponent<PacketSplitterTest>();
            Set(test, "debugLogging", true);
            // 40 bytes, 0 to 39, with a 16-byte packet limit; the log must report 4 parts and a
            // successful join.
            Set(test, "dataToSend", Enumerable.Range(0, 40).Select(i => (byte)i).ToArray());
            Set(test, "dataToSendLength", 40);
            Set(test, "maxPacketSize", 16);
            go.SetActive(true);
            Set(test, "test", true);
            EngineHost.Frame();
            Assert.Contains("Split into 4 parts.", log);
            Assert.Contains("PACKET JOIN SUCCESS", log);

            // The big test runs 30 iterations, and no log line may contain FAILED.
            Set(test, "bigTest", true);
            Set(test, "bigTestIterations", 30);
            EngineHost.Frame();
            Assert.Contains("BIG PACKET JOIN TEST: SUCCESS", log);
            Assert.DoesNotContain(log, l => l.Contains("FAILED"));
        }

        [Fact]
        public void JoinerWaitsForEveryPartInAnyOrderPerSenderAndDropsOldParts()
        {
            EngineHost.Reset();
            var data = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            // With a 20-byte limit, the 40 bytes split into 3 parts.
            var splitter = new PacketSplitter(20);
            splitter.SplitPacket(data, data.Length);
            Assert.Equal(3, splitter.SplitCount);
            var parts = Enumerable.Range(0, 3).Select(i =>
            {
                // Each part is read into a 20-byte buffer and trimmed to the length n that Read
                // reports.
                var part = new byte[20];
                splitter.GetSplit(i).Read(part, 0, out int n);
                return part.Take(n).ToArray();
            }).ToArray();

            var handler = new PacketJoinerHandler(20);
            var a = new NetworkUserId(1);
            var b = new NetworkUserId(2);
            var output = new byte[100];
            bool Feed(NetworkUserId sender, byte[] part, out int n)
            {
                handler.ProcessReceivedBytes(sender, part, part.Length, output, out n, out bool ready);
                return ready;
            }
            // a's parts arrive in the order 2, 0, 1, with b's part 0 in between. a's packet is
            // ready only on its third part, so parts are collected per sender and in any order,
            // and the joined bytes equal the original 40.
            Assert.False(Feed(a, parts[2], out _));
            Assert.False(Feed(b, parts[0], out _));
            Assert.False(Feed(a, parts[0], out _));
            Assert.True(Feed(a, parts[1], out int length));
            Assert.Equal(data, output.Take(length).ToArray());

            // b's first part is older than the limit: its later parts make no packet.
            handler.DiscardOldPackets(0f);
            // Discarding with a zero age limit drops b's pending part 0, so parts 1 and 2 alone
            // never complete a packet.
            Assert.False(Feed(b, parts[1], out _));
            Assert.False(Feed(b, parts[2], out _));
        }

        /// <summary>
        /// A minimal element for RecycledList: Reset zeroes Value and CopyFrom copies it.
        /// </summary>
        private class Item : IResettable, ICopyable<Item>
        {
            public int Value;
            public void Reset() => Value = 0;
            public void CopyFrom(Item other) => Value = other.Value;
        }

        [Fact]
        public void StatsAndRecycledListsKeepTheirRules()
        {
            EngineHost.Reset();
            var stats = new StatsList();
            // Sorted, the values are 1, 3, 5, 9, so the median is (3+5)/2 = 4 and the sum is 18;
            // Latest is the last value added, 3.
            foreach (var v in new[] { 5f, 1f, 9f, 3f }) stats.Add(v);
            Assert.Equal(4f, stats.CalculateMedian());
            Assert.Equal(18f, stats.CalculateSum());
            Assert.Equal(3f, stats.Latest);

            // Entries expire after 0.05 s. After the 100 ms sleep, 7 has aged out, and only 2
            // counts toward the sum and the median.
            var expiring = new StatsList(0.05f);
            expiring.Add(7f);
            System.Threading.Thread.Sleep(100);
            expiring.Add(2f);
            Assert.Equal(2f, expiring.CalculateSum());
            Assert.Equal(2f, expiring.CalculateMedian(10f));

            var list = new RecycledList<Item>(1);
            list.Add().Value = 5;
            // AddCloneOf copies Value 5 into a second item.
            list.AddCloneOf(list[0]);
            Assert.Equal(5, list[1].Value);
            list.Clear();
            // After Clear, the next Add hands back an item with Value 0, and only index 0 exists.
            Assert.Equal(0, list.Add().Value);
            Assert.Throws<IndexOutOfRangeException>(() => list[1]);
        }

        [Fact]
        public void GetComponentExtensionsTestFindsTheTopmostBody()
        {
            EngineHost.Reset();
            var root = new GameObject("Root").AddComponent<Rigidbody>();
            var mid = new GameObject("Mid").AddComponent<Rigidbody>();
            var leaf = new GameObject("Leaf");
            // The hierarchy is Root, then Mid, then Leaf; Root and Mid have Rigidbodies and Leaf
            // has none.
            mid.transform.parent = root.transform;
            leaf.transform.parent = mid.transform;
            var test = leaf.AddComponent<GetComponentExtensionsTest>();
            Set(test, "testOn", mid);
            Set(test, "getHighestParent", true);
            EngineHost.Frame(Time.fixedDeltaTime);
            Assert.Same(root, Get<Rigidbody>(test, "highestParent"));
            // Whether asked from Leaf, from Root's Rigidbody or from Root's GameObject, the
            // topmost Rigidbody is Root, so the search includes the starting object itself.
            Assert.Same(root, leaf.GetHighestComponentInParents<Rigidbody>());
            Assert.Same(root, root.GetHighestComponentInParents<Rigidbody>());
            Assert.Same(root, root.gameObject.GetHighestComponentInParents<Rigidbody>());
        }

        [Fact]
        public void TransformChangeTestLogsParentAndChildChanges()
        {
            EngineHost.Reset();
            var log = CaptureLog();
            var parent = new GameObject("P");
            parent.AddComponent<TransformChangeTest>();
            var child = new GameObject("C").AddComponent<TransformChangeTest>();
            // Parenting C under P logs from both components: the child's parent changed from Null
            // to P, and the parent now has one child.
            child.transform.parent = parent.transform;
            Assert.Contains("OnTransformParentChanged()   Null -> P", log);
            Assert.Contains("OnTransformChildrenChanged()   child count = 1", log);
        }

        [Fact]
        public void ReceiverKeepsTheNewestTickCountsLossAndCanCallOncePerFrame()
        {
            EngineHost.Reset();
            var sender = new NetworkUserId(9);
            var ser = new Serializer();
            var bytes = new byte[16];
            var ping = ScriptableObject.CreateInstance<PingData>();
            // each calls its handler for every accepted packet; once, created with true, calls at
            // most once between BeginReceive and EndReceive.
            var each = Receiver.Create<PingData>(sender, NetworkChannel.Internal.Ping, false);
            var once = Receiver.Create<PingData>(sender, NetworkChannel.Internal.Ping, true);
            var seen = new List<(uint, float)>();
            int onceCalls = 0;
            each.OnReceived += (s, tick, d) => seen.Add((tick, ((PingData)d).Timestamp));
            once.OnReceived += (s, tick, d) => onceCalls++;

            // Serializes the ping with the new timestamp at offset 0 and hands the same bytes to
            // both receivers.
            void Deliver(uint tick, float time)
            {
                ping.Timestamp = time;
                ser.Serialize(ping, bytes, 0);
                each.ReceiveBytes(tick, bytes, 0);
                once.ReceiveBytes(tick, bytes, 0);
            }
            once.BeginReceive();
            // Ticks 10, 9 and 13 arrive. 9 is older than 10 and dropped, 13 is kept, and the gap
            // of 11 and 12 counts as 2 lost ticks, so loss is 2 / TicksPerSecond.
            Deliver(10, 1f);
            Deliver(9, 2f);
            Deliver(13, 3f);
            once.EndReceive();

            Assert.Equal(new[] { (10u, 1f), (13u, 3f) }, seen);
            // Three deliveries inside one begin/end pair cause a single call.
            Assert.Equal(1, onceCalls);
            Assert.Equal(2f / Network.Session.TicksPerSecond, each.PacketLoss.Latest.Value, 0.0001f);
            // The receivers are Unity objects and are destroyed here by hand.
            UnityEngine.Object.DestroyImmediate(each);
            UnityEngine.Object.DestroyImmediate(once);
        }

        [Fact]
        public void HostedSessionIsListedByItsDataAndGoneWhenEnded()
        {
            // This user is the second dev user.
            Environment.SetEnvironmentVariable("STANDIN_STEAM_ID", "76561198958996101");
            var service = StartSteam();
            var log = CaptureLog();
            int started = 0, ended = 0;
            Action onStart = () => started++, onEnd = () => ended++;
            Network.Session.OnStart += onStart;
            Network.Session.OnEnd += onEnd;
            try
            {
                Assert.False(Network.Session.Exists);
                // Hosting a public session with 4 slots fires OnStart once, and this user, as
                // host, is the only member, at index 0.
                Assert.True(Await(Network.Session.HostAsync(4, SessionAccess.Public)));
                Assert.Equal(1, started);
                Assert.True(Network.Session.IsHost);
                Assert.Equal(1, Network.Session.MemberCount);
                Assert.Equal(Network.Service.UserId, Network.Session.GetMemberId(0));
                // The expected username is the name variable if one is set, otherwise "Player"
                // followed by the process id.
                Assert.Equal(Environment.GetEnvironmentVariable("STANDIN_STEAM_NAME") ?? "Player" + Environment.ProcessId,
                    Network.Service.GetUsernameById(Network.Service.UserId));

                // With public data Slots = 3, an equal-to-3 filter finds exactly this session, and
                // a greater-than-3 filter finds none and returns null, not an empty array.
                SessionBase.Instance.SetPublicData("Slots", 3);
                Assert.Equal(3, SessionBase.Instance.GetPublicData("Slots"));
                var id = Network.Session.Id;
                Assert.Equal(new[] { id }, Await(Network.Service.FetchSessionList(Region.Near, true, new SessionQueryFilter("Slots", Compare.EqualTo, 3))));
                Assert.Null(Await(Network.Service.FetchSessionList(Region.Near, true, new SessionQueryFilter("Slots", Compare.GreaterThan, 3))));

                var fetch = new GameObject("Fetch").AddComponent<SessionListFetchTest>();
                Set(fetch, "fetchNow", true);
                // The fetch component logs its result; the wait allows up to 5 before the
                // one-found line is required.
                PeerKit.RunUntil(() => log.Any(l => l.StartsWith("Fetched session list")), 5);
                Assert.Contains("Fetched session list (1 found)", log);

                // The other three dev users are invited.
                ContextMenu(SessionBase.Instance, "Invite all");
                // Inviting writes one log line per invited user, 3 in all.
                Assert.Equal(3, log.Count(l => l.StartsWith("SteamLobby: Invited user")));

                // A Locked session drops out of the list; access is made Public again before the
                // session ends.
                SessionBase.Instance.SetAccessType(SessionAccess.Locked);
                Assert.Null(Await(Network.Service.FetchSessionList(Region.Near, false)));
                SessionBase.Instance.SetAccessType(SessionAccess.Public);

                // Ending succeeds, OnEnd fires once after the session is gone, and the session
                // list is empty again.
                Assert.True(Await(Network.Session.EndAsync()));
                PeerKit.RunUntil(() => !Network.Session.Exists, 2);
                Assert.Equal(1, ended);
                Assert.Null(Await(Network.Service.FetchSessionList(Region.Near, false)));
            }
            finally
            {
                // Clearing the user id keeps later StartSteam calls from running as this user.
                Environment.SetEnvironmentVariable("STANDIN_STEAM_ID", null);
                Network.Session.OnStart -= onStart;
                Network.Session.OnEnd -= onEnd;
                StopSteam(service);
            }
        }

        // Hosts a session and starts the peer, which joins a public one from its command line, a private one when invited.
        private static Process StartPeer(string mode, NetworkChannel channel, SessionAccess access = SessionAccess.Public)
        {
            // Hosts a session with 2 slots and tags it TestRun 77, the value the peer receives as
            // its third argument and filters its session list by.
            Assert.True(Await(Network.Session.HostAsync(2, access)));
            SessionBase.Instance.SetPublicData("TestRun", 77);
            var args = new List<string> { mode, ((byte)channel).ToString(), "77" };
            // A public session's id goes on the peer's command line; for any other access, the
            // peer waits for the invitation sent below.
            if (access == SessionAccess.Public) args.AddRange(new[] { "+connect_lobby", Network.Session.Id.ToString() });
            // Peers uses the same shared folder as this process and is kept in the static field
            // that Output reads.
            peers = new Peers(Environment.GetEnvironmentVariable("STANDIN_STEAM_SHARED_DIR"));
            var peer = peers.Run(Peer.Program, args.ToArray());
            if (access != SessionAccess.Public)
            {
                var friends = new List<NetworkUserId>();
                // The peer is invited once it shows up as the only friend.
                Assert.True(PeerKit.RunUntil(() => { Network.Service.GetFriends(friends); return friends.Count == 1; }, 30));
                Network.Session.Invite(friends[0]);
            }
            Assert.True(PeerKit.RunUntil(() => Network.Session.MemberCount == 2, 60), "the peer didn't join");
            return peer;
        }

        private static void Press(params KeyCode[] keys)
        {
            // Holds the keys down for exactly one frame, then releases them.
            foreach (var key in keys) Input.SetKey(key, true);
            EngineHost.Frame();
            foreach (var key in keys) Input.SetKey(key, false);
        }

        private static Peers peers;

        private static string Output(Process peer)
        {
            // The peer gets ten seconds to exit before its collected output is returned.
            Assert.True(peer.WaitForExit(10000));
            peer.WaitForExit();
            return peers.Output(peer);
        }

        [Fact]
        public void TwoProcessesHostFindJoinExchangePingAndLeave()
        {
            var service = StartSteam();
            var log = CaptureLog();
            NetworkUserId left = default;
            DisconnectReason reason = DisconnectReason.Session;
            Action<NetworkUserId, DisconnectReason> onLeft = (id, r) => (left, reason) = (id, r);
            Network.Session.OnMemberLeft += onLeft;
            Process peer = null;
            try
            {
                // A freshly registered channel, which StartPeer passes to the peer as its second
                // argument.
                NetworkChannel channel = NetworkChannel.RegisterChannel();
                // The graph gets one plot of two graphs and a ping x-axis of up to 100 points
                // before the peer joins.
                var graph = service.gameObject.AddComponent<NetworkGraph>();
                var plot = new Plot();
                Set(plot, "graphs", new List<Graph> { new Graph(), new Graph() });
                Set(graph, "plots", new List<Plot> { plot });
                Set(graph, "pingGraphXAxisConfig", new Graph.XAxisConfig { maxDataPoints = 100 });
                peer = StartPeer("exchange", channel);
                var lobby = Network.Session.Id;

                // The host is member 0, so the peer is member 1.
                var peerId = Network.Session.GetMemberId(1);
                int received = 0;
                SessionBase.Instance.SubscribeToReceiveEvent<TestMessage>(peerId, channel, (s, t, d) => received = ((TestMessage)d).Value, false);
                // The invitation is what the exchange-mode peer waits for, alongside the message
                // and ping, before it leaves.
                Network.Session.Invite(peerId);
                Press(KeyCode.F1, KeyCode.Period);
                var message = ScriptableObject.CreateInstance<TestMessage>();
                message.Value = 1;
                // The host sends 1 every frame until the peer's 2 has arrived and a ping to the
                // peer has been measured.
                Assert.True(PeerKit.RunUntil(() =>
                {
                    Network.Session.Send(peerId, channel, message);
                    return received == 2 && Network.Session.GetMemberPing(peerId) > 0;
                }, 15), "no message or ping from the peer");
                // The plot is titled after the peer, and its first graph and the debug GUI's ping
                // graph both hold values.
                Assert.Equal("NETWORK USER: " + Network.Service.GetUsernameById(peerId), plot.title);
                Assert.True(Get<List<Graph>>(plot, "graphs")[0].ValueCount > 0);
                Assert.Contains(DebugGUI.Graphs.Values, g => g.Label.StartsWith("Ping (ms)") && g.Values.Count > 0);
                Press(KeyCode.Alpha6, KeyCode.Alpha8, KeyCode.P);
                Assert.False(Get<bool>(graph, "showPlots"));

                // The peer leaves on its own after the exchange, and its reason is reported as a
                // manual disconnection.
                Assert.True(PeerKit.RunUntil(() => left == peerId, 15), "the peer didn't leave");
                Assert.Equal(DisconnectReason.ManualDisconnection, reason);
                // The peer's disconnect signal arrives before it leaves the lobby.
                Assert.DoesNotContain(log, l => l.EndsWith("left Steam lobby."));
                // The peer's output must show the host's lobby in its list, the host's id once
                // joined, and LEFT.
                string said = Output(peer);
                Assert.True(peer.ExitCode == 0, said);
                Assert.Contains("FOUND " + lobby, said);
                Assert.Contains("JOINED " + Network.Service.UserId, said);
                Assert.Contains("LEFT", said);
            }
            finally
            {
                Network.Session.OnMemberLeft -= onLeft;
                // The peer is killed only if it is still running, so a failed test leaves no
                // process behind.
                if (peer != null && !peer.HasExited) peer.Kill();
                StopSteam(service);
            }
        }

        [Fact]
        public void InvitedPeerJoinsAPrivateSessionAndEndsItWhenKicked()
        {
            var service = StartSteam();
            Process peer = null;
            try
            {
                // Stay mode with no message channel, in an invite-only session.
                peer = StartPeer("stay", NetworkChannel.Internal.None, SessionAccess.InviteOnly);
                var peerId = Network.Session.GetMemberId(1);
                // The kick is sent only once a ping to the peer has been measured.
                Assert.True(PeerKit.RunUntil(() => Network.Session.GetMemberPing(peerId) > 0, 10));
                SessionBase.Instance.KickMember(peerId, "test");
                bool gone = PeerKit.RunUntil(() => Network.Session.MemberCount == 1, 15);
                string said = Output(peer);
                Assert.True(gone, said);
                // An invite-only lobby isn't listed, so the peer's FOUND line is empty.
                Assert.Contains("FOUND \n", said.Replace("\r", ""));
                // The peer logs the kick and ENDED, showing its session ended rather than timing
                // out.
                Assert.Contains("Lobby owner kicked member", said);
                Assert.Contains("ENDED", said);
            }
            finally
            {
                if (peer != null && !peer.HasExited) peer.Kill();
                StopSteam(service);
            }
        }

        [Fact]
        public void SilentMemberTimesOutOnlyWhileTimeoutsAreOn()
        {
            var service = StartSteam();
            var log = CaptureLog();
            DisconnectReason? reason = null;
            Action<NetworkUserId, DisconnectReason> onLeft = (id, r) => reason = r;
            Network.Session.OnMemberLeft += onLeft;
            try
            {
                Assert.True(Await(Network.Session.HostAsync(4, SessionAccess.Public)));
                // Steam's part: a user who never answers joins the lobby.
                typeof(SteamLobbyHelper).GetMethod("OnLobbyMemberJoined", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { default(Steamworks.Data.Lobby), new Steamworks.Friend(12345) });
                // The silent user now counts as a second member.
                Assert.Equal(2, Network.Session.MemberCount);

                // Twenty one-second frames with timeouts off leave the member in place. With
                // timeouts on, within 20 such frames the member leaves with TimedOut, the count
                // drops to 1 and an analytics event is logged.
                Network.Session.TimeoutEnabled = false;
                for (int i = 0; i < 20; i++) EngineHost.Frame(1f);
                Assert.Null(reason);
                Network.Session.TimeoutEnabled = true;
                for (int i = 0; i < 20 && reason == null; i++) EngineHost.Frame(1f);
                Assert.Equal(DisconnectReason.TimedOut, reason);
                Assert.Equal(1, Network.Session.MemberCount);
                Assert.Contains(log, l => l.StartsWith("Analytics event Networking_SteamUser_TimedOut"));
            }
            finally
            {
                Network.Session.OnMemberLeft -= onLeft;
                StopSteam(service);
            }
        }
    }
}
