using System;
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
            using var peers = new Peers();
            string dataPath = Environment.GetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH");
            Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", peers.Dir);
            var start = peers.Run(example, "2000");
            Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", dataPath);
            start.StandardInput.Write("loadLevel 3\nsetPlayerSpawnCount 2\nawardBadgeCompletion 3\nhost\n");
            start.StandardInput.Close();
            Assert.True(start.WaitForExit(60000), peers.All);
            start.WaitForExit();

            var output = peers.Output(start) + "\n";
            int Line(string text) => output.IndexOf(text + "\n", StringComparison.Ordinal);
            Assert.True(Line("[start] scene loaded: Logo") >= 0, output);
            Assert.True(Line("[start] scene loaded: Menu") > Line("[start] scene loaded: Logo"), output);
            Assert.True(Line("[start] scene loaded: Level_3") > Line("> loadLevel 3"), output);
            Assert.True(Line("Player 2 [P2] respawned") > Line("> setPlayerSpawnCount 2"), output);
            Assert.Contains("NetworkSession: Hosted session", output);
            Assert.DoesNotContain("Exception", output);
            Assert.True(File.Exists(Path.Combine(peers.Dir, "SBM_SaveData.sav")), output);
        }
    }
}
