/*
 * Serialized data for a shield behavior: raise and lower animations and time, optional coverage
 * for each swing direction, a block effect, and separate cost lists for blocking melee and
 * projectiles.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.ObjectBuilders.Combat
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ShieldBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
  {
    public float? RaiseTime;
    public string RaiseAnimation;
    public string LowerAnimation;
    /// <summary>
    /// Nullable, so a swing direction can carry no coverage entry at all.
    /// </summary>
    public ShieldSwing? LeftSwing;
    public ShieldSwing? RightSwing;
    public ShieldSwing? ForwardSwing;
    public SerializableDefinitionId? BlockEffect;
    [XmlArrayItem("Cost")]
    public List<MyObjectBuilder_ActionCost> BlockCost;
    [XmlArrayItem("Cost")]
    public List<MyObjectBuilder_ActionCost> ProjectileBlockCost;
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> BlockCounterEffects;

    public struct ShieldSwing
    {
      /// <summary>
      /// Each coverage entry serializes as a Region element.
      /// </summary>
      [XmlArrayItem("Region")]
      public string[] ShieldCoverage;
    }
  }
}
