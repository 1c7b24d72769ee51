// Stand-in for the engine's VRage.DevConsole: console commands registered by prefix and run from a typed line "Prefix.Method args".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VRage.DevConsole
{
    public class MyCommandArgs
    {
    }

    public class MyCommandAction
    {
        public Func<List<string>, MyCommandArgs> Parser;
        public Func<MyCommandArgs, StringBuilder> CallAction;
    }

    public abstract class MyCommand
    {
        protected readonly Dictionary<string, MyCommandAction> m_methods = new Dictionary<string, MyCommandAction>(StringComparer.OrdinalIgnoreCase);

        public abstract string Prefix();

        public IEnumerable<string> Methods => m_methods.Keys;

        public StringBuilder Execute(string method, List<string> args)
        {
            if (!m_methods.TryGetValue(method, out var action))
                return new StringBuilder($"Unknown command {Prefix()}.{method}");
            return action.CallAction(action.Parser != null ? action.Parser(args) : new MyCommandArgs());
        }
    }

    public static class MyConsole
    {
        private static readonly Dictionary<string, MyCommand> s_commands = new Dictionary<string, MyCommand>(StringComparer.OrdinalIgnoreCase);

        public static void AddCommand(MyCommand command) => s_commands[command.Prefix()] = command;

        public static bool TryExecute(string line, out StringBuilder result)
        {
            result = null;
            var parts = (line ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count == 0)
                return false;
            var dot = parts[0].IndexOf('.');
            if (dot < 0 || !s_commands.TryGetValue(parts[0].Substring(0, dot), out var command))
                return false;
            result = command.Execute(parts[0].Substring(dot + 1), parts.Skip(1).ToList());
            return true;
        }
    }
}
