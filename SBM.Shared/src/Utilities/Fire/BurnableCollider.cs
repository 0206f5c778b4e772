using UnityEngine;

namespace SBM.Shared.Utilities.Fire
{
    /// <summary>
    /// Lets fires catch on this object's collider. FlammabilityFactor scales how readily they catch
    /// and how fast they burn; at 0 the collider can't burn and its fires go out.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class BurnableCollider : MonoBehaviour
    {
        [SerializeField] private float flammabilityFactor = 1f;

        public float FlammabilityFactor { get => flammabilityFactor; set => flammabilityFactor = value; }
        public Collider Collider { get; private set; }

        /// <summary>
        /// The material that this collider's fires burn: the nearest one in its parents, else one
        /// under its root.
        /// </summary>
        public BurnableMaterial Material { get; private set; }

        private void Awake()
        {
            Collider = GetComponent<Collider>();
            Material = GetComponentInParent<BurnableMaterial>();
            if (Material == null)
            {
                Material = transform.root.GetComponentInChildren<BurnableMaterial>();
            }
        }
    }
}
