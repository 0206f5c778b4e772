// Stand-in for the Deform plug-in's Deformable: keeps the deformers added to its mesh (no mesh deformation is computed).
using System.Collections.Generic;
using UnityEngine;

namespace Deform
{
    public partial class Deformable : MonoBehaviour
    {
        private readonly List<Deformer> deformers = new List<Deformer>();

        public void AddDeformer(Deformer deformer, bool preventDuplicates = false)
        {
            if (!preventDuplicates || !deformers.Contains(deformer))
                deformers.Add(deformer);
        }

        public void RemoveDeformer(Deformer deformer) => deformers.Remove(deformer);
    }
}
