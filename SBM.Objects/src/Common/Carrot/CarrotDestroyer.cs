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
        /// Destroys the carrot that owns the entering collider, even when the collider is on a child.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            var carrot = col.GetComponentInParent<Carrot>();
            if (carrot != null)
                Destroy(carrot.gameObject);
        }
    }
}
