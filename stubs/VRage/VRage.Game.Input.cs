// Stand-in for the engine's VRage.Game.Input: input contexts holding actions and their handlers (an action bound for all key states is raised on each), pushed on a focus stack that raises a key's actions from the top down until one captures them or a context that consumes all input holds them back.
using System;
using System.Collections.Generic;
using VRage.Input;
using VRage.Input.Input;
using VRage.Utils;

namespace VRage.Game.Input
{
    public enum MyInputContextLayer
    {
        None,
        LayerTools,
        LayerHud,
    }

    public delegate void InputEventHandler(ref MyInputContext.ActionEvent action);

    public class MyInputContext
    {
        public struct ActionEvent
        {
            public MyStringHash Action;
            public MyInputStateFlags Flags;
            public float AnalogValue;
            public bool Captured;
        }

        private struct Binding
        {
            public MyInputStateFlags Flags;
            public InputEventHandler Handler;
        }

        private readonly Dictionary<MyStringHash, Binding> m_actions = new Dictionary<MyStringHash, Binding>(MyStringHash.Comparer);

        public string Name { get; set; }

        public MyInputContextLayer Layer { get; set; }

        public bool ConsumesAllInput { get; set; }

        public bool InStack { get; internal set; }

        public event Action Popped;

        public MyInputContext(string name) { Name = name; }

        public void RegisterAction(MyStringHash action, InputEventHandler handler) => RegisterAction(action, MyInputStateFlags.IsNewPressed, handler);

        public void RegisterAction(MyStringHash action, Action handler) => RegisterAction(action, MyInputStateFlags.IsNewPressed, (ref ActionEvent _) => handler());

        public void RegisterAction(MyStringHash action, MyInputStateFlags flags, InputEventHandler handler) => m_actions[action] = new Binding { Flags = flags, Handler = handler };

        public void RegisterAction(MyStringHash action, MyInputStateFlags flags, Action handler) => RegisterAction(action, flags, (ref ActionEvent _) => handler());

        public void UnregisterAction(MyStringHash action) => m_actions.Remove(action);

        public bool HasAction(MyStringHash action) => m_actions.ContainsKey(action);

        public void Push() => MyGameInput.Static.FocusManager.Push(this);

        public void Pop() => MyGameInput.Static.FocusManager.Pop(this);

        internal void RaisePopped() => Popped?.Invoke();

        public bool Raise(MyStringHash action, MyInputStateFlags flags, float analogValue = 0f) => Raise(action, flags, analogValue, out _);

        // passedOn: a handler took the action and left it uncaptured, for the contexts below.
        internal bool Raise(MyStringHash action, MyInputStateFlags flags, float analogValue, out bool passedOn)
        {
            passedOn = false;
            if (!m_actions.TryGetValue(action, out var binding) || binding.Flags != MyInputStateFlags.AllKeysFlag && (binding.Flags & flags) != binding.Flags)
                return false;
            var evt = new ActionEvent { Action = action, Flags = flags, AnalogValue = analogValue, Captured = true };
            binding.Handler(ref evt);
            passedOn = !evt.Captured;
            return evt.Captured;
        }
    }

    public class MyInputFocusManager
    {
        private readonly List<MyInputContext> m_stack = new List<MyInputContext>();

        public void Push(MyInputContext context)
        {
            if (context.InStack)
                return;
            m_stack.Add(context);
            context.InStack = true;
        }

        public void Pop(MyInputContext context)
        {
            if (!m_stack.Remove(context))
                return;
            context.InStack = false;
            context.RaisePopped();
        }

        // Every context goes off the stack (a world that unloads takes its input with it).
        internal void Clear()
        {
            for (var i = m_stack.Count - 1; i >= 0; i--)
                Pop(m_stack[i]);
        }

        public MyInputContext Peek(MyInputContextLayer layer)
        {
            for (var i = m_stack.Count - 1; i >= 0; i--)
                if (m_stack[i].Layer == layer)
                    return m_stack[i];
            return null;
        }

        // The actions of one key, from the top context down: the first context that captures one of them ends it, and so does
        // a context that consumes all input, unless its handler passed the action on (a text box's Escape goes on to its screen).
        public bool Raise(IList<MyStringHash> actions, MyInputStateFlags flags, float analogValue = 0f)
        {
            for (var i = m_stack.Count - 1; i >= 0; i--)
            {
                var context = m_stack[i];
                var passedOn = false;
                foreach (var action in actions)
                {
                    if (context.Raise(action, flags, analogValue, out var passed))
                        return true;
                    passedOn |= passed;
                }
                if (context.ConsumesAllInput && !passedOn)
                    return true;
            }
            return false;
        }
    }
}
