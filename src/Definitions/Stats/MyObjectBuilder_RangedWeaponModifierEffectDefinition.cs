/*
 * A serializable object builder for a ranged weapon modifier effect. It adds reload speed and
 * accuracy multipliers to the base entity effect builder, and either multiplier may be left null.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_RangedWeaponModifierEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        public MultiplierValue ReloadSpeedMultiplier;
        public MultiplierValue AccuracyMultiplier;
    }
}
