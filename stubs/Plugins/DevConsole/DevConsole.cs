// Stand-in for the SickDev DevConsole plug-in: the in-game console, created on first use and kept across scenes.
// It draws no window. Stand-in only, not the plug-in's API: RunLine(line) runs a typed line "alias arg...", as the
// window would: the words after the alias are converted to the parameter types (invariant culture) of the command
// with that alias and that many parameters; a disabled console runs nothing. The start hands it its stdin lines.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SickDev.CommandSystem;
using UnityEngine;

namespace SickDev.DevConsole
{
    public partial class DevConsole : MonoBehaviour
    {
        static DevConsole instance;
        readonly List<Command> commands = new List<Command>();

        public static DevConsole singleton
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("DevConsole");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<DevConsole>();
                }
                return instance;
            }
        }

        public void AddCommands(params Command[] commands) => this.commands.AddRange(commands);

        public void Log(object message) => Console.WriteLine(message);

        /// <summary>Runs a typed line; false when the console is disabled, the line matches no command, or the command throws.</summary>
        public bool RunLine(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (!enabled || words.Length == 0)
                return false;

            var args = words.Skip(1).ToArray();
            var command = commands.FirstOrDefault(c => c.alias == words[0] && c.method.Method.GetParameters().Length == args.Length);
            if (command == null)
            {
                Log(commands.Any(c => c.alias == words[0]) ? $"{words[0]}: no form takes {args.Length} arguments" : $"Command {words[0]} not found");
                return false;
            }

            try
            {
                var parameters = command.method.Method.GetParameters();
                var values = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                    values[i] = TypeDescriptor.GetConverter(parameters[i].ParameterType).ConvertFromString(null, CultureInfo.InvariantCulture, args[i]);
                command.method.DynamicInvoke(values);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return false;
            }
        }
    }
}
