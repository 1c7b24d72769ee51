// Stand-in for the engine's Sandbox.Definitions: the usable item definition, which keeps the sound its use plays.
using VRage.Audio;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders;

namespace Sandbox.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_UsableItemDefinition))]
    public class MyUsableItemDefinition : MyInventoryItemDefinition
    {
        public MyCueId UseSound { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            UseSound = new MyCueId(((MyObjectBuilder_UsableItemDefinition)builder).UseSound);
        }
    }
}
