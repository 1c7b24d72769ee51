/*
 * Session component builder for the structural integrity system, with no saved fields.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GameSystems.StructuralIntegrity
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StructuralIntegritySystem : MyObjectBuilder_SessionComponent
  {
  }
}
