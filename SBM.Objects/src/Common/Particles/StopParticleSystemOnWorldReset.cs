/*
 * On world reset, stops and/or clears the attached particle system, optionally including its child
 * systems, as the two flags choose.
 */
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.Common.Particles
{
    [RequireComponent(typeof(ParticleSystem))]
    public class StopParticleSystemOnWorldReset : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private bool stopOnWorldReset = true;
        [SerializeField] private bool clearOnWorldReset = true;

        [SerializeField] private bool withChildren;

        void IWorldResettable.OnWorldReset()
        {
            if (TryGetComponent<ParticleSystem>(out var ps))
            {
                if (stopOnWorldReset)
                {
                    // Stopping with clear removes live particles at once; stopping alone lets them
                    // run out their lifetimes.
                    ps.Stop(withChildren, clearOnWorldReset ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
                }
                else if (clearOnWorldReset)
                {
                    // Clearing without stopping empties the system while it keeps emitting. With
                    // both flags false, nothing happens.
                    ps.Clear(withChildren);
                }
            }
        }
    }
}
