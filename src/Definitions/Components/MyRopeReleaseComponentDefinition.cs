/*
 * Defines a rope release component with no settings of its own. Init only runs the base setup, and
 * GetObjectBuilder returns the base builder cast to the rope release builder type.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_RopeReleaseComponentDefinition), null)]
  public class MyRopeReleaseComponentDefinition : MyEntityComponentDefinition
  {
    protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);
    }


    public override VRage.Game.MyObjectBuilder_DefinitionBase GetObjectBuilder()
    {
      return (MyObjectBuilder_RopeReleaseComponentDefinition)base.GetObjectBuilder();
    }
  }
}
