// Stand-in for Unity Localization's Locale (continued): the asset tables that the run registered.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public partial class Locale
    {
        [System.NonSerialized] internal readonly Dictionary<(string table, string key), Object> m_Assets = new Dictionary<(string, string), Object>();

        internal Object FindAsset(string table, string key) => m_Assets.TryGetValue((table ?? "", key ?? ""), out var a) ? a : null;
    }
}
