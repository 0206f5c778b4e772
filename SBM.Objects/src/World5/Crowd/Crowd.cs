/*
 * Builds a row of crowd units under this object from a prefab, each with a random colour, jump
 * height and jump speed passed to its renderer through a property block, in edit mode as well as
 * play mode. Excitement is written to the shared crowd material, so it reaches every renderer
 * using that material rather than one crowd.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

namespace SBM.Objects.World5.Crowd
{
    [ExecuteInEditMode]
    public class Crowd : MonoBehaviour
    {
        [Header("Crowd Generation")]
        [SerializeField]
        private Material CrowdMaterial;
        [SerializeField]
        private GameObject Prefab_CrowdSingle;
        /// <summary>
        /// Public so CrowdManager can replace the palette before regenerating; Regenerate picks an
        /// index with the integer Random.Range, whose upper bound is exclusive.
        /// </summary>
        public Color[] CrowdColors;
        [SerializeField]
        private Vector3 Spacing = new Vector3(1f, 0f, 0f);
        [SerializeField]
        private int CrowdSize = 100;

        [Header("Crowd Movement")]
        public float ExcitementFactor = 1f;
        [SerializeField]
        private float MinJumpSpeed = 1f;
        [SerializeField]
        private float MaxJumpSpeed = 2f;
        [SerializeField]
        private float MinJumpHeight = 0.1f;
        [SerializeField]
        private float MaxJumpHeight = 1f;

        private List<GameObject> crowdUnits;
        private List<int> crowdMovementOffsetFactor;

        void Start()
        {
            Regenerate();
        }

        /// <summary>
        /// While the object is selected in the editor, pushes the inspector value into the material
        /// on every gizmo draw.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            SetCrowdExcitementFactor(ExcitementFactor);
        }

        public void SetCrowdExcitementFactor(float factor)
        {
            CrowdMaterial.SetFloat("_ExcitementFactor", factor);
        }

        public void Regenerate()
        {
            //Destroy previously generated entries
            foreach (Transform child in GetComponentsInChildren<Transform>().Where(t => t != transform))
            {
                // Destroying a unit also destroys its children, which still come later in the
                // list; Unity's equality reports those as null, so they are skipped.
                if (child != null)
                    DestroyImmediate(child.gameObject);
            }
            //Spawn new entries
            for (int i = 0; i < CrowdSize; i++)
            {
                GameObject crowdUnitGO = Instantiate(Prefab_CrowdSingle);
                crowdUnitGO.transform.parent = transform;
                // Units are laid out in a line, e.g. with Spacing (1,0,0) the fourth unit (i = 3)
                // sits at x = 3.
                crowdUnitGO.transform.localPosition = Spacing * i;
                crowdUnitGO.transform.localScale = 1.5f * Vector3.one;
                crowdUnitGO.isStatic = false;
                crowdUnitGO.layer = gameObject.layer;

                // A property block gives each unit its own shader values while all units keep
                // sharing one material.
                MaterialPropertyBlock mpb = new MaterialPropertyBlock();
                //Set specific color
                mpb.SetColor("_Color", CrowdColors[Random.Range(0, CrowdColors.Length)]);
                //Give different jump heights
                mpb.SetFloat("_JumpHeight", Random.Range(MinJumpHeight, MaxJumpHeight));
                //Give different jump speeds
                mpb.SetFloat("_JumpSpeed", Random.Range(MinJumpSpeed, MaxJumpSpeed));
                crowdUnitGO.GetComponent<Renderer>().SetPropertyBlock(mpb);
            }
        }
    }
}
