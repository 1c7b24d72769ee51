/*
 * Data record for the classic variant of the grid SI component, adding no fields to its base type.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid.StructuralIntegrityClassic
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridSIComponentClassic : MyObjectBuilder_EntityComponent
  {
  }
}
