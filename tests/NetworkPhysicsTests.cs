/*
 * Exercises the physics synchronisation layer inside one process. Each test loads a level of
 * bodies and then drives the engine in one of two ways. The first is Step, which runs NObject's
 * pre-physics hook, any simulated trigger contacts, the post-physics hook and the local agents'
 * update, in that order. The second is EngineHost frames. The tests then assert on ids, authority,
 * applied states and serialized bytes. Test components are configured through Set, run for a frame
 * and read back with Get. Static switches and event subscriptions outlive a test, so the tests
 * that change them set them back at the end. The last test runs two processes through Peers and
 * compares what each one reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tests.PhysicsSync;
using Torviza.Networking;
using Torviza.Networking.Physics;
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Data;
using Torviza.Networking.Physics.Monitors;
using Torviza.Networking.Physics.Objects;
using Torviza.Networking.Physics.Test;
using Torviza.Networking.Physics.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.PhysicsSync.PhysicsPeer;

namespace Tests
{
    public class NetworkPhysicsTests
    {
        /// <summary>
        /// Reads an instance field by name, asking only for non-public fields, so the field must be
        /// private or protected on the object's own type.
        /// </summary>
        private static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        /// <summary>
        /// Returns a list that receives the message text of every Unity log entry raised after the
        /// call; stack traces and log types are dropped.
        /// </summary>
        private static List<string> CaptureLog()
        {
            var log = new List<string>();
            Application.logMessageReceived += (condition, stack, type) => log.Add(condition);
            return log;
        }

        /// <summary>
        /// GameObject.Find returns the first object with that name, so every name used here is
        /// unique within its level.
        /// </summary>
        private static NObject N(string name) => GameObject.Find(name).GetComponent<NObject>();

        /// <summary>
        /// The agent type is set right after the component is added, before any Step or frame sees
        /// the agent.
        /// </summary>
        private static NetworkAgent Agent(string name, Vector3 position, AgentType type)
        {
            var agent = Body(name, position).AddComponent<NetworkAgent>();
            agent.Type = type;
            return agent;
        }

        // What NetworkPhysics' step does, with the physics engine's trigger contacts played in the middle of it.
        private static void Step(Action contacts = null)
        {
            NObject.OnPrePhysics();
            contacts?.Invoke();
            NObject.OnPostPhysics();
            NetworkAgent.UpdateLocalAgents();
        }

        /// <summary>
        /// Compares the length of the difference vector, not each component: against (1,0,0), a
        /// value of (1.01,0.01,0) differs by about 0.014 and passes the default 0.02.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.02f) =>
            Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");

        [Fact]
        public void RegistryReservesIdsFirstOrdersTheRestByPositionAndLooksThemUp()
        {
            // Each counter counts how often its event fires; the handlers are removed in finally
            // so later tests leave them untouched.
            int resets = 0, preSteps = 0;
            Action onReset = () => resets++, onPreStep = () => preSteps++;
            NetworkPhysics.OnReset += onReset;
            NetworkPhysics.OnPreStep += onPreStep;
            try
            {
                // Ids are handed out at load by position. R at x -5 gets 1. A and B share x -1 and
                // are ordered by y, 0 before 2. C at x 3 gets 4. The load raises OnReset once.
                LoadLevel(() =>
                {
                    Body("C", new Vector3(3f, 0f, 0f));
                    Body("A", new Vector3(-1f, 0f, 0f));
                    Body("B", new Vector3(-1f, 2f, 0f));
                    Body("R", new Vector3(-5f, 0f, 0f));
                });
                Assert.Equal(1, resets);
                Assert.Equal(new ushort[] { 1, 2, 3, 4 }, new[] { "R", "A", "B", "C" }.Select(n => (ushort)N(n).Id));

                // The reservation takes effect when physics is enabled. R keeps 40 and the other
                // three are renumbered from 1 in the same order, so C drops from 4 to 3.
                N("R").ReserveId(40);
                // Enabling turns Unity's automatic simulation off, so the next frame steps physics
                // once through NetworkPhysics: OnPreStep fires once, and C, moving at 1 along x,
                // ends at 3 + fixedDeltaTime.
                NetworkPhysics.IsEnabled = true;
                Assert.False(UnityEngine.Physics.autoSimulation);
                var c = N("C");
                c.Rigidbody.velocity = new Vector3(1f, 0f, 0f);
                EngineHost.Frame();
                Assert.Equal(1, preSteps);
                Assert.Equal(new ushort[] { 40, 1, 2, 3 }, new[] { "R", "A", "B", "C" }.Select(n => (ushort)N(n).Id));
                Assert.Equal(3f + Time.fixedDeltaTime, c.transform.position.x, 4);

                // Lookup by id, by Rigidbody and by Collider must all reach the same NObject;
                // after DestroyImmediate, id 3 resolves to nothing.
                Assert.Same(c, NObject.GetById(3));
                Assert.Same(c, NObject.GetByRigidbody(c.Rigidbody));
                Assert.Same(c, NObject.GetByCollider(c.GetComponent<Collider>()));
                UnityEngine.Object.DestroyImmediate(c.gameObject);
                Assert.False(NObject.Exists(3));
                Assert.Null(NObject.GetById(3));
                // Id 40 still belongs to R, so reserving it for A throws.
                Assert.Throws<Exception>(() => N("A").ReserveId(40));
            }
            finally
            {
                NetworkPhysics.IsEnabled = false;
                NetworkPhysics.OnReset -= onReset;
                NetworkPhysics.OnPreStep -= onPreStep;
            }
        }

        [Fact]
        public void StateWithItsJointCrossesTheWireAndIsApplied()
        {
            // One Step runs after the joint is added and before GetState is called, so the
            // object's pre- and post-physics hooks have run with the joint present.
            LoadLevel(() => { Body("X", Vector3.zero); Body("Y", new Vector3(1f, 0f, 0f)); });
            NObject x = N("X"), y = N("Y");
            var joint = x.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = y.Rigidbody;
            joint.anchor = new Vector3(0.5f, 0f, 0f);
            Step();
            x.transform.position = new Vector3(4f, 5f, -6f);
            x.transform.rotation = Quaternion.Euler(10f, 20f, 30f);
            x.Rigidbody.velocity = new Vector3(1f, -2f, 3f);
            x.Rigidbody.angularVelocity = new Vector3(0.1f, 0.2f, 0.3f);

            // Distinct header values 1, 2 and 3 make a swapped or lost header field visible after
            // the round trip.
            var sent = ScriptableObject.CreateInstance<PhysicsData>();
            sent.SceneIndex = 1;
            sent.AgentId = 2;
            sent.AuthChainIndex = 3;
            var dec = sent.AuthDecs.Add();
            dec.NObjectId = x.Id;
            x.GetState(dec.State);
            var bytes = new byte[256];
            new Serializer().Serialize(sent, bytes, 0);
            var received = ScriptableObject.CreateInstance<PhysicsData>();
            new Serializer().Deserialize(bytes, 0, received);
            // The typed header fields are cast to int so that all four can be compared as one
            // tuple.
            Assert.Equal((1, 2, 3, 1), ((int)(byte)received.SceneIndex, (int)(ushort)received.AgentId, (int)received.AuthChainIndex, received.AuthDecs.Count));
            // The decoded declaration carries the message's chain index 3, although only the
            // header's index was set before sending.
            Assert.Equal(3, received.AuthDecs[0].AuthChainIndex);

            // The joint is removed and the pose zeroed, so every value asserted below has to come
            // from the received state.
            UnityEngine.Object.DestroyImmediate(joint);
            x.transform.position = Vector3.zero;
            x.transform.rotation = Quaternion.identity;
            x.Rigidbody.velocity = x.Rigidbody.angularVelocity = Vector3.zero;
            ConfigurableJoint created = null;
            x.OnNetworkCreatedJoint += j => created = j;
            // The same state is pushed twice and applied once, and the object must still end with
            // a single joint.
            x.PushState(received.AuthDecs[0].State);
            x.PushState(received.AuthDecs[0].State);
            NObject.ApplyPushedStates();

            AssertNear(new Vector3(4f, 5f, -6f), x.transform.position);
            // Rotation is compared by the angle between the two rotations, which must be under one
            // degree.
            Assert.True(Quaternion.Angle(Quaternion.Euler(10f, 20f, 30f), x.transform.rotation) < 1f);
            AssertNear(new Vector3(1f, -2f, 3f), x.Rigidbody.velocity);
            AssertNear(new Vector3(0.1f, 0.2f, 0.3f), x.Rigidbody.angularVelocity);
            Assert.Single(x.GetComponents<ConfigurableJoint>());
            Assert.Same(x.GetComponent<ConfigurableJoint>(), created);
            Assert.Same(y.Rigidbody, created.connectedBody);
            AssertNear(new Vector3(0.5f, 0f, 0f), created.anchor, 0.001f);
        }

        [Fact]
        public void JointsToBodiesWithoutARegisteredIdCrossUnconnected()
        {
            LoadLevel(() => Body("X", Vector3.zero));
            NObject x = N("X");
            var joint = x.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = new GameObject("Plain").AddComponent<Rigidbody>();
            Step();
            var state = new NObjectState();
            x.GetState(state);
            // The connected body has no NObject and so no id, and the joint is written as having
            // no connected body.
            Assert.False(state.Joints[0].HasConnectedBody);

            // With only X loaded, id 9 names no registered body, so the recreated joint is left
            // with no connected body.
            state.Joints[0].ConnectedBodyId = (ushort)9;
            UnityEngine.Object.DestroyImmediate(joint);
            x.PushState(state);
            NObject.ApplyPushedStates();
            Assert.Null(x.GetComponent<ConfigurableJoint>().connectedBody);
        }

        [Fact]
        public void AuthorityChainsFollowContactsAndRanksAndRemoteAuthorityGuardsJoints()
        {
            LoadLevel(() =>
            {
                Agent("Local", Vector3.zero, AgentType.Local);
                Body("Box", new Vector3(1f, 0f, 0f)).AddComponent<BoxCollider>();
                Agent("Remote", new Vector3(5f, 0f, 0f), AgentType.Remote);
            });
            NetworkAgent local = N("Local").GetComponent<NetworkAgent>(), remote = N("Remote").GetComponent<NetworkAgent>();
            NObject box = N("Box");
            var joint = box.gameObject.AddComponent<ConfigurableJoint>();
            // The break force of 50 is the value the joint must get back after the
            // remote-authority step below.
            joint.breakForce = 50f;
            Step();
            // After one step the local agent has authority of its own body, but not of the box.
            Assert.True(local.HasAuthorityOf(N("Local")));
            Assert.False(NetworkAgent.LocalAgentsHaveAuthorityOf(box));

            // The box's solid collider enters the local agent's auth volume, and stays in its chain until it leaves.
            Step(() => N("Local").SendMessage("OnTriggerEnter", box.GetComponent<BoxCollider>()));
            // Two steps separate the contact from the check; authority of the box is asserted only
            // after the second.
            Step();
            Assert.True(NetworkAgent.LocalAgentsHaveAuthorityOf(box));
            Assert.Same(local, NetworkAgent.GetLocalAgents().Single());

            // A weaker remote claim is ignored; a stronger one takes the box, its state, and guards its joint.
            var data = ScriptableObject.CreateInstance<PhysicsData>();
            // The declaration moves the box to y 3, so the box's position shows whether the claim
            // was applied.
            data.AuthDecs.Add().NObjectId = box.Id;
            data.AuthDecs[0].State.Position = new Vector3(1f, 3f, 0f);
            // At the remote agent's starting rank this claim loses to the local chain: remote gets
            // no authority and the box stays at (1,0,0).
            remote.ReceiveChain(1, data);
            NObject.ApplyPushedStates();
            Assert.False(remote.HasAuthorityOf(box));
            Assert.Equal(new Vector3(1f, 0f, 0f), box.transform.position);

            // Raised to High, the same declaration under chain index 2 wins: remote owns the box
            // and the pushed position is applied.
            remote.SetRank(AgentRankLevel.High);
            remote.ReceiveChain(2, data);
            NObject.ApplyPushedStates();
            Assert.True(remote.HasAuthorityOf(box));
            AssertNear(new Vector3(1f, 3f, 0f), box.transform.position);
            // The lambda runs between the pre- and post-physics hooks, so it sees the joint while
            // the step simulates. While the box is under remote authority, the break force is
            // infinite during the step and back to 50 once the step ends.
            Step(() => Assert.Equal(float.PositiveInfinity, joint.breakForce));
            Assert.Equal(50f, joint.breakForce);
            // The remote win takes the box out of the local agent's authority.
            Assert.False(local.HasAuthorityOf(box));

            // Even with remote back at Low, the box leaving the local trigger does not return it
            // to the local agent.
            remote.SetRank(AgentRankLevel.Low);
            Step(() => N("Local").SendMessage("OnTriggerExit", box.GetComponent<BoxCollider>()));
            Step();
            Assert.False(local.HasAuthorityOf(box));
        }

        [Fact]
        public void TakenAuthorityLastsWhileTheObjectMovesAndASecondAfter()
        {
            LoadLevel(() => { Agent("Player", Vector3.zero, AgentType.Local); Body("Stalagmite", new Vector3(0f, 5f, 0f)); });
            var agent = N("Player").GetComponent<NetworkAgent>();
            NObject stalagmite = N("Stalagmite");
            // LocalDebugMode stays on for this test only; finally switches it off again.
            NetworkPhysics.LocalDebugMode = true;
            try
            {
                stalagmite.Rigidbody.velocity = Vector3.down;
                // Authority is taken while the body falls at 1 per second, and it is still held,
                // and counted as owned by local agents, after 2 seconds.
                NetworkAgent.GetLocalAgents().First().TakeAuthorityOf(stalagmite);
                EngineHost.RunFor(2f);
                Assert.True(agent.HasAuthorityOf(stalagmite));
                Assert.True(agent.AuthorityOwnedByLocalAgents());

                // Sleeping stops the body. Authority is still held 0.8 s later and gone at 1.2 s,
                // so it lapses about a second after the motion ends.
                stalagmite.Rigidbody.Sleep();
                EngineHost.RunFor(0.8f);
                Assert.True(agent.HasAuthorityOf(stalagmite));
                EngineHost.RunFor(0.4f);
                Assert.False(agent.HasAuthorityOf(stalagmite));
            }
            finally
            {
                NetworkPhysics.LocalDebugMode = false;
            }
        }

        [Fact]
        public void SwappedAgentTakesOverAndEqualRanksLeaveTheChainToTheLowerId()
        {
            // Ids follow x as in the registry test: Player 1, Ragdoll 2, Other 3.
            LoadLevel(() =>
            {
                Agent("Player", Vector3.zero, AgentType.Local);
                Agent("Ragdoll", new Vector3(1f, 0f, 0f), AgentType.Local).enabled = false;
                Agent("Other", new Vector3(2f, 0f, 0f), AgentType.Local);
                GameObject.Find("Ragdoll").AddComponent<BoxCollider>();
                GameObject.Find("Other").AddComponent<BoxCollider>();
            });
            NetworkAgent player = N("Player").GetComponent<NetworkAgent>(), ragdoll = N("Ragdoll").GetComponent<NetworkAgent>();
            NetworkAgent other = N("Other").GetComponent<NetworkAgent>();
            // The swap disables the player's agent and enables the ragdoll's.
            player.SwapWithAgent(ragdoll);
            Assert.False(player.enabled);
            Assert.True(ragdoll.enabled);

            // The ragdoll's and the other agent's bodies touch the player's: one chain, claimed by both.
            Step(() =>
            {
                N("Player").SendMessage("OnTriggerEnter", GameObject.Find("Ragdoll").GetComponent<BoxCollider>());
                N("Player").SendMessage("OnTriggerEnter", GameObject.Find("Other").GetComponent<BoxCollider>());
            });
            // The three bodies form one chain. Ragdoll, the enabled agent with the lower id at
            // equal rank, holds all of it, and Other does not even hold its own body.
            Assert.True(new[] { "Player", "Ragdoll", "Other" }.All(n => ragdoll.HasAuthorityOf(N(n))));
            Assert.False(other.HasAuthorityOf(N("Other")));

            // At Medium, Other outranks the ragdoll and takes the whole chain after one step,
            // including the player's body.
            other.SetRank(AgentRankLevel.Medium);
            Step();
            Assert.True(other.HasAuthorityOf(N("Player")));
            Assert.False(ragdoll.HasAuthorityOf(N("Ragdoll")));
        }

        [Fact]
        public void MonitorsReportAddedRemovedAndModifiedJointsAndColliders()
        {
            LoadLevel(() => { });
            // The log is captured after the empty level loads, so it holds only what the monitors
            // write from here on.
            var log = CaptureLog();
            var go = new GameObject("Arm");
            var rb = go.AddComponent<Rigidbody>();
            go.AddComponent<JointMonitorTest>();
            var other = new GameObject("Hand").AddComponent<Rigidbody>();
            var joint = go.AddComponent<ConfigurableJoint>();
            // Each frame gives the monitor one change to report: first the addition, then the
            // anchor and connectedBody edits together, then the removal.
            EngineHost.Frame();
            joint.anchor = Vector3.one;
            joint.connectedBody = other;
            EngineHost.Frame();
            UnityEngine.Object.DestroyImmediate(joint);
            EngineHost.Frame();
            // Only log lines that mention a joint are compared, in order; the removal line names
            // the joint by its instance id.
            Assert.Equal(new[]
            {
                "Added joint: Arm",
                "Joint anchor modified (Arm), prev=" + Vector3.zero + ", new=" + Vector3.one,
                "Joint connectedBody modified (Arm), prev=None, new=Hand",
                "Removed joint (id: " + joint.GetInstanceID() + ")",
            }, log.Where(l => l.Contains("joint") || l.Contains("Joint")));

            // The sphere exists before the monitor is built, so it is counted but never reported
            // as added.
            var sphere = go.AddComponent<SphereCollider>();
            var monitor = new ColliderMonitor(rb);
            var events = new List<string>();
            monitor.OnAdded += c => events.Add("added " + c.GetType().Name);
            monitor.OnIsTriggerModified += (c, prev, cur) => events.Add($"trigger {prev}->{cur}");
            var child = new GameObject("Child");
            child.transform.parent = go.transform;
            child.AddComponent<BoxCollider>();
            // Nested carries its own Rigidbody, so its collider is not counted for rb; the Child's
            // BoxCollider, which has no body of its own, is.
            new GameObject("Nested", typeof(Rigidbody), typeof(BoxCollider)).transform.parent = go.transform;
            sphere.isTrigger = true;
            // The first Refresh reports the new box and the trigger flip; the second finds nothing
            // new. The count of 2 is the sphere plus the child's box.
            Assert.True(monitor.Refresh());
            Assert.False(monitor.Refresh());
            Assert.Equal(new[] { "added BoxCollider", "trigger False->True" }, events);
            Assert.Equal(2, monitor.Count);
        }

        [Fact]
        public void JointMonitorStressTestFollowsJointsOnEveryBody()
        {
            LoadLevel(() => { });
            var go = new GameObject("Stress");
            go.SetActive(false);
            // The component is added while the object is inactive, so count is set to 3 before the
            // component is enabled.
            var test = go.AddComponent<JointMonitorStressTest>();
            Set(test, "count", 3);
            go.SetActive(true);
            // One frame with addJoint set gives each of the three bodies a joint, and each monitor
            // counts one.
            Set(test, "addJoint", true);
            EngineHost.Frame();
            var monitors = Get<List<JointMonitor>>(test, "jointMonitors");
            Assert.Equal(new[] { 1, 1, 1 }, monitors.Select(m => m.Count));
            Set(test, "removeJoint", true);
            // Removal is checked only after two frames, when every monitor is back to zero.
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { 0, 0, 0 }, monitors.Select(m => m.Count));
        }

        [Fact]
        public void AuthChainTableTestFillsTablesAndTimedListsExpire()
        {
            LoadLevel(() => { Body("A", Vector3.zero); Body("B", Vector3.one); Body("C", Vector3.one * 2f); });
            var test = new GameObject("Test").AddComponent<AuthChainTableTest>();
            // Entries in the timed list are given one second to live.
            Set(test, "expiry", 1f);
            Set(test, "addSome", true);
            Set(test, "populateA", true);
            // One frame fills nlist with 10 entries and tableA with 6 chains of one or two entries
            // each.
            EngineHost.Frame();
            var timed = Get<NListTimed>(test, "nlist");
            Assert.Equal(10, timed.Count);
            var table = Get<AuthChainTable>(test, "tableA");
            Assert.Equal(6, table.Count);
            Assert.All(Enumerable.Range(0, 6), i => Assert.InRange(table[i].Count, 1, 2));
            // At 0.9 s all 10 entries remain; by 1.1 s every one has expired.
            EngineHost.RunFor(0.9f);
            Assert.Equal(10, timed.Count);
            EngineHost.RunFor(0.2f);
            Assert.Equal(0, timed.Count);
            NetworkPhysics.LocalDebugMode = false;
        }

        [Fact]
        public void NListKeepsEachIdOnceInOrderAndRefusesTheEmptyId()
        {
            LoadLevel(() => { Body("A", Vector3.zero); Body("B", Vector3.one); Body("C", Vector3.one * 2f); });
            NObject a = N("A"), b = N("B"), c = N("C");
            // The initializer adds c, a, c and b. The second c is ignored, so the list keeps
            // first-added order: c, a, b.
            var list = new NList { c, a, c, b };
            Assert.Equal(new[] { c, a, b }, list.Cast<NObject>());
            // Removing a succeeds once; a second removal finds nothing and returns false.
            Assert.True(list.Remove(a));
            Assert.False(list.Remove(a));
            Assert.Equal(new[] { c, b }, list.Cast<NObject>());
            // After the removal, b sits at index 1, and index 2 is past the end and throws
            // IndexOutOfRangeException.
            Assert.Equal(1, list.IndexOf(b));
            Assert.Throws<IndexOutOfRangeException>(() => list[2]);
            // An NObject created outside LoadLevel has no registered id, and Add refuses it.
            var none = new GameObject("Unregistered").AddComponent<NObject>();
            Assert.Throws<Exception>(() => list.Add(none));
        }

        [Fact]
        public void NObjectStateSerializationTestSendsOnlyTheSyncedAxes()
        {
            LoadLevel(() => Body("Sent", new Vector3(1f, 2f, 3f)));
            var sent = N("Sent");
            sent.Rigidbody.velocity = new Vector3(4f, 5f, 6f);
            var test = new GameObject("Test").AddComponent<NObjectStateSerializationTest>();
            Set(test, "objToSend", sent);
            // Position syncs X and Z only, so (1,2,3) comes back as (1,0,3); velocity syncs Y
            // only, so (4,5,6) comes back as (0,5,0).
            Set(test, "positionSync", SyncAxes.X | SyncAxes.Z);
            Set(test, "rotationSync", SyncAxes.X | SyncAxes.Y | SyncAxes.Z);
            Set(test, "velocitySync", SyncAxes.Y);
            Set(test, "runTest", true);
            EngineHost.Frame();
            var output = Get<NObjectState>(test, "output");
            AssertNear(Vector3.Scale(sent.transform.position, new Vector3(1f, 0f, 1f)), output.Position);
            AssertNear(new Vector3(0f, 5f, 0f), output.Velocity);
            Assert.Equal(Vector3.zero, output.AngularVelocity);

            // sixteen joints come back as sixteen
            var state = new NObjectState { ContainsJointData = true };
            // Sixteen default joints are added with ContainsJointData set, so the joint list is
            // written too.
            for (int i = 0; i < 16; i++) state.Joints.Add();
            var bytes = new byte[1024];
            var ser = new Serializer();
            ser.SetTarget(bytes, 0);
            state.Serialize(ser, SyncAxes.X, SyncAxes.X, SyncAxes.X, SyncAxes.X);
            // The same serializer is pointed back at offset 0 to read what it wrote, and output,
            // reused from above, must end with exactly 16 joints.
            ser.SetTarget(bytes, 0);
            output.Deserialize(ser, SyncAxes.X, SyncAxes.X, SyncAxes.X, SyncAxes.X);
            Assert.Equal(16, output.Joints.Count);
        }

        [Fact]
        public void PhysicsDataSerializationTestPassesForItsRandomHeader()
        {
            LoadLevel(() => { });
            var test = new GameObject("Test").AddComponent<PhysicsDataSerializationTest>();
            // With randomize set, the test component picks its own header values before
            // serializing.
            Set(test, "randomize", true);
            Set(test, "runTests", true);
            EngineHost.Frame();
            // Each of the five header parts has its own pass flag, and the flag's name labels a
            // failing assertion.
            foreach (var flag in new[] { "sceneIndex", "physicsSessionId", "agentId", "authChainIndex", "authDecs" })
                Assert.True(Get<bool>(test, "testPassed_" + flag), flag);
            Assert.Equal("PASS!", Get<string>(test, "testFailReason"));
        }

        [Fact]
        public void TwoProcessesSeeEachOthersBodiesWhereTheirAuthorityMovedThem()
        {
            // The using declaration disposes both processes when the test ends.
            using var peers = new Peers();
            // HostAndJoin starts both processes; peers.All, the collected output, is shown if any
            // check fails.
            Assert.True(peers.HostAndJoin(Program, 60000, out var host, out var peer), peers.All);
            // Each process prints an OWN line for its body and an OTHER line for the remote body,
            // and Parse reads a vector at the given position. The host's body must have x above
            // -1. Each side's OTHER view must match the owner's OWN report, and the vector at
            // position 4 must equal the drive that owner applied.
            Assert.True(Parse(peers.Said(host, "OWN "), 1).x > -1f, peers.All);
            AssertNear(Parse(peers.Said(host, "OWN "), 1), Parse(peers.Said(peer, "OTHER "), 1));
            AssertNear(HostDrive, Parse(peers.Said(peer, "OTHER "), 4));
            AssertNear(Parse(peers.Said(peer, "OWN "), 1), Parse(peers.Said(host, "OTHER "), 1));
            AssertNear(PeerDrive, Parse(peers.Said(host, "OTHER "), 4));
        }
    }
}
