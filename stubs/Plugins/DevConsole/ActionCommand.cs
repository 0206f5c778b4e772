// Stand-in for the SickDev DevConsole plug-in's ActionCommand and its generic forms: commands made from an Action.
using System;

namespace SickDev.CommandSystem
{
    public partial class ActionCommand : Command
    {
        public ActionCommand(Action method) : base(method) { }
    }

    public partial class ActionCommand<T1> : Command
    {
        public ActionCommand(Action<T1> method) : base(method) { }
    }

    public partial class ActionCommand<T1, T2> : Command
    {
        public ActionCommand(Action<T1, T2> method) : base(method) { }
    }

    public partial class ActionCommand<T1, T2, T3> : Command
    {
        public ActionCommand(Action<T1, T2, T3> method) : base(method) { }
    }
}
