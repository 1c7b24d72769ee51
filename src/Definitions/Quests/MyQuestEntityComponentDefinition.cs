/*
 * Holds, as string hashes, the two quests an entity's quest component names: an initial quest and
 * a hunger quest. Init reads both from the object builder.
 */
using Medieval.ObjectBuilders.Definitions.Quests;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Quests
{
    [MyDefinitionType(typeof(MyObjectBuilder_QuestEntityComponentDefinition))]
    public class MyQuestEntityComponentDefinition : MyEntityComponentDefinition
    {
        public MyStringHash InitialQuest { get; private set; }
        public MyStringHash HungerQuest { get; private set; }

        protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_QuestEntityComponentDefinition;
            // Only the hashes are stored; nothing here checks that quests with these subtypes
            // exist.
            InitialQuest = MyStringHash.GetOrCompute(ob.InitialQuest);
            HungerQuest = MyStringHash.GetOrCompute(ob.HungerQuest);
        }
    }
}
