// Stand-in for the engine's VRage.Game: the exceptions a definition throws from Init when its data is wrong.
using System;

namespace VRage.Game
{
    public class MyDefinitionException : Exception
    {
        public MyDefinitionException(string message, params object[] args) : base(args.Length == 0 ? message : string.Format(message, args)) { }
    }

    public class InitializationException : Exception
    {
        public InitializationException(string message) : base(message) { }

        public InitializationException(FormattableString message) : base(message.ToString()) { }
    }
}
