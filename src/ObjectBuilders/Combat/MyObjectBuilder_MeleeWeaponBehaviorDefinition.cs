/*
 * Serialized data for a melee weapon's behavior: four swing directions, blocking settings, effects
 * and stat costs. Nullable fields can be left out of the data.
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
  public class MyObjectBuilder_MeleeWeaponBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
  {
    public SwingDefinition LeftSwing;
    public SwingDefinition RightSwing;
    public SwingDefinition ForwardSwing;
    public SwingDefinition CenterSwing;
    public float? CenterArc;
    public bool? HardnessLimited;
    public bool? CanBlock;
    public string BlockAnimation;
    public float? BlockRaiseTime;
    public SerializableDefinitionId? ChargeEffect;
    public SerializableDefinitionId? BlockEffect;
    public bool? ImmediateLocking;
    public string WeaponMaterial;
    /// <summary>
    /// XmlArrayItem names each list entry, so BlockCost items appear as Cost elements and the
    /// effect lists as Effect elements.
    /// </summary>
    [XmlArrayItem("Cost")]
    public List<MyObjectBuilder_ActionCost> BlockCost;
    [XmlArrayItem("Effect")]
    public List<MyObjectBuilder_EffectOperation> BlockCounterEffects;

    /// <summary>
    /// XmlType gives the nested types their own XML type names, MeleeSwingDefinition and
    /// MeleeHitDefinition.
    /// </summary>
    [XmlType("MeleeSwingDefinition")]
    public class SwingDefinition
    {
      public float? Range;
      public float? StartArc;
      public float? EndArc;
      public string SwingSound;
      public string Animation;
      public string BlockedAnimation;
      /// <summary>
      /// Each swing carries separate hit data for a light attack and a charged attack.
      /// </summary>
      public HitDefinition LightAttack;
      public HitDefinition ChargedAttack;

      [XmlType("MeleeHitDefinition")]
      public class HitDefinition
      {
        /// <summary>
        /// Damage is given as a minimum and a maximum per hit.
        /// </summary>
        public int MinimumDamage;
        public int MaximumDamage;
        public bool AttackMultipleTargets;
        [XmlArrayItem("Effect")]
        public List<MyObjectBuilder_WeaponEffect> AppliedEffects;
        [XmlArrayItem("Cost")]
        public List<MyObjectBuilder_ActionCost> StatCosts;
      }
    }
  }
}
