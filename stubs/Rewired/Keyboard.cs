// Stand-in for Rewired's Keyboard: reads the keys of UnityEngine.Input's stand-in; elements are KeyCode names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public partial class Keyboard : Controller
    {
        internal Keyboard()
        {
            name = "Keyboard";
            type = ControllerType.Keyboard;
        }

        public bool GetKeyDown(KeyCode key) => UnityEngine.Input.GetKeyDown(key);

        internal override float GetValue(string element) => Enum.TryParse(element, out KeyCode k) && UnityEngine.Input.GetKey(k) ? 1f : 0f;
        internal override bool GetDown(string element) => Enum.TryParse(element, out KeyCode k) && UnityEngine.Input.GetKeyDown(k);
        internal override bool GetUp(string element) => Enum.TryParse(element, out KeyCode k) && UnityEngine.Input.GetKeyUp(k);
        internal override IEnumerable<string> ElementsDown() =>
            Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Where(UnityEngine.Input.GetKeyDown).Select(k => k.ToString());
    }
}
