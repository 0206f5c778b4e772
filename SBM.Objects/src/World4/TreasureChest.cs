/*
 * Loops a lid animation by evaluating a curve over a running clock and restarting the clock after
 * the curve's duration.
 */
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World4
{

    /// <summary>
    /// Animates the lid of the treasure chest.
    /// </summary>
    public class TreasureChest : MonoBehaviour, IWorldResettable
    {
        [SerializeField] GameObject TreasureChestLid;
        [SerializeField] AnimationCurve LidRotVsTime;

        float elapsed;

        void IWorldResettable.OnWorldReset()
        {
            // World reset starts the lid cycle from the beginning.
            elapsed = 0;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;

            //Start the animation from the beginning
            if (elapsed > LidRotVsTime.Duration())
            {
                // Time past the curve's duration is dropped rather than carried over, so the loop
                // restarts exactly at zero.
                elapsed = 0;
            }

            // The curve value is the lid's local X angle in degrees.
            TreasureChestLid.transform.localEulerAngles = new Vector3(LidRotVsTime.Evaluate(elapsed), 0, 0);
        }
    }
}
