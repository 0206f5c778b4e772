/*
 * Each frame aims this light at player 1 while that player is within the light's range, and
 * switches it off otherwise; with no player 1, the light keeps its last state.
 */
using UnityEngine;

namespace SBM.Objects.World5
{
    public class TrackingSpotlight : MonoBehaviour
    {
        Light spotlight;


        /// <summary>
        /// Caches the Light in Start; a Light on the same object is required.
        /// </summary>
        void Start() =>
            spotlight = GetComponent<Light>();


        void Update()
        {
            var player = Shared.Player.GetByNumber(1);

            if (player != null)
            {
                if (Vector3.Distance(player.transform.position, transform.position) <= spotlight.range)
                {
                    transform.LookAt(player.transform.position);
                    spotlight.enabled = true;
                }
                else 
                    spotlight.enabled = false;
            }
        }
    }
}
