/*
 * When the getHighestParent checkbox is ticked, looks up the highest Rigidbody among testOn's
 * parents and stores it in highestParent.
 */
using UnityEngine;
using System.Collections.Generic;
using Torviza.Networking;



namespace Torviza.Networking.Tests {
    public class GetComponentExtensionsTest : MonoBehaviour {

        [SerializeField] private bool               getHighestParent;
        [SerializeField] private Rigidbody          testOn;
        [SerializeField] private List<Component>    comps = new List<Component>();
        [SerializeField] private Rigidbody          highestParent;

        private void FixedUpdate() {
            if (getHighestParent) {
                // Clearing the flag makes the checkbox a one-shot trigger, so the lookup runs in a
                // single FixedUpdate.
                getHighestParent = false;

                highestParent = GetComponentExtensions.GetHighestComponentInParents<Rigidbody>(testOn);
            }
        }
    }
}
