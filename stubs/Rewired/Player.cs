// Stand-in for Rewired's Player: reads actions through its maps over its controllers (the keyboard and its joysticks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public partial class Player
    {
        public readonly int id;
        public ControllerHelper controllers { get; }

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        public bool GetButton(string actionName) => Elements(actionName).Any(e => Controller.IsPressed(e.c.GetValue(e.element)));
        public bool GetButtonDown(string actionName) => Elements(actionName).Any(e => e.c.GetDown(e.element));
        public bool GetButtonUp(string actionName) => !GetButton(actionName) && Elements(actionName).Any(e => e.c.GetUp(e.element));

        public float GetAxis(string actionName)
        {
            float value = 0f;
            foreach (var (c, element) in Elements(actionName))
            {
                float v = c.GetValue(element);
                if (Math.Abs(v) > Math.Abs(value)) value = v;
            }
            return value;
        }

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (var joystick in controllers.Joysticks) joystick.SetVibration(motorIndex, motorLevel, duration);
        }

        private IEnumerable<(Controller c, string element)> Elements(string actionName) =>
            from c in controllers.All()
            from map in controllers.maps.list
            where map.controllerType == c.type
            from aem in map.elementMaps
            where aem.actionName == actionName
            select (c, aem.elementIdentifierName);

        public partial class ControllerHelper
        {
            private readonly Player player;
            private readonly List<Joystick> joysticks = new();

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; }
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public int joystickCount => joysticks.Count;

            /// <summary>
            /// Every player, the system player included, reads the keyboard here. In Rewired a
            /// player reads the keyboard only while it is assigned to that player.
            /// </summary>
            internal IEnumerable<Controller> All() => new Controller[] { ReInput.controllers.Keyboard }.Concat(joysticks);

            public bool ContainsController(ControllerType controllerType, int controllerId) =>
                All().Any(c => c.type == controllerType && c.id == controllerId);

            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers)
            {
                var joystick = ReInput.controllers.Joysticks.FirstOrDefault(j => j.id == controllerId);
                // Only joysticks can be added here, and any other controller type is ignored.
                // Rewired assigns controllers of any type this way.
                if (controllerType != ControllerType.Joystick || joystick == null || joysticks.Contains(joystick)) return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers) p.controllers.RemoveController(controllerType, controllerId);
                joysticks.Add(joystick);
            }

            public void RemoveController(ControllerType controllerType, int controllerId)
            {
                if (controllerType == ControllerType.Joystick) joysticks.RemoveAll(j => j.id == controllerId);
            }
        }

        public partial class MapHelper
        {
            private readonly Player player;
            internal readonly List<ControllerMap> list = new();
            private readonly List<ControllerMap> defaults = new();

            internal MapHelper(Player player) => this.player = player;

            public void AddDefaultMap(string categoryName, ControllerType controllerType, params (string action, string element)[] bindings)
            {
                var map = new ControllerMap(categoryName, controllerType);
                foreach (var (action, element) in bindings) map.elementMaps.Add(new ActionElementMap(action, element));
                defaults.Add(map);
                list.Add(map.Clone());
            }

            // Joystick maps come with a joystick: a player without one has none.
            public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName, ControllerType controllerType) =>
                list.Where(m => m.categoryName == categoryName && m.controllerType == controllerType
                    && (controllerType != ControllerType.Joystick || player.controllers.joystickCount > 0));

            public void LoadDefaultMaps(ControllerType controllerType)
            {
                list.RemoveAll(m => m.controllerType == controllerType);
                list.AddRange(defaults.Where(m => m.controllerType == controllerType).Select(m => m.Clone()));
            }
        }
    }
}
