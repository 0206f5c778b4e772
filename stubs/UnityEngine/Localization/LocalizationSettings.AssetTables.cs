// Stand-in for Unity Localization's LocalizationSettings (continued). RegisterAssetTable is stand-in only: the run
// gives a locale's asset table.
using System.Collections.Generic;

namespace UnityEngine.Localization.Settings
{
    public static partial class LocalizationSettings
    {
        public static void RegisterAssetTable(Locale locale, string table, IDictionary<string, Object> entries)
        {
            foreach (var e in entries) locale.m_Assets[(table, e.Key)] = e.Value;
        }
    }
}
