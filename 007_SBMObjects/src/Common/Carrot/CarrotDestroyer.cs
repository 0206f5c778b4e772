using UnityEngine;

namespace SBM.Objects.Common.Carrot
{
    public class CarrotDestroyer : MonoBehaviour
    {

        void Start()
        {

        }

        void Update()
        {

        }

        /// <summary>
        /// Destroys only the entering collider's object, which may be a carrot child.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            if (col.GetComponentInParent<Carrot>() != null)
                Destroy(col.gameObject);
        }
    }
}
