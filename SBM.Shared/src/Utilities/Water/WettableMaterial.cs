/*
 * Keeps a 0-to-1 wetness per object and shows it as material smoothness. Callers find materials
 * near a volume through the static registry of enabled instances, then call Wet on them, and each
 * frame Update ages TimeSinceWet and lowers wetness at dryingRate. Awake picks the renderer and,
 * when none are set, the colliders, before OnEnable adds the instance to the registry. OnDisable
 * takes it out again, so disabled objects are never found.
 */
using System.Collections.Generic;
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Wetness of an object (0 dry to 1 soaked) that water wets through its colliders. It dries
    /// over time and shows on its renderer's glossiness.
    /// </summary>
    public class WettableMaterial : MonoBehaviour
    {
        [Tooltip("Colliders that water wets; empty takes those of this object and its children.")]
        [SerializeField] private Collider[] wettableColliders;
        [SerializeField] private float dryingRate = 0.05f;
        [SerializeField] private int materialIndex;
        [SerializeField] private float drySmoothness = 0.15f;
        [SerializeField] private float wetSmoothness = 0.85f;

        private static readonly List<WettableMaterial> WettableMaterialsInScene = new List<WettableMaterial>();
        public static int CountInScene => WettableMaterialsInScene.Count;

        private Renderer rend;
        private float wetness;

        public float Wetness
        {
            get => wetness;
            set
            {
                // Clamped, so Wet(2) on a dry object gives 1; with the default smoothness values a
                // wetness of 0.5 shows as 0.15 + 0.7 × 0.5 = 0.5.
                wetness = Mathf.Clamp01(value);
                if (rend != null)
                {
                    rend.SetGlossiness(materialIndex, Mathf.Lerp(drySmoothness, wetSmoothness, wetness));
                }
            }
        }

        /// <summary>
        /// float.MaxValue marks an object never wetted or since reset; Wet sets it to 0.
        /// </summary>
        public float TimeSinceWet { get; private set; } = float.MaxValue;
        public int WettableColliderCount => wettableColliders.Length;

        public Collider GetWettableCollider(int index) => wettableColliders[index];

        /// <summary>
        /// Fills list from its start with the materials that have a collider within bounds, and
        /// returns their count. Entries past the count are left from earlier calls.
        /// </summary>
        public static int FindWithinBounds(Bounds bounds, List<WettableMaterial> list)
        {
            int count = 0;
            foreach (var material in WettableMaterialsInScene)
            {
                foreach (var col in material.wettableColliders)
                {
                    // The break after a match adds a material once, however many of its colliders
                    // touch the bounds; null or disabled colliders are skipped.
                    if (col != null && col.enabled && col.bounds.Intersects(bounds))
                    {
                        if (count < list.Count)
                        {
                            list[count] = material;
                        }
                        else
                        {
                            list.Add(material);
                        }
                        count++;
                        break;
                    }
                }
            }
            return count;
        }

        public void Wet(float amount)
        {
            Wetness += amount;
            TimeSinceWet = 0;
        }

        public void ResetWetness()
        {
            Wetness = 0;
            TimeSinceWet = float.MaxValue;
        }

        private void Awake()
        {
            rend = GetComponent<Renderer>();
            if (wettableColliders.Length == 0)
            {
                wettableColliders = GetComponentsInChildren<Collider>();
            }
        }

        private void OnEnable()
        {
            WettableMaterialsInScene.Add(this);
        }

        private void OnDisable()
        {
            WettableMaterialsInScene.Remove(this);
        }

        private void Update()
        {
            // Left at float.MaxValue so the never-wet mark is kept.
            if (TimeSinceWet < float.MaxValue)
            {
                TimeSinceWet += Time.deltaTime;
            }
            if (wetness > 0 && TimeSinceWet > 0)
            {
                // Goes through the setter, so the value never drops below 0 and the glossiness
                // follows; at the default 0.05 per second a soaked object dries fully in 20
                // seconds of scaled time.
                Wetness -= dryingRate * Time.deltaTime;
            }
        }
    }
}
