/*
 * Each frame, in edit mode too, writes CrowdExcitementFactor into the crowd material;
 * RegenerateAllCrowds hands its colour array to every active Crowd and rebuilds it.
 */
using UnityEngine;

namespace SBM.Objects.World5.Crowd
{
    [ExecuteInEditMode]
    public class CrowdManager : MonoBehaviour
    {
        [SerializeField]
        private Material CrowdMaterial;
        [SerializeField]
        private Color[] CrowdColors;
        public float CrowdExcitementFactor = 2f;

        private void Update()
        {
            CrowdMaterial.SetFloat("_ExcitementFactor", CrowdExcitementFactor);
        }

        public void RegenerateAllCrowds()
        {
            foreach (Crowd crowd in FindObjectsOfType<Crowd>())
            {
                // Arrays are reference types, so all crowds share this one palette.
                crowd.CrowdColors = CrowdColors;
                crowd.Regenerate();
            }
        }
    }
}
