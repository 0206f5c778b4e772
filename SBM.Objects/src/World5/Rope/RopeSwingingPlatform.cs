using System.Collections.Generic;
using UnityEngine;
using Torviza.Networking.Physics.Objects;

namespace SBM.Objects.World5.Rope
{
    public class RopeSwingingPlatform : MonoBehaviour
    {
        [SerializeField] private List<Rope> ropes;

        void OnDrawGizmosSelected()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
