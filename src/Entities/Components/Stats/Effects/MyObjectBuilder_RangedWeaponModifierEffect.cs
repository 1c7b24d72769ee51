/*
 * Serializable object builder for the ranged-weapon modifier effect; it adds no fields to the base
 * entity-effect builder.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats;

namespace Medieval.Entities.Components.Stats.Effects;

[MyObjectBuilderDefinition]
[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
public class MyObjectBuilder_RangedWeaponModifierEffect : MyObjectBuilder_EntityEffect
{
}
