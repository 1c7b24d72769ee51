/*
 * Vigor effect settings: gain and loss stat names, a minimum and maximum tick time, a per-tick
 * cap, optional gain and loss effect ids and sounds, lists of affected max stats, tools and
 * regens, and a tool speed multiplier. Nullable values stay null when omitted.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_VigorEffectDefinition : MyObjectBuilder_EntityStatEffectDefinition
  {
    public string GainStat;
    public string LossStat;
    public TimeDefinition? VigorTickMin;
    public TimeDefinition? VigorTickMax;
    public float? MaxAmountPerTick;
    public SerializableDefinitionId? VigorGainEffect;
    public SerializableDefinitionId? VigorLossEffect;
    public string VigorGainedSound;
    public string VigorLostSound;
    /// <summary>
    /// Each list has its own item element name: Stat, Tool and Regen.
    /// </summary>
    [XmlArrayItem("Stat")]
    public List<string> AffectedMaxStats;
    [XmlArrayItem("Tool")]
    public List<string> AffectedTools;
    [XmlArrayItem("Regen")]
    public List<SerializableDefinitionId> AffectedRegens;
    public MultiplierValue ToolSpeedMultiplier;
  }
}
