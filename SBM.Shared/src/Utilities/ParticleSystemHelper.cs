using UnityEngine;

// This script is used to remove the parent of a particle system, and makes sure that the system stops playing.

namespace SBM.Shared.Utilities
{
    public static class ParticleSystemHelper
    {
        public static void DetachFromParent(
            this ParticleSystem ps,
            bool stopEmission = true,
            ParticleSystemStopAction stopAction = ParticleSystemStopAction.Destroy)
        {
            Transform transform = ps.transform;
            Transform parentPrev = transform.parent;
            transform.parent = null;

            ParticleSystem.MainModule main = ps.main;
            main.loop = false;
            main.stopAction = stopAction;

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = !stopEmission;

            if (parentPrev != null)
                ps.name += " (detached from: " + parentPrev.name + ")";
        }
    }
}
