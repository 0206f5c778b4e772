// Stand-in for Rewired's InputMapper: while listening, maps the first allowed element the run presses on the
// context map's controller type to the context's action; a clash with another binding asks ConflictFoundEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public partial class InputMapper
    {
        [Flags]
        public enum Status { Idle = 0, Listening = 1, Success = 2 }

        /// <summary>
        /// Rewired's ConflictResponse also offers Cancel, Add and Ignore. This stub has Replace
        /// only.
        /// </summary>
        public enum ConflictResponse { Replace }

        public partial class Context
        {
            public string actionName;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public partial class Options
        {
            // The stand-in maps single keys only, so modifier combinations never arise.
            public bool allowKeyboardKeysWithModifiers = true;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback;
        }

        public partial class InputMappedEventData { }

        public partial class ConflictFoundEventData
        {
            public IList<ElementAssignmentConflictInfo> conflicts;
            public Action<ConflictResponse> responseCallback;
        }

        public static InputMapper Default { get; } = new InputMapper();

        public Status status { get; private set; }
        public Options options { get; } = new Options();
        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        private Context context;
        private int startFrame;

        public void Start(Context context)
        {
            this.context = context;
            startFrame = Time.frameCount;
            status = Status.Listening;
            InputManager.Ensure();
        }

        public void Stop() => status = Status.Idle;

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            ConflictFoundEvent = null;
        }

        // Called each frame by the InputManager; elements held since the frame the mapper started are not taken.
        internal void Poll()
        {
            // Listening never times out here. Rewired's mapper gives up once the timeout in its
            // options has passed.
            if (status != Status.Listening || Time.frameCount <= startFrame) return;
            var map = context.controllerMap;
            var player = ReInput.players.AllPlayers.First(p => p.controllers.maps.list.Contains(map));
            foreach (var c in player.controllers.All().Where(c => c.type == map.controllerType))
            foreach (var element in c.ElementsDown())
            {
                var info = new ControllerPollingInfo
                {
                    controllerType = c.type,
                    keyboardKey = c.type == ControllerType.Keyboard ? Enum.Parse<KeyCode>(element) : KeyCode.None,
                    elementIdentifierName = element
                };
                if (options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info)) continue;
                Map(element);
                return;
            }
        }

        private void Map(string element)
        {
            var conflicts = context.controllerMap.elementMaps
                .Where(a => a.elementIdentifierName == element && a != context.actionElementMapToReplace)
                .Select(a => new ElementAssignmentConflictInfo { action = new InputAction(a.actionName), elementMap = a }).ToList();
            if (conflicts.Count == 0)
                Assign(element, conflicts);
            else
                ConflictFoundEvent?.Invoke(new ConflictFoundEventData
                {
                    conflicts = conflicts,
                    responseCallback = r => { if (r == ConflictResponse.Replace) Assign(element, conflicts); }
                });
            if ((status & Status.Success) == 0) return; // an unanswered conflict: keep listening
            InputMappedEvent?.Invoke(new InputMappedEventData());
            status = Status.Idle;
        }

        private void Assign(string element, List<ElementAssignmentConflictInfo> conflicts)
        {
            var list = context.controllerMap.elementMaps;
            list.Remove(context.actionElementMapToReplace);
            foreach (var c in conflicts) list.Remove(c.elementMap);
            list.Add(new ActionElementMap(context.actionName, element));
            status = Status.Success;
        }
    }
}
