/*
 * Serializable settings for a digging tool: the mining definition ID, the source item ID and a
 * fill material string, plus an optional yield multiplier, mining radius, fill radius and fill
 * volume that stay null when their elements are absent.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DiggerToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public SerializableDefinitionId Mining;
    public float? YieldMultiplier;
    public float? MiningRadius;
    public SerializableDefinitionId SourceItem;
    public string FillMaterial;
    public float? FillRadius;
    public uint? FillVolume;
    public string ToolheadMaterialFill;
  }
}
