/*
 * Stands in a deformable copy of a renderer for wormhole suck-in effects. Initialize builds the
 * copy once, with its own mesh and the original's materials, and registers for world resets; Awake
 * then hides the copy under the original. On suck-in start, the copy is shown in place of the
 * original and the rigidbody's object is hidden; on end, the copy is hidden again. A world reset
 * or ResetModel brings the original back. Initialize runs from whichever of Awake, OnWorldReset
 * and ResetModel comes first.
 */
using UnityEngine;
using Deform;
using static Deform.Deformable;
using SBM.Shared.Interfaces;
using SBM.Shared;
using Torviza.Utilities.LayerHelper;

namespace SBM.Objects.Common.Wormhole
{
    [RequireComponent(typeof(Renderer))]
    public class WormholeSuckable : MonoBehaviour, IWorldResettable, IWormholeSuckable
    {
        /// <summary>
        /// The Rigidbody found on this object or a parent; null when none exists.
        /// </summary>
        public Rigidbody Rigidbody { get => rb; }
        public GameObject Copy { get => copy; }

        private Rigidbody rb;
        private Renderer original;
        private GameObject copy;
        private MeshFilter mf;
        private MeshRenderer mr;
        private Deformable deformable;
        private Mesh bakedMesh;

        /// <summary>
        /// Guards Initialize, so the copy and the reset registration are made only once.
        /// </summary>
        private bool initialized;
        private void Initialize()
        {
            if (initialized)
                return;

            bakedMesh = new Mesh();
            rb = GetComponentInParent<Rigidbody>();
            original = GetComponent<Renderer>();

            WorldResetHandler.RegisterWorldResettable(this);

            copy = new GameObject("WormholeSuckableMesh : " + original.name);
            mf = copy.AddComponent<MeshFilter>();
            mr = copy.AddComponent<MeshRenderer>();
            deformable = copy.AddComponent<Deformable>();
            switch (original)
            {
                case SkinnedMeshRenderer smr:
                    // Skinned meshes are baked here to give the copy a static mesh of the pose at
                    // that moment.
                    Mesh m = new();
                    smr.BakeMesh(m);
                    mf.sharedMesh = m;
                    break;
                // This pattern variable shadows the field mr, so inside this case it is the
                // original renderer, not the copy's.
                case MeshRenderer mr:
                    Mesh originialMesh = mr.GetComponent<MeshFilter>().sharedMesh;
                    // Instantiate gives the copy its own mesh rather than the original's shared
                    // one.
                    mf.sharedMesh = Instantiate(originialMesh);
                    break;
                // Other renderer types leave the copy with no mesh.
                default:
                    break;
            }

            mr.materials = original.sharedMaterials;
            initialized = true;
        }

        private void Awake()
        {
            Initialize();
            Hide();
        }

        private void Start()
        {
            if (Wormhole.Instance != null)
            {
                foreach (Deformer deformer in Wormhole.Instance.SuckInDeformers)
                {
                    // Deformers are attached only if a Wormhole instance exists when Start runs.
                    deformable.AddDeformer(deformer, true);
                }
            }
        }

        private void OnDestroy()
        {
            if (Wormhole.Instance != null)
            {
                foreach (Deformer deformer in Wormhole.Instance.SuckInDeformers)
                {
                    deformable.RemoveDeformer(deformer);
                }
            }

            // The copy is destroyed along with this component.
            Destroy(copy);
        }

        void IWorldResettable.OnWorldReset()
        {
            if (!initialized)
                Initialize();

            ResetModel();
        }

        void IWormholeSuckable.OnSuckInStart()
        {
            Transform copyTransform = copy.transform;
            copyTransform.parent = original.transform;
            copyTransform.localPosition = Vector3.zero;
            copyTransform.localEulerAngles = Vector3.zero;
            copyTransform.localScale = Vector3.one;

            // Re-bakes into the reused bakedMesh, so the copy matches the skinned pose at the
            // moment suck-in starts.
            if (original is SkinnedMeshRenderer smr)
            {
                smr.BakeMesh(bakedMesh);
                mf.sharedMesh = null;
                mf.sharedMesh = bakedMesh;
            }
            mr.materials = original.sharedMaterials;

            if (rb != null)
            {
                rb.gameObject.SetHidden(true);
            }
            original.enabled = false;
            mr.enabled = true;
            copy.layer = LayerHelper.DefaultLayer;
        }
        void IWormholeSuckable.OnSuckInEnd()
        {
            Hide();
        }
        /// <summary>
        /// Parks the hidden copy under the original with an identity local transform.
        /// </summary>
        private void Hide()
        {
            mr.enabled = false;
            Transform copyTransform = copy.transform;
            copyTransform.parent = original.transform;
            copyTransform.localPosition = Vector3.zero;
            copyTransform.localEulerAngles = Vector3.zero;
            copyTransform.localScale = Vector3.one;
        }

        public void ResetModel()
        {
            if(!initialized)
                Initialize();

            Hide();
            if (rb != null)
            {
                rb.gameObject.SetHidden(false);
            }
            original.enabled = true;
            // Also puts the original's object back on the default layer.
            original.gameObject.layer = LayerHelper.DefaultLayer;
        }
    }
}
