// Stand-in for Rewired's Input Manager object: created when an InputMapper starts, it polls the mapper each frame.
using UnityEngine;

namespace Rewired
{
    public partial class InputManager : MonoBehaviour
    {
        private static InputManager instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            instance = new GameObject("Rewired Input Manager").AddComponent<InputManager>();
            DontDestroyOnLoad(instance.gameObject);
        }

        private void Update() => InputMapper.Default.Poll();
    }
}
