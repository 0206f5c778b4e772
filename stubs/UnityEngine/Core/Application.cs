// Stand-in for Unity's Application: settings from environment variables (STANDIN_IS_EDITOR, STANDIN_PERSISTENT_DATA_PATH,
// STANDIN_APP_VERSION); Quit ends the host loop; logMessageReceived carries Debug output.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static bool isEditor => Environment.GetEnvironmentVariable("STANDIN_IS_EDITOR") == "1";
        public static bool isPlaying => !EngineHost.EditMode;
        public static bool isFocused { get; internal set; } = true;
        public static RuntimePlatform platform => isEditor
            ? (OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor)
            : (OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer);
        public static string version => Environment.GetEnvironmentVariable("STANDIN_APP_VERSION") ?? "1.0.0";
        /// <summary>
        /// A fixed value here; Unity gives the version of the running engine.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";
        public static string productName { get; set; } = AppDomain.CurrentDomain.FriendlyName;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Fixed here; Unity reports the device's current connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "standin-persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored here; Unity uses it as the process exit code on desktop players.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (EngineHost.QuitRequested) return;
            quitting?.Invoke();
            EngineHost.RequestQuit();
        }
        /// <summary>
        /// Only logs here; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void ResetEvents() { logMessageReceived = null; quitting = null; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
