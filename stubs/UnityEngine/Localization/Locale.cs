// Stand-in for Unity Localization's Locale: a language by code, holding the string tables that the run registered.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public partial class Locale : ScriptableObject
    {
        [System.NonSerialized] internal readonly Dictionary<(string table, string key), string> m_Strings = new Dictionary<(string, string), string>();

        public string Code { get; private set; }

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.Code = code;
            locale.name = code;
            return locale;
        }

        internal string Find(string table, string key) => m_Strings.TryGetValue((table ?? "", key ?? ""), out var s) ? s : null;
    }
}
