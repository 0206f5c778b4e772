/*
 * Copies SceneSystem's current and target scene indices into inspector fields every frame, and
 * persists across scene loads so the values stay visible through transitions.
 */
using UnityEngine;

namespace SBM.Shared.Networking.Tests
{
    public class TargetSceneIndexTest : MonoBehaviour
    {
        [Header("Test data")]
        [SerializeField] private int newTargetSceneIndex;
        [SerializeField] private bool apply;
        [Header("Current UISystem values")]
        [SerializeField] private int currentSceneIndex;
        [SerializeField] private int targetSceneIndex;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            currentSceneIndex = SceneSystem.CurrentSceneIndex;
            targetSceneIndex = SceneSystem.TargetSceneIndex;
        }
    }
}
