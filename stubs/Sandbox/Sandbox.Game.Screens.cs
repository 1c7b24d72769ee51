// Stand-in for the engine's Sandbox.Game.Screens: the exception that stops a session from loading; the load-world screen.
using System;
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.Screens
{
    public class MyLoadingException : Exception
    {
        public MyLoadingException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class MyLoadWorldScreen : MyGuiScreenBase
    {
        public override string GetFriendlyName() => "MyLoadWorldScreen";
    }
}
