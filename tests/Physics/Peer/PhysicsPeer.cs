// The scene of the network physics tests, and their second process: a game that joins the host's session from the
// "+connect_lobby <id>" argument, drives its own agent's body, and prints where both bodies ended.
// Arguments: <physics channel> +connect_lobby <lobby id>
using System;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Torviza.Networking;
using Torviza.Networking.Physics;
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Objects;
using Torviza.Networking.Physics.Test;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Physics
{
    public static class PhysicsPeer
    {
        public const string SceneName = "NetworkPhysics";
        public static readonly Vector3 HostDrive = new Vector3(2f, 0f, 1f), PeerDrive = new Vector3(-1f, 0.5f, 0f);

        internal static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);

        // A body with its auth volume, as NObject.Init needs it.
        public static GameObject Body(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<NObject>();
            return go;
        }

        // Two agents' bodies and the NetworkingPhysicsTest that gives them their roles when the session starts.
        public static void BuildScene()
        {
            var test = new GameObject("Networking Physics Test").AddComponent<NetworkingPhysicsTest>();
            Set(test, "agent_A", Body("Agent A", new Vector3(-2f, 1f, 0f)).AddComponent<NetworkAgent>());
            Set(test, "agent_B", Body("Agent B", new Vector3(2f, 1f, 0f)).AddComponent<NetworkAgent>());
        }

        // A new game starts with the registry not yet initialised; the test process keeps statics from test to test.
        public static void Fresh()
        {
            EngineHost.Reset();
            typeof(NRegistry).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        // A fresh start of the game with the Steam stand-in, then the physics scene loaded as the game loads a level.
        public static GameObject Start()
        {
            Fresh();
            EngineHost.SetBuildScenes("Boot", SceneName);
            EngineHost.RegisterScene(SceneName, BuildScene);
            EngineHost.Boot();
            var service = new GameObject("Network");
            service.AddComponent(typeof(Network).Assembly.GetType("Torviza.Networking.Steam.SteamService"));
            UnityEngine.Object.DontDestroyOnLoad(service);
            SceneManager.LoadScene(SceneName);
            EngineHost.Frame();
            return service;
        }

        public static Rigidbody Rb(string name) => GameObject.Find(name).GetComponent<Rigidbody>();

        // Runs frames in real time until the condition holds; false on timeout.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineHost.Frame();
                Thread.Sleep(5);
            }
            return true;
        }

        public static string Format(Vector3 v) => string.Join(" ", new[] { v.x, v.y, v.z }.Select(f => f.ToString("R", CultureInfo.InvariantCulture)));

        public static Vector3 Parse(string[] words, int at) =>
            new Vector3(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture), float.Parse(words[at + 2], CultureInfo.InvariantCulture));

#if PHYSICS_PEER
        public static int Main(string[] args)
        {
            // The host's process may have registered other channels before its physics channel: take the same one here.
            byte channel = byte.Parse(args[0]);
            if (channel > 4)
                while (NetworkChannel.RegisterChannel() + 1 < channel) { }
            var service = Start();
            Rigidbody a = Rb("Agent A"), b = Rb("Agent B");
            var steam = service.GetComponent(typeof(Network).Assembly.GetType("Torviza.Networking.Steam.SteamService"));
            steam.GetType().GetMethod("AcceptPreLaunchInvitation", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(steam, null);
            if (!RunUntil(() => NetworkPhysics.IsEnabled && Network.Session.MemberCount == 2, 20)) return Fail("JOIN");

            Vector3 seenA = Vector3.zero;
            if (!RunUntil(() => (seenA = a.velocity).magnitude > 0.1f, 20)) return Fail("A never moved");
            b.velocity = PeerDrive;
            RunUntil(() => false, 1f);
            b.velocity = Vector3.zero;
            if (!RunUntil(() => a.velocity.magnitude < 0.02f, 20)) return Fail("A never stopped");
            RunUntil(() => false, 0.5f);
            Console.WriteLine("A " + Format(a.position) + " " + Format(seenA));
            Console.WriteLine("B " + Format(b.position));
            RunUntil(() => false, 1f);

            var end = Network.Session.EndAsync();
            RunUntil(() => end.IsCompleted && !Network.Session.Exists, 5);
            UnityEngine.Object.Destroy(service);
            EngineHost.Frame();
            return 0;
        }

        private static int Fail(string what)
        {
            Console.WriteLine("FAILED " + what);
            return 1;
        }
#endif

        // The peer's program, built beside the tests by PhysicsPeer.csproj.
        public static string Program
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                return Path.Combine(dir.Parent.Parent.FullName, "physicspeer", dir.Parent.Name, dir.Name, "NetworkPhysicsPeer.dll");
            }
        }
    }
}
