// Stand-in for Unity Localization's LocalizedString: a table and entry key; gives the entry's text in the selected
// locale's table that the run registered (LocalizationSettings.RegisterTable), else the entry key itself.
using System;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    [Serializable]
    public partial class LocalizedString
    {
        [SerializeField] private string m_TableReference = "";
        [SerializeField] private string m_TableEntryReference = "";

        public LocalizedString() { }
        public LocalizedString(string tableReference, string tableEntryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = tableEntryReference;
        }

        public string TableReference { get => m_TableReference; set => m_TableReference = value; }
        public string TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }

        public string GetLocalizedString() =>
            LocalizationSettings.SelectedLocale?.Find(m_TableReference, m_TableEntryReference) ?? m_TableEntryReference ?? "";
    }
}
