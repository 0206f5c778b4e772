// Stand-in for Facepunch.Steamworks' SteamClient: one user a process, its id and name from settings
// (STANDIN_STEAM_ID, STANDIN_STEAM_NAME), recorded in the shared folder with its UDP port.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Steamworks
{
    public static partial class SteamClient
    {
        // Steam64 ids of individual accounts start here.
        private const ulong IndividualBase = 76561197960265728UL;

        public static bool IsValid { get; private set; }
        /// <summary>
        /// Logged on here just means initialized, while Facepunch asks Steam whether the user is
        /// logged on.
        /// </summary>
        public static bool IsLoggedOn => IsValid;
        public static SteamId SteamId { get; private set; }
        public static string Name { get; private set; }

        internal static uint AppId { get; private set; }
        private static readonly Queue<Action> callbacks = new Queue<Action>();

        // The stand-in is always the Steam client that started the game.
        public static bool RestartAppIfNecessary(uint appid) => false;

        /// <summary>
        /// In Facepunch, asyncCallbacks set to true runs callbacks on a background loop; here the
        /// flag is ignored, so no callback is raised until RunCallbacks is called.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (IsValid) throw new Exception("Calling SteamClient.Init but is already initialized");
            int pid = Environment.ProcessId;
            string id = Environment.GetEnvironmentVariable("STANDIN_STEAM_ID");
            SteamId = string.IsNullOrEmpty(id) ? IndividualBase + (ulong)pid : ulong.Parse(id);
            Name = Environment.GetEnvironmentVariable("STANDIN_STEAM_NAME") is { Length: > 0 } n ? n : "Player" + pid;
            AppId = appid;
            int port = SteamNetworking.Open();
            StandInStore.Write(StandInStore.UserPath(SteamId), new Dictionary<string, string>
                { ["port"] = port.ToString(), ["pid"] = pid.ToString(), ["name"] = Name });
            SteamFriends.Start();
            IsValid = true;
        }

        public static void Shutdown()
        {
            if (!IsValid) return;
            SteamMatchmaking.LeaveAll();
            SteamNetworking.CloseSocket();
            StandInStore.Write(StandInStore.UserPath(SteamId), new Dictionary<string, string>
                { ["port"] = "0", ["pid"] = "0", ["name"] = Name });
            callbacks.Clear();
            IsValid = false;
        }

        internal static void Queue(Action callback) => callbacks.Enqueue(callback);

        public static void RunCallbacks()
        {
            if (!IsValid) return;
            SteamNetworking.Pump();
            SteamFriends.Poll();
            SteamMatchmaking.Poll();
            while (callbacks.Count > 0)
            {
                var callback = callbacks.Dequeue();
                try { callback(); }
                catch (Exception e) when (Dispatch.OnException != null) { Dispatch.OnException(e); }
            }
        }
    }
}
