/*
 * Parameters for a world generator step: a radius, a double-precision position, and an optional
 * definition id named Default.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WorldGeneratorOperation_CreateAnyPlanet : MyObjectBuilder_WorldGeneratorOperation
  {
    public float Radius;
    public Vector3D Position;
    public SerializableDefinitionId? Default;
  }
}
