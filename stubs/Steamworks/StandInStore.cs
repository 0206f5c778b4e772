// Stand-in for the Steam back end: the folder that the processes on this machine share (users, lobbies,
// lobby chat, invites) and the settings read from the environment. Files are locked while they are edited.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Steamworks
{
    internal static class StandInStore
    {
        internal static string Dir => Environment.GetEnvironmentVariable("STANDIN_STEAM_SHARED_DIR") is { Length: > 0 } d
            ? d : Path.Combine(Path.GetTempPath(), "standin-steam");

        internal static string UserPath(ulong id) => Sub("users", id.ToString());
        internal static string LobbyPath(ulong id) => Sub("lobbies", id.ToString());
        internal static string ChatPath(ulong id) => Sub("lobbies", id + ".chat");
        internal static string InvitePath(ulong id) => Sub("invites", id.ToString());

        private static string Sub(string folder, string name)
        {
            string dir = Path.Combine(Dir, folder);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        // A record is "key=value" lines.
        internal static Dictionary<string, string> Read(string path)
        {
            string text = WithFile(path, FileMode.Open, FileAccess.Read, FileShare.Read, s => new StreamReader(s).ReadToEnd());
            return text == null ? null : Parse(text);
        }

        internal static Dictionary<string, string> Parse(string text)
        {
            var rec = new Dictionary<string, string>();
            foreach (var line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                // Lines without '=' or with an empty key are skipped; a value keeps any later '=',
                // and a repeated key keeps its last value.
                if (eq > 0) rec[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return rec;
        }

        internal static void Write(string path, Dictionary<string, string> rec) =>
            WithFile(path, FileMode.Create, FileAccess.Write, FileShare.None, s => { Save(s, rec); return ""; });

        private static void Save(FileStream s, Dictionary<string, string> rec)
        {
            var sb = new StringBuilder();
            foreach (var kv in rec) sb.Append(kv.Key).Append('=').Append(kv.Value.Replace('\n', ' ')).Append('\n');
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            s.SetLength(0);
            s.Write(bytes, 0, bytes.Length);
        }

        // Edits an existing record under the file's lock; the edit returns false to leave it unchanged.
        // A record left with no members is deleted. Returns null when the file doesn't exist.
        internal static bool? Edit(string path, Func<Dictionary<string, string>, bool> edit)
        {
            bool? result = null;
            WithFile(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, s =>
            {
                var rec = Parse(new StreamReader(s).ReadToEnd());
                result = edit(rec);
                if (result == true) Save(s, rec);
                return "";
            });
            if (result == true && Read(path) is { } r && r.TryGetValue("members", out var m) && m.Length == 0)
            {
                File.Delete(path);
                File.Delete(path + ".chat");
            }
            return result;
        }

        internal static void Append(string path, string line) =>
            WithFile(path, FileMode.Append, FileAccess.Write, FileShare.None, s =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line.Replace('\n', ' ') + "\n");
                s.Write(bytes, 0, bytes.Length);
                return "";
            });

        // Lines added to a file since the given offset, which moves past them.
        internal static List<string> ReadNewLines(string path, ref long offset)
        {
            long from = offset, to = offset;
            string text = WithFile(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read, s =>
            {
                to = s.Length;
                if (to <= from) return "";
                s.Position = from;
                byte[] bytes = new byte[to - from];
                s.ReadExactly(bytes);
                return Encoding.UTF8.GetString(bytes);
            });
            var lines = new List<string>();
            if (string.IsNullOrEmpty(text)) return lines;
            int end = text.LastIndexOf('\n');
            if (end < 0) return lines;
            // The offset moves only past the last complete line, counted in UTF-8 bytes, so a
            // partly written line is read again later: from 0, "a\nb" gives ["a"] and offset 2.
            offset = from + Encoding.UTF8.GetByteCount(text.Substring(0, end + 1));
            lines.AddRange(text.Substring(0, end).Split('\n'));
            return lines;
        }

        internal static long Length(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        private static string WithFile(string path, FileMode mode, FileAccess access, FileShare share, Func<FileStream, string> use)
        {
            // A file held by another process throws IOException, so the open is retried every 2 ms
            // up to 500 times before the exception escapes; a missing file gives null at once.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var s = new FileStream(path, mode, access, share);
                    return use(s);
                }
                catch (FileNotFoundException) { return null; }
                catch (IOException) when (attempt < 500) { Thread.Sleep(2); }
            }
        }

        internal static bool ProcessAlive(string pid)
        {
            // A pid that doesn't parse or isn't positive counts as not alive.
            if (!int.TryParse(pid, out int id) || id <= 0) return false;
            try { return !Process.GetProcessById(id).HasExited; }
            catch (ArgumentException) { return false; }
        }

        internal static List<ulong> Ids(string list)
        {
            var ids = new List<ulong>();
            if (list != null)
                foreach (var s in list.Split(',', StringSplitOptions.RemoveEmptyEntries)) ids.Add(ulong.Parse(s));
            return ids;
        }
    }
}
