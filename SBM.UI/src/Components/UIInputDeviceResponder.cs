using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using SBM.Shared;
using SBM.Shared.Input;

namespace SBM.UI.Components
{
    /// <summary>
    /// Component that listens for inputs from the specified input device.
    /// </summary>
    public class UIInputDeviceResponder : MonoBehaviour
    {
        [SerializeField] private int[] ignoredDeviceIndexes;
        [SerializeField] private InputType inputType;
        [SerializeField] private InputValueType inputValueType;
        [SerializeField] private bool onlyAcceptFromRegisteredPlayers;
        [SerializeField] private InputFromDeviceEvent onInputFromDevice;

        private ScreenFader screenFader;




        [Serializable]
        public class InputFromDeviceEvent : UnityEvent<int> { }




        private void Awake() {
            screenFader = transform.root.GetComponentInChildren<ScreenFader>(true);
        }


        private bool InputDeviceIsIgnored(int index) {
            if(ignoredDeviceIndexes != null && ignoredDeviceIndexes.Length > 0) {
                if(ignoredDeviceIndexes.Contains(index)) {
                    return true;
                }
            }

            return false;
        }


        private void Update() {
            // Do not process input while the ScreenFader is fading.
            if (screenFader.IsFading) return;

            for(int i = 0; i < 4; ++i) {
                if (InputDeviceIsIgnored(i)) continue;

                // Check if registered players are necessary.
                if (onlyAcceptFromRegisteredPlayers) {
                    // Check if a player is registered with the input device.
                    var player = PlayerRoster.GetByInputDeviceIndex(i);
                    if (player == null) continue;
                }


                if(InputSystem.GetInput(inputType, inputValueType, i) > 0f) {
                    onInputFromDevice?.Invoke(i);
                }
            }
        }
    }
}
