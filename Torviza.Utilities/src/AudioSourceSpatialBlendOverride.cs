/*
 * Forces the sibling AudioSource's spatial blend to the serialized value every frame, overwriting
 * changes made elsewhere; the default of 1 means fully 3D.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Torviza.Utilities
{
    public class AudioSourceSpatialBlendOverride : MonoBehaviour
    {
        [SerializeField] private float SpatialBlend = 1;
        private AudioSource source;

        private void Awake()
        {
            source = GetComponent<AudioSource>();
        }

        private void Update()
        {
            if (source.spatialBlend != SpatialBlend)
            {
                source.spatialBlend = SpatialBlend;
            }
        }
    }
}
