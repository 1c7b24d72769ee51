/*
 * Combat tuning read from XML. It covers swing zone and collision geometry, the conditions for
 * releasing a lock, rates, equipment damage multipliers for each kind of contact, cue and event
 * names, and lists of effect operations for stagger and for hit or block outcomes. Nearly every
 * scalar is nullable, so an omitted element stays null rather than zero.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Physics
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CombatComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3? SwingOrigin;
    public float? MiddleZoneAngle;
    public float? SideZonesAngle;
    public float? TopZoneHeight;
    public float? BottomZoneHeight;
    public float? CollisionRadius;
    public float? UnlockingDistance;
    public float? UnlockingAngle;
    public float? UnlockingHeight;
    public int? LockDelayAuto;
    public float? WindowReduceRate;
    public float? InterpolateRate;
    public SerializableDefinitionId? CombatModeEffect;
    public TimeDefinition? CombatModeTimeout;
    public float? EquipmentDamageMultiplierProjectile;
    public float? EquipmentDamageMultiplierParry;
    public float? EquipmentDamageMultiplierBlock;
    public float? EquipmentDamageMultiplierBlockPerfect;
    public string BlockCue;
    public string ChargeAttackReadyCue;
    public string ChargeAttackFullCue;
    public string ChargeAttackEvent;
    /// <summary>
    /// The two stagger lists use Effect as their item element name, while the four hit and block
    /// lists below use Operation. All six hold MyObjectBuilder_EffectOperation entries, but the XML
    /// must use the matching item name.
    /// </summary>
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> StaggeredAttackerEffects;
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> StaggeredDefenderEffects;
    [XmlArrayItem("Operation")]
    public List<MyObjectBuilder_EffectOperation> GotHitOperations;
    [XmlArrayItem("Operation")]
    public List<MyObjectBuilder_EffectOperation> BlockedAttackOperations;
    [XmlArrayItem("Operation")]
    public List<MyObjectBuilder_EffectOperation> HitTargetOperations;
    [XmlArrayItem("Operation")]
    public List<MyObjectBuilder_EffectOperation> TargetBlockedAttackOperations;
  }
}
