/*
 * Turns a damage-proxy definition builder into runtime settings: whether damage is passed on to
 * the parent, plus damage settings that are fixed in code rather than read from the builder.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using Sandbox;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_DamageProxyComponentDefinition), null)]
  public class MyDamageProxyComponentDefinition : MyEntityComponentDefinition
  {
    public bool DamageParent { get; private set; }
    public DamageSettings DamageSettings { get; private set; }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      var damage = (MyObjectBuilder_DamageProxyComponentDefinition)builder;

      // DamageParent is false unless the builder sets it.
      DamageParent = false;
      if (damage.DamageParent.HasValue)
        DamageParent = damage.DamageParent.Value;

      DamageSettings = new DamageSettings()
      {
        ImpactEnergyReduction = 0.25f,
        SeparatingVelocityThreshold = 15f,
        ImpactEnergyThreshold = 0f,

      };
    }
  }
}
