// Stand-in for Facepunch.Steamworks' LobbyQuery: lists the public, joinable lobbies in the shared folder whose
// owner is running, filtered by numeric lobby data. All lobbies are on this machine, so every distance matches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public partial class LobbyQuery
    {
        private int maxResults = 50;
        private readonly List<(string key, int value, Func<int, int, bool> test)> filters = new();

        public LobbyQuery WithMaxResults(int max) { maxResults = max; return this; }
        public LobbyQuery FilterDistanceClose() => this;
        public LobbyQuery FilterDistanceFar() => this;
        public LobbyQuery FilterDistanceWorldwide() => this;
        public LobbyQuery WithEqual(string key, int value) => With(key, value, (l, v) => l == v);
        public LobbyQuery WithNotEqual(string key, int value) => With(key, value, (l, v) => l != v);
        public LobbyQuery WithHigher(string key, int value) => With(key, value, (l, v) => l > v);
        public LobbyQuery WithLower(string key, int value) => With(key, value, (l, v) => l < v);

        private LobbyQuery With(string key, int value, Func<int, int, bool> test)
        {
            filters.Add((key, value, test));
            return this;
        }

        public Task<Lobby[]> RequestAsync()
        {
            var found = new List<Lobby>();
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(StandInStore.LobbyPath(0))))
            {
                if (found.Count >= maxResults || !ulong.TryParse(Path.GetFileName(file), out ulong id)) continue;
                var r = StandInStore.Read(file);
                if (r == null || r["type"] != "public" || r["joinable"] != "1" || !new Lobby(id).Owner.IsOnline) continue;
                bool match = true;
                foreach (var (key, value, test) in filters)
                    match &= r.TryGetValue("data." + key, out var s) && int.TryParse(s, out int l) && test(l, value);
                if (match) found.Add(new Lobby(id));
            }
            // When no lobby matches, this gives an empty array, whereas Facepunch's RequestAsync
            // gives null.
            return Task.FromResult(found.ToArray());
        }
    }
}
