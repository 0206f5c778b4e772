/*
 * Describes a straight pipe between two points: equality compares both endpoints exactly, the axis
 * test uses its unit direction, and a physics query collects Scaffolding components at its
 * midpoint.
 */
using System.Linq;
using Torviza.Utilities.LayerHelper;
using UnityEngine;

namespace SBM.Objects.World5.Scaffolding
{
    [System.Serializable]
    public struct ScaffoldPipeData
    {
        public Vector3 Start;
        public Vector3 End;

        /// <summary>
        /// Exact, ordered comparison, so a pipe with swapped endpoints is not equal.
        /// </summary>
        public static bool operator == (ScaffoldPipeData a, ScaffoldPipeData b)
        {
            return a.Start == b.Start && a.End == b.End;
        }
        public static bool operator != (ScaffoldPipeData a, ScaffoldPipeData b)
        {
            return !(a == b);
        }

        public Vector3 Direction => (End - Start).normalized;

        public bool IsOnAxis(Vector3 axis)
        {
            Vector3 normalized = Direction;

            // Uses the first axis component of magnitude 1 and ignores sign, so a pipe along -y
            // passes for axis (0,1,0); an axis with no unit component gives false.
            if (Mathf.Approximately(Mathf.Abs(axis.x), 1))
                return Mathf.Approximately(Mathf.Abs(normalized.x), Mathf.Abs(axis.x));
            else if (Mathf.Approximately(Mathf.Abs(axis.y), 1))
                return Mathf.Approximately(Mathf.Abs(normalized.y), Mathf.Abs(axis.y));
            return Mathf.Approximately(Mathf.Abs(axis.z), 1) && Mathf.Approximately(Mathf.Abs(normalized.z), Mathf.Abs(axis.z));
        }
        public float Length => Vector3.Distance(Start, End);

        public Scaffolding[] GetOverlappingScaffolds()
        {
            Vector3 start = Start + Direction * 0.1f;
            Vector3 end = End - Direction * 0.1f;
            // Probes a 0.05-radius sphere at the pipe's middle, ignoring triggers and colliders
            // without a Scaffolding component.
            return Physics.OverlapSphere(Vector3.Lerp(start, end, 0.5f), 0.05f, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore)
                .Select(c => c.GetComponent<Scaffolding>())
                .Where(s => s != null)
                .ToArray();
        }
    }
}
