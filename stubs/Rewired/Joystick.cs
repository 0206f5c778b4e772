// Stand-in for Rewired's Joystick: buttons and axes by name, set by the run; vibration motors the game sets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public partial class Joystick : Controller
    {
        private class Element
        {
            public bool axis;
            public float value;
            public int changedFrame = int.MinValue;
        }

        private readonly Dictionary<string, Element> elements = new();
        private readonly Dictionary<int, (float level, float until)> motors = new();

        internal Joystick(int id, string name)
        {
            this.id = id;
            this.name = name;
            type = ControllerType.Joystick;
        }

        public bool GetAnyButtonDown() => elements.Keys.Any(e => !elements[e].axis && GetDown(e));

        public void SetButton(string element, bool pressed) => Set(element, pressed ? 1f : 0f, false);
        public void SetAxis(string element, float value) => Set(element, value, true);

        public float GetVibration(int motorIndex) =>
            motors.TryGetValue(motorIndex, out var m) && Time.unscaledTime < m.until ? m.level : 0f;

        internal void SetVibration(int motorIndex, float level, float duration) => motors[motorIndex] = (level, Time.unscaledTime + duration);

        private void Set(string element, float value, bool axis)
        {
            if (!elements.TryGetValue(element, out var e)) elements[element] = e = new Element { axis = axis };
            if (IsPressed(value) != IsPressed(e.value)) e.changedFrame = Time.frameCount;
            e.value = value;
        }

        // A change shows as Down/Up until the end of the next frame.
        private bool Changed(string element, bool pressed) =>
            elements.TryGetValue(element, out var e) && IsPressed(e.value) == pressed && Time.frameCount <= e.changedFrame + 1;

        internal override float GetValue(string element) => elements.TryGetValue(element, out var e) ? e.value : 0f;
        /// <summary>
        /// In Rewired a press or release reads as down or up only on the frame it happens. This
        /// stub also reports it on the frame after.
        /// </summary>
        internal override bool GetDown(string element) => Changed(element, true);
        internal override bool GetUp(string element) => Changed(element, false);
        internal override IEnumerable<string> ElementsDown() => elements.Keys.Where(GetDown).ToList();
    }
}
