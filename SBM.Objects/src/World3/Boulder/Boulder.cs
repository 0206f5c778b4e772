using UnityEngine;

namespace SBM.Objects.World3.Boulder
{
    /// <summary>
    /// Marks a spawned boulder, so that a BoulderDeactivator knows what to deactivate.
    /// </summary>
    public class Boulder : MonoBehaviour
    {
    }
}
