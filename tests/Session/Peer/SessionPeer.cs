// The two processes of the session test, one game each: "host" hosts a session, registers its player and, once the
// other user is ready, loads the level, scores and drowns; "join" joins from "+connect_lobby <id>", asks the host for player 2
// and waits to see the host's scene, round, score and death. Each has its own save with its own badge, and prints what it saw.
// "guest" joins and asks the same, then stays until the session ends, frozen (no frames, no packets) from a
// "freeze" line on its input to the next line; a "leave" line ends its session. Each disconnect event is told with the
// remote user count read in it.
// Arguments: host | join +connect_lobby <lobby id> | guest +connect_lobby <lobby id>
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SBM.Shared;
using SBM.Shared.Level;
using SBM.Shared.Networking;
using SBM.Shared.Save;
using Torviza.Networking;
using UnityEngine;
using static Tests.Shared.SharedRig;
using static Tests.PeerKit;

namespace Tests.Session
{
    public static class SessionPeer
    {
        public class ScoringGameManager : GameManager
        {
            public void Score(Team team, int score) => SetTeamScore(team, score);
        }

#if SESSION_PEER
        public static int Main(string[] args)
        {
            bool host = args[0] == "host";
            Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH",
                Path.Combine(Path.GetTempPath(), "standin-session-" + Guid.NewGuid().ToString("N")));
            EngineHost.Reset();
            EngineHost.SetBuildScenes("Boot", "Level");
            EngineHost.RegisterScene("Level", () =>
            {
                SpawnPoint(-2);
                SpawnPoint(2);
                NewGameManager<ScoringGameManager>(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 0.3f; c.TeamsEnabled = true; });
            });
            EngineHost.Boot();
            Audio(out _, out _);
            RegisterPlayerPrefabs();
            var network = new GameObject("Network");
            network.AddComponent(typeof(Network).Assembly.GetType("Torviza.Networking.Steam.SteamService"));
            UnityEngine.Object.DontDestroyOnLoad(network);
            // Frames run faster than real time here, so a busy peer would time out: timeouts are off, as the debug console sets them.
            NetworkSystem.TimeoutEnabled = false;
            SaveSystem.Story.Badges.Unlock(LevelSystem.GetStoryLevel(host ? 3 : 7).CompletionBadge);

            var events = new System.Collections.Generic.List<string>();
            NetworkSystem.OnSessionHosted += () => events.Add("hosted");
            NetworkSystem.OnSessionJoined += () => events.Add("joined");
            NetworkSystem.OnUserConnectionReady += (id, info) => events.Add(info.IsHost ? "readyHost" : "ready");
            NetworkSystem.OnRemoteUserSceneStateConflict += (id, info, state) => events.Add((info.IsHost ? "hostScene" : "scene") + state.TargetSceneIndex);
            NetworkSystem.OnUserDisconnected += (id, info, reason) => events.Add(reason.ToString() + NetworkSystem.RemoteUserCount);

            if (host)
            {
                NetworkSystem.HostSession(2, SessionAccess.Public);
                if (!RunUntil(() => NetworkSystem.IsHost, 10)) return Fail("HOST");
                NetworkSystem.RequestPlayerRegistration(1, 0, 0);
                Console.WriteLine("LOBBY " + Network.Session.Id);
                if (!RunUntil(() => NetworkSystem.IsReadyForCoop, 20)) return Fail("NO PEER");
                SceneSystem.LoadScene("Level");
                if (!RunUntil(() => GameManager.Exists && GameManager.Instance.RoundState == RoundState.Started, 20)) return Fail("NO ROUND");
                ((ScoringGameManager)GameManager.Instance).Score(Team.Red, 2);
                Player.GetByNumber(1).Kill(DeathType.Drowning);
                if (!RunUntil(() => PlayerRoster.Profiles.Count == 2, 20)) return Fail("NO REQUEST");
            }
            else
            {
                NetworkSystem.AcceptPreLaunchInvitation();
                if (!RunUntil(() => NetworkSystem.IsConnectedToHost, 20)) return Fail("JOIN");
                NetworkSystem.RequestPlayerRegistration(2, 0, 1);
                if (args[0] == "guest")
                {
                    var told = Task.Run(Console.ReadLine);
                    RunUntil(() =>
                    {
                        if (told.IsCompleted && told.Result == "freeze") { Console.ReadLine(); told = Task.Run(Console.ReadLine); }
                        if (told.IsCompleted && told.Result == "leave") { NetworkSystem.EndSession(); told = Task.Run(Console.ReadLine); }
                        return !NetworkSystem.IsInSession;
                    }, 120);
                    Console.WriteLine("ENDED " + string.Join(" ", events));
                    return 0;
                }
                if (!RunUntil(() => GameManager.Exists && GameManager.Instance.GetTeamScore(Team.Red) == 2 && PlayerRoster.Profiles.Count == 2
                    && Player.GetByNumber(1) != null && !Player.GetByNumber(1).Alive, 30)) return Fail("NO SCORE");
                Console.WriteLine("DEATH " + Player.GetByNumber(1).LastDeathType);
                Console.WriteLine("ROUND " + GameManager.Instance.RoundState);
                Console.WriteLine("SCORE " + GameManager.Instance.GetTeamScore(Team.Red));
            }

            Console.WriteLine("SCENE " + SceneSystem.CurrentScene.name);
            Console.WriteLine("ROSTER " + string.Join(" ", PlayerRoster.Profiles.Select(p => p.PlayerNumber + (p.IsLocal ? "L" : "R") + p.InputDeviceIndex)));
            var remote = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));
            Console.WriteLine("BADGES " + string.Join(" ", Enumerable.Range(1, LevelSystem.StoryLevelCount)
                .Where(n => remote.IsUnlocked(LevelSystem.GetStoryLevel(n).CompletionBadge))));
            if (host) RunUntil(() => NetworkSystem.RemoteUserCount == 0, 30);
            else
            {
                NetworkSystem.EndSession();
                RunUntil(() => !NetworkSystem.IsInSession, 5);
            }
            Console.WriteLine("ENDED " + PlayerRoster.Profiles.Count);
            Console.WriteLine("EVENTS " + string.Join(" ", events.Distinct()));
            return 0;
        }
#endif

        public static string Program => PeerKit.Program("sessionpeer", "SessionPeer");
    }
}
