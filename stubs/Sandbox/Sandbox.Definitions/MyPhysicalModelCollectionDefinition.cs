// Stand-in for the engine's Sandbox.Definitions: the physical model collection, weighted model ids of which a seed in [0, 1) picks one.
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace Sandbox.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalModelCollectionDefinition))]
    public class MyPhysicalModelCollectionDefinition : MyDefinitionBase
    {
        public class ModelSampler
        {
            private readonly List<MyDefinitionId> m_values = new List<MyDefinitionId>();
            private readonly List<float> m_weights = new List<float>();
            private float m_total;

            public void Add(MyDefinitionId value, float weight)
            {
                m_values.Add(value);
                m_weights.Add(weight);
                m_total += weight;
            }

            public MyDefinitionId Sample(float seed)
            {
                float target = seed * m_total;
                for (int i = 0; i < m_values.Count; i++)
                {
                    target -= m_weights[i];
                    if (target < 0)
                        return m_values[i];
                }
                return m_values.Count > 0 ? m_values[m_values.Count - 1] : default;
            }
        }

        public readonly ModelSampler Items = new ModelSampler();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_PhysicalModelCollectionDefinition)builder;
            if (ob.Items == null)
                return;
            foreach (var item in ob.Items)
                if (MyDefinitionId.TryParse(item.Type, item.Subtype, out var id))
                    Items.Add(id, item.Weight);
        }
    }
}
