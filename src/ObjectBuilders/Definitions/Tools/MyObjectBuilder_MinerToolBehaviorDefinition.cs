/*
 * Serializable miner tool settings: a mining definition ID, and a yield multiplier, distance and
 * radius that are not nullable and read as 0 when their elements are absent.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MinerToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public SerializableDefinitionId Mining;
    public float YieldMultiplier;
    public float MiningDistance;
    public float MiningRadius;
  }
}
