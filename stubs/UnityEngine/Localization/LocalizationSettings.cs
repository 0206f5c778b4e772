// Stand-in for Unity Localization's LocalizationSettings: the available locales and the selected one (the first
// available until one is selected). RegisterTable is stand-in only: the run gives a locale's string table.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Settings
{
    public static partial class LocalizationSettings
    {
        static Locale s_Selected;

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => s_Selected != null ? s_Selected : AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null;
            set
            {
                if (s_Selected == value) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public static void RegisterTable(Locale locale, string table, IDictionary<string, string> entries)
        {
            foreach (var e in entries) locale.m_Strings[(table, e.Key)] = e.Value;
        }
    }

    public partial class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }
}
