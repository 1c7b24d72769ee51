// Stand-in for the engine's Sandbox.Game.EntityComponents: the entity state component, made from its definition (the initial state), which keeps a named state, saves it and raises StateChanged on each transition.
using System;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Utils;

namespace Sandbox.Game.EntityComponents
{
    public class MyObjectBuilder_EntityStateComponent : MyObjectBuilder_EntityComponent
    {
        public string CurrentState;
    }

    public class MyObjectBuilder_EntityStateComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public string InitialState;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityStateComponentDefinition))]
    public class MyEntityStateComponentDefinition : MyEntityComponentDefinition
    {
        public MyStringHash InitialState;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            InitialState = MyStringHash.GetOrCompute(((MyObjectBuilder_EntityStateComponentDefinition)builder).InitialState);
        }
    }

    // The named state of an entity; a transition changes it and raises StateChanged.
    [MyComponent(typeof(MyObjectBuilder_EntityStateComponent))]
    public class MyEntityStateComponent : MyEntityComponent
    {
        public static bool DebugDrawState;

        public MyStringHash CurrentState { get; private set; }

        public event Action<MyStringHash, MyStringHash> StateChanged;

        public override bool IsSerialized => true;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            if (definition is MyEntityStateComponentDefinition stateDefinition)
                CurrentState = stateDefinition.InitialState;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            if (builder is MyObjectBuilder_EntityStateComponent state && !string.IsNullOrEmpty(state.CurrentState))
                CurrentState = MyStringHash.GetOrCompute(state.CurrentState);
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_EntityStateComponent)base.Serialize(copy);
            builder.CurrentState = CurrentState.String;
            return builder;
        }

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
