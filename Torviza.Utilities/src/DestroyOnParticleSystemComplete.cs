/*
 * Destroys its GameObject in the first Update where the sibling ParticleSystem, child systems
 * included, reports nothing alive.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class DestroyOnParticleSystemComplete : MonoBehaviour
    {
        private ParticleSystem ps;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            if (!ps.IsAlive())
            {
                Destroy(this.gameObject);
            }
        }
    }
}
