/*
 * Mechanical sub-block definition that adds a pawl name to the inherited dummy-to-constraint
 * mappings.
 */
using Medieval.ObjectBuilders.Definitions.Components.Block;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RatchetComponentDefinition : MyObjectBuilder_MechanicalSubBlockComponentDefinition
  {
    public string PawlName;
  }
}
