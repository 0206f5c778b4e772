// Stand-in for Unity Localization's LocalizedAsset<T>: a table and entry key; loads the entry's asset from the
// selected locale's asset table that the run registered (LocalizationSettings.RegisterAssetTable), else null.
using System;
using System.Threading.Tasks;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public partial class LocalizedAsset<TObject> where TObject : Object
    {
        [SerializeField] private string m_TableReference = "";
        [SerializeField] private string m_TableEntryReference = "";

        public string TableReference { get => m_TableReference; set => m_TableReference = value; }
        public string TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }

        public AsyncOperationHandle<TObject> LoadAssetAsync() =>
            new AsyncOperationHandle<TObject>(Task.FromResult(LocalizationSettings.SelectedLocale?.FindAsset(m_TableReference, m_TableEntryReference) as TObject));
    }
}
