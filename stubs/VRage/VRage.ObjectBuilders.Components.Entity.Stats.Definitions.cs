// Stand-in for the engine's VRage.ObjectBuilders.Components.Entity.Stats.Definitions: object builders of entity effects, effect operations, action costs and multipliers.
using System.Collections.Generic;
using System.Xml.Serialization;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Game;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    public class MyObjectBuilder_EntityEffectDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_EntityStatEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        [XmlAttribute]
        public string Stat;
        [XmlAttribute]
        public float ValuePerSecond;
    }

    public class MyObjectBuilder_EffectOperation
    {
        [XmlAttribute]
        public MyEffectOperation.Operations Operation;
        public SerializableDefinitionId EffectId;
        public SerializableDefinitionId? ReplaceEffect;
        [XmlAttribute]
        public string Category;
    }

    public class MyObjectBuilder_WeaponEffect : MyObjectBuilder_EffectOperation
    {
        public MyWeaponEffect.ContactTypes ContactType = MyWeaponEffect.ContactTypes.Any;
        public MyWeaponEffect.HitRegions HitRegion = MyWeaponEffect.HitRegions.Any;
        public MyWeaponEffect.AffecteeSetting Affectee = MyWeaponEffect.AffecteeSetting.Target;
        [XmlArrayItem("Effect")]
        public List<MyObjectBuilder_EffectOperation> Effects;
    }

    public class MyObjectBuilder_ActionCost
    {
        [XmlAttribute]
        public string Stat;
        [XmlAttribute]
        public float Cost;
        [XmlAttribute]
        public float Min;
        [XmlAttribute]
        public float Max;
    }

    public class MultiplierValue
    {
        public enum MultiplierStyle
        {
            Multiplicative,
            Additive,
        }

        [XmlAttribute]
        public float Value;
        [XmlAttribute]
        public MultiplierStyle Style;

        public static implicit operator float(MultiplierValue value) => value.Value;
    }
}
