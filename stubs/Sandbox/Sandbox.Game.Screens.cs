// Stand-in for the engine's Sandbox.Game.Screens: the exception that stops a session from loading.
using System;

namespace Sandbox.Game.Screens
{
    public class MyLoadingException : Exception
    {
        public MyLoadingException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
