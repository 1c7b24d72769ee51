// Stand-in for the engine's Sandbox.Game.EntityComponents: the entity state component, which keeps a named state and raises StateChanged on each transition.
using System;
using VRage.Game.Components;
using VRage.Utils;

namespace Sandbox.Game.EntityComponents
{
    // The named state of an entity; a transition changes it and raises StateChanged.
    public class MyEntityStateComponent : MyEntityComponent
    {
        public static bool DebugDrawState;

        public MyStringHash CurrentState { get; private set; }

        public event Action<MyStringHash, MyStringHash> StateChanged;

        public bool TransitionTo(MyStringHash state)
        {
            if (state == CurrentState)
                return false;
            var old = CurrentState;
            CurrentState = state;
            StateChanged?.Invoke(old, state);
            return true;
        }
    }
}
