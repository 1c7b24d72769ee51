// Stand-in for the engine's Sandbox.Definitions: the tree definition (the sound of its fall), kept as data.
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_TreeDefinition : MyObjectBuilder_DefinitionBase
    {
        public string FallSound;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_TreeDefinition))]
    public class MyTreeDefinition : MyDefinitionBase
    {
        public MyCueId FallSound;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            FallSound = new MyCueId(((MyObjectBuilder_TreeDefinition)builder).FallSound);
        }
    }
}
