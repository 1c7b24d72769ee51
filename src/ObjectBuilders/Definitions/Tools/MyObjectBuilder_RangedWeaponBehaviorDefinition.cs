/*
 * Serializable ranged weapon settings built on the hand item behavior, not the tool behavior:
 * projectile definitions, shoot and reload timing, shoot velocity, movement deviation, sound
 * names, reload costs and optional ironsight and reload effects. The nullable numbers stay null
 * when their elements are absent.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RangedWeaponBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
  {
    /// <summary>
    /// Each projectile is a repeated Projectile element with no wrapper.
    /// </summary>
    [XmlElement("Projectile")]
    public List<SerializableDefinitionId> Projectiles;
    public string ShootAnimation;
    public int? ShootTime;
    public int? TimeBeforeReload;
    public int? ReloadTime;
    public float? ShootVelocity;
    public float? MovementDeviation;
    public string ShootSoundName;
    public string ReloadSoundName;
    /// <summary>
    /// Each cost is a Cost element inside the ReloadCost wrapper.
    /// </summary>
    [XmlArrayItem("Cost")]
    public List<MyObjectBuilder_ActionCost> ReloadCost;
    public SerializableDefinitionId? IronsightEffect;
    public SerializableDefinitionId? ReloadEffect;
  }
}
