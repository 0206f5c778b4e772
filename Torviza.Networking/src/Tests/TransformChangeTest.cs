/*
 * Logs Unity's parent and child change callbacks and, when enabled, numbered Update and
 * FixedUpdate calls so their timing can be checked.
 */
using UnityEngine;



namespace Torviza.Networking.Tests {
    public class TransformChangeTest : MonoBehaviour {
        [SerializeField] bool logFixedUpdate;
        [SerializeField] bool logUpdate;
        Transform prevParent;

        int fixedUpdateCount;
        int updateCount;



        string GetTransformName(Transform t) {  return (t == null) ? "Null" : t.name;   }


        /// <summary>
        /// Unity calls this before the parent changes, so caching the old parent lets
        /// OnTransformParentChanged log old -&gt; new.
        /// </summary>
        void OnBeforeTransformParentChanged() {     prevParent = transform.parent;  }

        void OnTransformParentChanged() {   Debug.Log($"OnTransformParentChanged()   {GetTransformName(prevParent)} -> {GetTransformName(transform.parent)}");  }

        void OnTransformChildrenChanged() { Debug.Log($"OnTransformChildrenChanged()   child count = {transform.childCount}");   }


        void FixedUpdate() {
            if (logFixedUpdate) {
                Debug.Log("FixedUpdate " + fixedUpdateCount);
                // The counters advance only while logging is on, so numbering resumes from where
                // it paused rather than counting total frames.
                fixedUpdateCount++;
            }
        }

        void Update() {
            if (logUpdate) {
                Debug.Log("Update " + updateCount);
                updateCount++;
            }
        }
    }
}
