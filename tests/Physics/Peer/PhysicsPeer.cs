// The scene of the network physics tests, and their two processes: "host" hosts a session, "join" joins it from the
// "+connect_lobby <id>" argument. Each drives its own agent's body, and prints where both bodies ended.
// Arguments: host | join +connect_lobby <lobby id>
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Torviza.Networking;
using Torviza.Networking.Physics;
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Objects;
using Torviza.Networking.Physics.Test;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Tests.PeerKit;

namespace Tests.PhysicsSync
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

        // The test process boots once (other parts subscribe to Steam at boot), so a new game is played for this part
        // alone: its registry starts uninitialised and its load methods run, then the level loads after the boot scene.
        public static void LoadLevel(Action build)
        {
            EngineHost.Reset();
            typeof(NRegistry).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            foreach (var m in typeof(NObject).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)))
                if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
            EngineHost.SetBuildScenes("Boot", "Level");
            EngineHost.RegisterScene("Level", build);
            SceneManager.LoadScene("Level");
            EngineHost.Frame();
        }

        public static Rigidbody Rb(string name) => GameObject.Find(name).GetComponent<Rigidbody>();

        public static string Format(Vector3 v) => string.Join(" ", new[] { v.x, v.y, v.z }.Select(f => f.ToString("R", CultureInfo.InvariantCulture)));

        public static Vector3 Parse(string line, int at)
        {
            var words = line.Split(' ');
            return new Vector3(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture), float.Parse(words[at + 2], CultureInfo.InvariantCulture));
        }

#if PHYSICS_PEER
        public static int Main(string[] args)
        {
            bool host = args[0] == "host";
            EngineHost.Reset();
            EngineHost.SetBuildScenes("Boot", SceneName);
            EngineHost.RegisterScene(SceneName, BuildScene);
            EngineHost.Boot();
            SceneManager.LoadScene(SceneName);
            EngineHost.Frame();
            var service = new GameObject("Network");
            var steam = service.AddComponent(typeof(Network).Assembly.GetType("Torviza.Networking.Steam.SteamService"));
            UnityEngine.Object.DontDestroyOnLoad(service);
            Rigidbody a = Rb("Agent A"), b = Rb("Agent B");
            Rigidbody own = host ? a : b, other = host ? b : a;

            if (host)
            {
                Set(UnityEngine.Object.FindObjectOfType<NetworkingPhysicsTest>(), "host", true);
                if (!RunUntil(() => NetworkPhysics.IsEnabled, 10)) return Fail("HOST");
                Console.WriteLine("LOBBY " + Network.Session.Id);
            }
            else
            {
                steam.GetType().GetMethod("AcceptPreLaunchInvitation", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(steam, null);
            }
            if (!RunUntil(() => NetworkPhysics.IsEnabled && Network.Session.MemberCount == 2, 60)) return Fail("JOIN");
            var remoteAgent = other.GetComponent<NetworkAgent>();
            if (!RunUntil(() => remoteAgent.HasAuthorityOf(other.GetComponent<NObject>()), 20)) return Fail("NO PHYSICS");

            // Each side drives its own body for a second, and notes the fastest the other's went.
            Vector3 seen = Vector3.zero;
            Func<bool> watch = () => { if (other.velocity.magnitude > seen.magnitude) seen = other.velocity; return false; };
            own.velocity = host ? HostDrive : PeerDrive;
            RunUntil(watch, 1f);
            own.velocity = Vector3.zero;
            if (host)
            {
                if (!RunUntil(() => watch() || Network.Session.MemberCount == 1, 20)) return Fail("PEER STAYED");
            }
            else
            {
                RunUntil(watch, 2f);
            }
            Console.WriteLine("OWN " + Format(own.position));
            Console.WriteLine("OTHER " + Format(other.position) + " " + Format(seen));

            var end = Network.Session.EndAsync();
            RunUntil(() => end.IsCompleted && !Network.Session.Exists, 5);
            UnityEngine.Object.Destroy(service);
            EngineHost.Frame();
            return 0;
        }
#endif

        public static string Program => PeerKit.Program("physicspeer", "NetworkPhysicsPeer");
    }
}
