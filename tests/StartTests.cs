using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartBootsShowsTheMenuAndRunsConsoleLinesThatLoadALevelSpawnPlayersAndHost()
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string example = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "example", "bin", bin.Parent.Name, bin.Name, "Example.dll");
            string dir = Path.Combine(Path.GetTempPath(), "standin-start-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(example);
            start.ArgumentList.Add("2000");
            start.Environment["STANDIN_PERSISTENT_DATA_PATH"] = dir;
            start.Environment["STANDIN_STEAM_SHARED_DIR"] = dir;
            start.Environment.Remove("STANDIN_STEAM_ID");
            using var process = Process.Start(start);
            process.StandardInput.Write("loadLevel 3\nsetPlayerSpawnCount 2\nawardBadgeCompletion 3\nhost\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), output);

            int Line(string text) => output.IndexOf(text + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(Line("[start] scene loaded: Logo") >= 0, output);
            Assert.True(Line("[start] scene loaded: Menu") > Line("[start] scene loaded: Logo"), output);
            Assert.True(Line("[start] scene loaded: Level_3") > Line("> loadLevel 3"), output);
            Assert.True(Line("Player 2 [P2] respawned") > Line("> setPlayerSpawnCount 2"), output);
            Assert.Contains("NetworkSession: Hosted session", output);
            Assert.DoesNotContain("Exception", output);
            Assert.True(File.Exists(Path.Combine(dir, "SBM_SaveData.sav")), output);
        }
    }
}
