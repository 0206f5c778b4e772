// The shared part of the two-process tests, compiled into the tests and into each peer program: the peers' frame
// loop and failure line, where a peer program is built, and the tests' side that starts peers and reads what they print.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Tests
{
    public static class PeerKit
    {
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

        public static int Fail(string what)
        {
            Console.WriteLine("FAILED " + what);
            return 1;
        }

        // A peer program, built beside the tests' output by its own project into tests/bin/<folder>.
        public static string Program(string folder, string assembly)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir.Parent.Parent.FullName, folder, dir.Parent.Name, dir.Name, assembly + ".dll");
        }
    }

    // Peer processes that share a Steam folder (the given one, or their own, deleted with them), with what they print.
    public sealed class Peers : IDisposable
    {
        public readonly string Dir;
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        private readonly bool ownDir;
        private readonly Dictionary<Process, List<string>> lines = new Dictionary<Process, List<string>>();

        public Peers(string dir = null)
        {
            ownDir = dir == null;
            Dir = dir ?? Path.Combine(Path.GetTempPath(), "standin-peers-" + Guid.NewGuid().ToString("N"));
        }

        public Process Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
            start.Environment["STANDIN_STEAM_SHARED_DIR"] = Dir;
            start.Environment.Remove("STANDIN_STEAM_ID");
            foreach (var setting in Env) start.Environment[setting.Key] = setting.Value;
            foreach (var arg in args.Prepend(program)) start.ArgumentList.Add(arg);
            var process = Process.Start(start);
            var said = lines[process] = new List<string>();
            process.OutputDataReceived += (o, e) => { lock (said) said.Add(e.Data ?? ""); };
            process.BeginOutputReadLine();
            return process;
        }

        public string Said(Process p, string prefix) { lock (lines[p]) return lines[p].FirstOrDefault(l => l.StartsWith(prefix)); }

        public string Output(Process p) { lock (lines[p]) return string.Join("\n", lines[p]); }

        // The first line with the prefix, waited for while the process runs; null if none came in time.
        public string WaitFor(Process p, string prefix, float seconds)
        {
            var clock = Stopwatch.StartNew();
            while (Said(p, prefix) == null && !p.HasExited && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(20);
            return Said(p, prefix);
        }

        // Starts "host", then "join +connect_lobby <id>" once the host prints its lobby; true when both end well in time.
        public bool HostAndJoin(string program, int milliseconds, out Process host, out Process peer)
        {
            host = Run(program, "host");
            peer = null;
            string lobby = WaitFor(host, "LOBBY ", 30);
            if (lobby == null) return false;
            peer = Run(program, "join", "+connect_lobby", lobby.Substring(6));
            if (!host.WaitForExit(milliseconds) || !peer.WaitForExit(milliseconds)) return false;
            host.WaitForExit();
            peer.WaitForExit();
            return host.ExitCode == 0 && peer.ExitCode == 0;
        }

        public string All => string.Join("\n--\n", lines.Keys.Select(Output));

        public void Dispose()
        {
            foreach (var p in lines.Keys)
                if (!p.HasExited) p.Kill();
            if (ownDir && Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }
}
