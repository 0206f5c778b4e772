/*
 * On Awake, finds every EasterEgg below this object, inactive ones included. It shows them only
 * during the Easter period, locks their X and Z motion, and gives their colliders the menu physics
 * material.
 */
using UnityEngine;

namespace SBM.Objects.Common.Easter
{
    /// <summary>
    /// Easter eggs that exist in the main menu also has seperate PhysicsMaterial
    /// </summary>
    public class EasterEggsMenu : MonoBehaviour
    {
        [SerializeField] private PhysicMaterial PhysMatEasterEgg_Menu;

        private EasterEgg[] easterEggs;

        private void Awake()
        {
            easterEggs = GetComponentsInChildren<EasterEgg>(true);

            // Any exception, such as from a child egg without a Rigidbody or Collider, is
            // swallowed and ends the loop, leaving the remaining eggs as they were.
            try
            {
                bool isEaster = Easter.IsEasterPeriod;
                foreach (EasterEgg egg in easterEggs)
                {
                    egg.gameObject.SetActive(isEaster);
                    egg.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                    egg.GetComponent<Collider>().material = PhysMatEasterEgg_Menu;
                }
            }
            catch (System.Exception) { }
        }
    }
}
