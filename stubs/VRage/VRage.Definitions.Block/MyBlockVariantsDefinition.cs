// Stand-in for the engine's VRage.Definitions.Block: block variants definitions (their blocks, found by id once the definitions are loaded) and block group definitions (their block ids).
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace VRage.Definitions.Block
{
    public class MyObjectBuilder_BlockVariantsDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        public SerializableDefinitionId[] Blocks;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BlockVariantsDefinition))]
    public class MyBlockVariantsDefinition : MyVisualDefinitionBase
    {
        private MyDefinitionId[] m_blockIds = new MyDefinitionId[0];
        private List<MyBlockDefinition> m_blocks;

        public List<MyBlockDefinition> Blocks => m_blocks ??= m_blockIds.Select(id => MyDefinitionManager.Get<MyBlockDefinition>(id)).Where(block => block != null).ToList();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_BlockVariantsDefinition)builder;
            m_blockIds = ob.Blocks?.Select(id => (MyDefinitionId)id).ToArray() ?? m_blockIds;
        }
    }

    public class MyObjectBuilder_BlockGroupDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        public SerializableDefinitionId[] Blocks;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BlockGroupDefinition))]
    public class MyBlockGroupDefinition : MyVisualDefinitionBase
    {
        public readonly List<MyDefinitionId> Blocks = new List<MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_BlockGroupDefinition)builder;
            if (ob.Blocks != null)
                Blocks.AddRange(ob.Blocks.Select(id => (MyDefinitionId)id));
        }
    }
}
