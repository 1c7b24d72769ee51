/*
 * Loads a treasure map tool's activation and completion sounds as cue ids. The hint-change sound
 * is kept as a plain string.
 */
using VRage.Audio;
using VRage.Game.Definitions;
using VRage.Game;
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_TreasureMapToolBehaviorDefinition))]
    public class MyTreasureMapToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        public MyCueId ActivationSound { get; private set; }

        /// <summary>
        /// Stored as the builder's raw string, not wrapped in a MyCueId like the other two sounds.
        /// </summary>
        public string HintChangeSound { get; private set; }

        public MyCueId CompletionSound { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var treasureMapDefinition = builder as MyObjectBuilder_TreasureMapToolBehaviorDefinition;
            ActivationSound = new MyCueId(treasureMapDefinition.ActivationSound);
            HintChangeSound = treasureMapDefinition.HintChangeSound;
            CompletionSound = new MyCueId(treasureMapDefinition.CompletionSound);
        }
    }
}
