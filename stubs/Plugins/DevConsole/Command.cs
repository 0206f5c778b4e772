// Stand-in for the SickDev DevConsole plug-in's Command: a method the console runs when its alias is typed.
using System;

namespace SickDev.CommandSystem
{
    public abstract partial class Command
    {
        public string alias;
        public Delegate method { get; }

        protected Command(Delegate method)
        {
            this.method = method;
        }
    }
}
