/*
 * Character use settings holding one integer TapDuration, which is zero when the XML omits it.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalCharacterUseComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public int TapDuration;
  }
}
