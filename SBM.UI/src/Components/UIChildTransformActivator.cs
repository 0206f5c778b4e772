using UnityEngine;

namespace SBM.UI.Components
{
    [ExecuteInEditMode]
    /// <summary>
    /// A component which manages whether its children transforms are active in the hierarchy
    /// on enable.
    /// </summary>
    public class UIChildTransformActivator : MonoBehaviour
    {
        [SerializeField] private bool childrenActive;

        private void OnEnable() {
            Refresh();
        }

        private void OnTransformChildrenChanged() {
            Refresh();
        }


        private void Refresh() {
            for(int i = 0; i < transform.childCount; ++i) {
                transform.GetChild(i).gameObject.SetActive(childrenActive);
            }
        }

        private void Update() {
            if(Application.isEditor && !Application.isPlaying) {
                Refresh();
            }
        }
    }
}
