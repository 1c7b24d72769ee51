/*
 * Maps state names, hashed, to the animation played for each state. Init clears the map before
 * filling it, so a repeated load does not mix in old entries. It logs an error when no states are
 * defined.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_StateAnimationComponentDefinition))]
    public class MyStateAnimationComponentDefinition : MyEntityComponentDefinition
    {
        public IReadOnlyDictionary<MyStringHash, string> StateTransitions => m_stateTransitions;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var def = builder as MyObjectBuilder_StateAnimationComponentDefinition;
            m_stateTransitions.Clear();

            // A repeated state keeps the animation listed last.
            foreach (var e in def.Animations)
            {
                var stateHash = MyStringHash.GetOrCompute(e.State);
                m_stateTransitions[stateHash] = e.Animation;
            }

            // Only logs, so the definition still loads with an empty map.
            if (m_stateTransitions.Count == 0)
            {
                MyDefinitionBase.Log.Error($"StateAnimationComponent '{def.Id}' has no states defined!");
            }
        }

        private Dictionary<MyStringHash, string> m_stateTransitions = new Dictionary<MyStringHash, string>();
    }
}
