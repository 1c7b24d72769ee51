// Stand-in for the engine's Sandbox.Game.Gui: debug input components found by [MyDebugComponent]; they handle input and keep the lines they would draw.
using System;
using System.Collections.Generic;

namespace Sandbox.Game.Gui
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MyDebugComponentAttribute : Attribute { }

    public abstract class MyDebugComponent
    {
        private readonly List<string> m_lines = new List<string>();

        public IReadOnlyList<string> Lines => m_lines;

        public virtual string GetName() => GetType().Name;

        public virtual bool HandleInput() => false;

        public virtual void Draw() => m_lines.Clear();

        protected void Text(string format, params object[] args) => m_lines.Add(string.Format(format, args));
    }
}
