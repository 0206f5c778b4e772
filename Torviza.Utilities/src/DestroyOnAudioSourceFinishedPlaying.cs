/*
 * Destroys its GameObject on the first frame after finding a sibling AudioSource that is not
 * playing. Without an AudioSource it keeps looking and never destroys.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class DestroyOnAudioSourceFinishedPlaying : MonoBehaviour
    {
        private AudioSource source;

        private void Update()
        {
            if (source == null)
            {
                source = GetComponent<AudioSource>();
            }
            else if (!source.isPlaying)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
