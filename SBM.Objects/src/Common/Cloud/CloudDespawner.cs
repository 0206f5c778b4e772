/*
 * Declares a component whose Start and Update bodies are empty.
 */
using UnityEngine;

namespace SBM.Objects.Common.Cloud
{
    public class CloudDespawner : MonoBehaviour
    {
        void Start()
        {
        
        }

        void Update()
        {
        
        }
    }
}
