/*
 * Switches both score particle objects on when a body carrying a Player enters this trigger, and
 * off again on world reset.
 */
using SBM.Shared;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.GameModes.Basketball
{
    public class Fireworks : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private GameObject ScoreParticles_A;
        [SerializeField] private GameObject ScoreParticles_B;

        void IWorldResettable.OnWorldReset()
        {
            // Reset turns both off, so the next player entry can switch them on again.
            this.ScoreParticles_A.SetActive(false);
            this.ScoreParticles_B.SetActive(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody.GetComponent<Player>() != null)
            {
                this.ScoreParticles_A.SetActive(true);
                this.ScoreParticles_B.SetActive(true);
            }
        }
    }
}
